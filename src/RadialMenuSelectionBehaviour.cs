/*
 * Abstract asset type whose subclasses implement Reset and RunBehaviour on a transform.
 */
using UnityEngine;

public abstract class RadialMenuSelectionBehaviour : ScriptableObject
{
    public abstract void Reset();
    public abstract void RunBehaviour(Transform trans);
}
