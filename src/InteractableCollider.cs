using System;
using UnityEngine;
using Tanknarok.Stats;

/// <summary>
/// Collider of an interactable object. Forwards its trigger and collision callbacks, and hits
/// reported by shots through ExternalTrigger, as events for the IC components beside it, and
/// counts interactions of a stat type for the player who caused them.
/// </summary>
public class InteractableCollider : MonoBehaviour
{
    /// <summary>
    /// Shots that hit this collider end there when true; otherwise they fly on.
    /// </summary>
    [SerializeField]
    private bool destroyShots;

    [Header("Stats")]
    [SerializeField]
    private bool countStat;
    [SerializeField]
    private InteractableColliderType statType;

    public bool DestroyShots => destroyShots;

    public Action<InteractableCollider, Collider> OnTriggerEnterEvent;
    public Action<InteractableCollider, Collider> OnTriggerStayEvent;
    public Action<InteractableCollider, Collider> OnTriggerExitEvent;
    public Action<InteractableCollider, Collision> OnCollisionEnterEvent;
    public Action<InteractableCollider, GameObject> OnExternalTriggerEvent;

    private void OnTriggerEnter(Collider other)
    {
        CountStat(other.gameObject);
        OnTriggerEnterEvent?.Invoke(this, other);
    }

    private void OnTriggerStay(Collider other)
    {
        OnTriggerStayEvent?.Invoke(this, other);
    }

    private void OnTriggerExit(Collider other)
    {
        OnTriggerExitEvent?.Invoke(this, other);
    }

    private void OnCollisionEnter(Collision collision)
    {
        CountStat(collision.gameObject);
        OnCollisionEnterEvent?.Invoke(this, collision);
    }

    /// <summary>
    /// A hit that physics does not report, such as a shot's own sweep. While the collider is
    /// toggled off the hit is ignored unless force is set, as for a break synced from the server.
    /// </summary>
    public void ExternalTrigger(GameObject source, bool force)
    {
        if (!force && !GetComponent<Collider>().enabled)
        {
            return;
        }

        CountStat(source);
        OnExternalTriggerEvent?.Invoke(this, source);
    }

    public void ToggleCollider(bool value)
    {
        GetComponent<Collider>().enabled = value;
    }

    /// <summary>
    /// The player is the owner of a shot, or the actor (tank) the object belongs to.
    /// </summary>
    private void CountStat(GameObject other)
    {
        if (!countStat)
        {
            return;
        }

        Players player = Players.NONE;
        BaseShot shot = other.GetComponent<BaseShot>();
        if (shot != null)
        {
            player = shot.Owner;
        }
        else if (other.GetComponentInParent<Actor>() != null)
        {
            player = other.GetComponentInParent<Actor>().Player;
        }

        Stats_InteractableCollider.UpdateICStat(statType, player);
    }
}
