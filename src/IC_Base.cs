using UnityEngine;

/// <summary>
/// Base of the interactable components (IC_*, ICV_*). Initialize finds the InteractableCollider on
/// this object and routes its events to the hooks below, which subclasses override as needed.
/// </summary>
public abstract class IC_Base : MonoBehaviour
{
    protected InteractableCollider interactableCollider;

    /// <summary>
    /// Must run before any trigger callback is expected. Calling it again changes nothing.
    /// </summary>
    public void Initialize()
    {
        if (interactableCollider != null)
        {
            return;
        }

        interactableCollider = GetComponent<InteractableCollider>();
        if (interactableCollider == null)
        {
            // Pooled hazards without one only call IC_Particle.ForceSpawnParticles directly.
            return;
        }

        interactableCollider.OnTriggerEnterEvent += OnCustomTriggerEnter;
        interactableCollider.OnTriggerStayEvent += OnCustomTriggerStay;
        interactableCollider.OnTriggerExitEvent += OnCustomTriggerExit;
        interactableCollider.OnCollisionEnterEvent += OnCustomCollisionEnter;
        interactableCollider.OnExternalTriggerEvent += OnExternalTrigger;
    }

    protected virtual void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
    }

    protected virtual void OnCustomTriggerStay(InteractableCollider ic, Collider other)
    {
    }

    protected virtual void OnCustomTriggerExit(InteractableCollider ic, Collider other)
    {
    }

    protected virtual void OnCustomCollisionEnter(InteractableCollider ic, Collision collision)
    {
    }

    protected virtual void OnExternalTrigger(InteractableCollider ic, GameObject gameObject)
    {
    }
}
