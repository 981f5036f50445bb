using System.Collections;
using UnityEngine;

/// <summary>
/// Recyclable debris: grows in from nothing when spawned and shrinks away before it is
/// deactivated, so the pooled copy can be reused.
/// </summary>
public class DebrisScale : MonoBehaviour
{
    [SerializeField]
    private float duration = 0.5f;

    /// <summary>
    /// Grows from zero to the scale the debris has when this is called.
    /// </summary>
    public void ScaleUp()
    {
        Vector3 fullScale = transform.localScale;
        StopAllCoroutines();
        StartCoroutine(Scale(Vector3.zero, fullScale, false));
    }

    /// <summary>
    /// Shrinks to zero, then deactivates and puts the full scale back for the next ScaleUp.
    /// </summary>
    public void ScaleDown()
    {
        Vector3 fullScale = transform.localScale;
        StopAllCoroutines();
        StartCoroutine(Scale(fullScale, Vector3.zero, true));
    }

    private IEnumerator Scale(Vector3 from, Vector3 to, bool deactivate)
    {
        float timer = 0f;
        transform.localScale = from;
        while (timer < duration)
        {
            yield return null;
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(from, to, timer / duration);
        }

        if (deactivate)
        {
            gameObject.SetActive(false);
            transform.localScale = from;
        }
    }
}
