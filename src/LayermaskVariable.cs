/*
 * An asset holding one LayerMask, with a test for whether a layer is included.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Layermask", menuName = "Scriptable Object/Variable/Layermask", order = 1)]
public class LayermaskVariable : ScriptableObject
{
    [SerializeField]
    private LayerMask variable;

    public LayerMask Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
        }
    }

    public bool InColliderMask(int layer)
    {
        // True when the layer's bit is already set, because OR-ing in 1 << layer then leaves the
        // mask unchanged: for layer 3 and mask 8, 8 | 8 is 8.
        if (variable == (variable | (1 << layer)))
        {
            return true;
        }
        return false;
    }
}
