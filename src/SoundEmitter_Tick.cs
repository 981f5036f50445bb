using UnityEngine;

/// <summary>
/// Plays a tick sound every tickInterval seconds while enabled, e.g. on a live bomb.
/// </summary>
public class SoundEmitter_Tick : MonoBehaviour
{
    [SerializeField] [FMODUnity.EventRef] private string tickSnd = "";
    [SerializeField] private float tickInterval = 0.5f;

    private float timer;

    private void OnEnable()
    {
        timer = 0f;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= tickInterval)
        {
            timer = 0f;
            FMODUnity.RuntimeManager.PlayOneShot(tickSnd, transform.position);
        }
    }
}
