using System.Collections;
using UnityEngine;

/// <summary>
/// A component for the visual part of the powerup.
/// When <see cref="Jump()"/> is called, the powerup will perform a smooth jumping movement.
/// </summary>
public class PowerupVisual : MonoBehaviour
{
    /// <summary>
    /// The height of the jump
    /// </summary>
    [SerializeField]
    private float jumpHeight = 2f;

    /// <summary>
    /// Number of seconds it takes for the powerup to get back on its initial height
    /// </summary>
    [SerializeField]
    private float airTime = 0.5f;

    /// <summary>
    /// The height when the powerup is on the ground
    /// </summary>
    private float initialHeight;

    /// <summary>
    /// Kept so that only y changes. x and z stay as they were at Start.
    /// </summary>
    private Vector3 currentPosition;

    /// <summary>
    /// Interpolator for the sine curve
    /// </summary>
    private float lerper;

    private void Start()
    {
        currentPosition = transform.localPosition;

        // Store the initial height
        initialHeight = transform.localPosition.y;
    }

    private void Update()
    {
        // lerper follows the sine from 0 up to 1 and back. With jumpHeight 2 the local y reaches 2
        // at the midpoint of airTime, which is 0.25 s by default.
        currentPosition.y = Mathf.Lerp(initialHeight, jumpHeight, lerper);
        transform.localPosition = currentPosition;
    }

    /// <summary>
    /// Will perform a jump.
    /// </summary>
    public void Jump()
    {
        // Calling Jump during a jump starts a second coroutine, and both write to lerper.
        StartCoroutine(PerformJump());
    }

    /// <summary>
    /// Will lerp the powerup mesh up and down like a sine wave, to create a smooth jump
    /// </summary>
    /// <returns></returns>
    private IEnumerator PerformJump()
    {
        float timer = 0f;
        while (timer < airTime)
        {
            timer += Time.deltaTime;

            // goes from 0 to 1 over in the middle of the jump
            // with a smooth curve since we aare using the sin function to calculate lerp value
            lerper = Mathf.Sin(Mathf.PI * (timer / airTime));

            yield return null;
        }
    }
}
