/// <summary>
/// Five interactable collider kinds, numbered 0 to 4 in declared order.
/// </summary>
public enum InteractableColliderType {
    FROSTY,
    OUTHOUSE,
    URNE_COIN,
    BUMPER,
    DRONE
}
