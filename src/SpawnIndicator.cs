using UnityEngine;

/// <summary>
/// Marks where a tank will respawn. It lives beside the tank rather than under it, because the tank
/// is inactive while it waits, and takes the player's colour.
/// </summary>
public class SpawnIndicator : MonoBehaviour
{
    public void Initialize(TankPropertiesContent tank)
    {
        transform.SetParent(tank.Tank.transform.parent);
        ColorChangeListener colorChangeListener = GetComponent<ColorChangeListener>();
        if (colorChangeListener != null)
        {
            colorChangeListener.Initialize(tank);
        }
        gameObject.SetActive(false);
    }

    public void Activate(Vector3 position)
    {
        transform.position = position;
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
