using System.Collections;
using UnityEngine;

/// <summary>
/// Attach to any gameObject you want to disable after set amount of seconds
/// </summary>
public class DisableAfterTime : MonoBehaviour
{
    [SerializeField]
    private float disableTime = 30f;

    /// <summary>
    /// The timer restarts on every enable, which fits pooled objects that are reused after being
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(DisableGameObject());
    }

    private IEnumerator DisableGameObject()
    {
        yield return new WaitForSeconds(disableTime);
        gameObject.SetActive(false);
    }
}
