/*
 * Picks one of four materials for the mesh from its position, re-checking whenever the transform
 * changes and also running in edit mode. It puts the object above ground when y is above zero.
 * Otherwise it places it in one of three bands of an ellipse on the XZ plane with half-axes width
 * and height. The class carries Obsolete with error set to true, so any code that references it
 * fails to compile.
 */
using UnityEngine;

/**
 * Script to switch the material of the arena, using the transform of the object.
 * 
 * WARNING: the functionality of this script was superseeded by the WSGradientColorHeight script.
 */
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[System.Obsolete("MaterialByTransform is deprecated, use the WSGradientColorHeight instead.",true)]
public class MaterialByTransform : MonoBehaviour
{

    /// <summary>
    /// These are the ellipse's half-axes along x and z, used as the divisors in
    /// CalculateDistanceFromCenter.
    /// </summary>
    private float width = 25.0f;
    private float height = 17.0f;

    private RelativePosition rp;

    public Material aboveGroundMaterial;
    public Material closeToCenterMaterial;
    public Material farFromCenterMaterial;
    public Material outsideMaterial;

    void Start()
    {
        UpdateMaterial();
    }

    void Update()
    {
        if (transform.hasChanged)
        {
            UpdateMaterial();
        }
    }

    private void UpdateMaterial()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        Material mat = null;
        rp = DetermineRelativePosition();
        switch (rp)
        {
            case RelativePosition.AboveGround:
                mat = aboveGroundMaterial;
                break;
            case RelativePosition.CloseToCenter:
                mat = closeToCenterMaterial;
                break;
            case RelativePosition.FarFromCenter:
                mat = farFromCenterMaterial;
                break;
            default:
                mat = outsideMaterial;
                break;
        }
        // A band whose material slot is empty leaves the current material in place and only logs a
        // warning.
        if (mat != null)
        {
            mr.material = mat;
        }
        else
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                Debug.LogWarning("MaterialByTransform is supposed to apply a material for " + rp + ", but no material is set.");
        }
    }

    /// <summary>
    /// Height wins over distance: any point with y above zero counts as AboveGround, however far
    /// out it is.
    /// </summary>
    private RelativePosition DetermineRelativePosition()
    {
        if (transform.position.y > 0)
        {
            return RelativePosition.AboveGround;
        }
        else if (CalculateDistanceFromCenter(transform.position) < 0.7f)
        {
            return RelativePosition.CloseToCenter;
        }
        else if (CalculateDistanceFromCenter(transform.position) < 1.0f)
        {
            return RelativePosition.FarFromCenter;
        }
        else
        {
            return RelativePosition.Outside;
        }
    }

    //Formula: (width^2/x^2 + height^2/y^2) = 1
    //However, since we'll do comparisons only, no need for root calculations
    private float CalculateDistanceFromCenter(Vector3 position)
    {
        // This returns the squared elliptical distance: 1 on the ellipse's edge, under 1 inside
        // it. For example, x=20, z=0 gives 400/625=0.64, which is close to center. x=22 gives
        // 0.7744, which is far from center. x=25 gives exactly 1, which is outside.
        return Mathf.Abs(position.x * position.x / (width * width)) + Mathf.Abs(position.z * position.z / (height * height));
    }

    private enum RelativePosition
    {
        AboveGround,
        CloseToCenter,
        FarFromCenter,
        Outside
    }
}
