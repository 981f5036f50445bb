using Tanknarok.Customization;
using UnityEngine;

/// <summary>
/// Holds only the hat mount set in the inspector. It has no runtime behaviour.
/// </summary>
public class TankAccessoryManager : MonoBehaviour
{
    [Header("Hats")]
    [SerializeField] private AccessoryChanger installLocationHat;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
