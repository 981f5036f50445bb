using System;
using UnityEngine;

/// <summary>
/// Raises OnTriggered with the object that entered, collided with or hit this interactable, for
/// scripts that react to a hit without an IC component of their own.
/// </summary>
public class IC_GeneralTrigger : IC_Base
{
    public Action<GameObject> OnTriggered;

    private void Start()
    {
        Initialize();
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        OnTriggered?.Invoke(other.gameObject);
    }

    protected override void OnCustomCollisionEnter(InteractableCollider ic, Collision collision)
    {
        OnTriggered?.Invoke(collision.gameObject);
    }

    protected override void OnExternalTrigger(InteractableCollider ic, GameObject gameObject)
    {
        OnTriggered?.Invoke(gameObject);
    }
}
