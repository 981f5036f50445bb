/// <summary>
/// Four cardinal directions, UP through RIGHT, numbered 0 to 3 in declared order.
/// </summary>
public enum Direction {
    UP, DOWN, LEFT, RIGHT
}
