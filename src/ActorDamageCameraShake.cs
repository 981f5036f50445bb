/*
 * Shakes the multi-target camera by a fixed amount whenever the Actor on the same GameObject is
 * damaged or dies, using one handler subscribed to both events in Start.
 */
using UnityEngine;

public class ActorDamageCameraShake : MonoBehaviour
{
    [SerializeField] private float shakeAmount = 1.1f;

    private CameraStrategy_MultipleTargets cameraBehaviour;

    private void Start()
    {
        // Expects the main camera to sit under a parent holding this camera strategy; if the
        // parent has none, the handler does nothing.
        cameraBehaviour = Camera.main.transform.parent.GetComponent<CameraStrategy_MultipleTargets>();
        try
        {
            Actor actor = GetComponent<Actor>();
            actor.OnDamaged += OnDamaged;
            actor.OnActorDeath += OnDamaged;
        }
        catch (System.NullReferenceException)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.OTHER))
            {
                Debug.Log($"There is no actor component attached to the gameobject({gameObject.name})");
            }
        }
    }

    private void OnDamaged(Actor actor)
    {
        if (cameraBehaviour != null)
        {
            cameraBehaviour.CameraShake(shakeAmount);
        }
    }
}
