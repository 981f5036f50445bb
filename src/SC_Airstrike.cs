/*
 * A pooled plane projectile flies forward, grows from zero scale to full size and drops pooled
 * bombs at evenly spaced distances along its path. Each bomb gets the plane's owner and is added
 * as a subshot of the plane's shot info. Once the flown distance and the next drop point both pass
 * the total distance, the plane disables itself. On every enable the distance counters are reset
 * and the mesh takes the owner's texture.
 */
using UnityEngine;

public class SC_Airstrike : BaseShot
{
    public ObjectPool bombList;
    [SerializeField]
    private int numberOfBombs = 10;
    [SerializeField]
    private float totalDistance = 80f;
    private Vector3 lastPlanePosition;
    private float distanceMoved;
    private float distanceStepSize;
    private float nextTargetDistance;
    private Vector3 scaleIncrease = new Vector3(0.1f, 0.1f, 0.1f);
    [SerializeField]
    private TankPropertiesList tanks;
    [SerializeField]
    private MeshRenderer meshRenderer;
    private BaseShot bomb;
    private TankPropertiesContent tankOwner;

    protected override void OnDisable()
    {
        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }

    public override void Initialize()
    {
        base.Initialize();
        // With the defaults, 80 / 10 puts a drop point every 8 units.
        distanceStepSize = totalDistance / numberOfBombs;
        nextTargetDistance = distanceStepSize;
        if (meshRenderer != null)
        {
            // A copied material lets this instance change its texture without altering the shared
            // material asset.
            meshRenderer.material = new Material(meshRenderer.material);
        }
        else if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.LogError("<Color=Red>MeshRenderer in AirStrikeMain has not been set, please do so</Color>", this);
        }
        transform.localScale = Vector3.zero;
        gameObject.GetComponent<Rigidbody>().velocity = transform.forward * speed;
    }

    private void ResetVariables()
    {
        distanceMoved = 0;
        nextTargetDistance = distanceStepSize;
        // Distance is measured from where the plane was enabled, not from where its previous
        // flight ended.
        lastPlanePosition = transform.position;
        transform.localScale = Vector3.zero;
    }

    protected override void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }
        ResetVariables();
        ChangeColor();
    }

    public void ChangeColor()
    {
        if (tanks != null && meshRenderer != null)
        {
            tankOwner = tanks.GetTank(owner);
            if (tankOwner != null)
            {
                meshRenderer.material.mainTexture = tankOwner.PlayerMaterial.mainTexture;
            }
        }
        else if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.LogError("<Color=Red> Air Strike does either not have TankPropertiesList attached or MeshRenderer set" +
                " and will therefor not change color</Color>", this);
        }
    }

    private void FixedUpdate()
    {
        if (transform.localScale.x < 1f)
        {
            // Adding 0.1 per physics step brings the plane to full size after about ten steps.
            transform.localScale += scaleIncrease;
        }

        // Either half keeps the plane flying: with the defaults, the tenth bomb drops once
        // distance passes 80. The next target then becomes 88, and the following step deactivates.
        if (distanceMoved < totalDistance || nextTargetDistance <= totalDistance)
        {
            // The check runs before this step's movement is added, so at most one bomb drops per
            // physics step.
            if (distanceMoved > nextTargetDistance)
            {
                bomb = bombList.GetAvailable().GetComponent<BaseShot>();
                bomb.transform.position = transform.position;
                bomb.Owner = owner;
                shotInfo.AddSubshot(new ShotInfo(bomb, owner, shotInfo.weaponFireType, shotInfo.weaponID, false));
                bomb.gameObject.SetActive(true);
                nextTargetDistance += distanceStepSize;
            }
            distanceMoved += (lastPlanePosition - transform.position).magnitude;
            lastPlanePosition = transform.position;
        }
        else
        {
            Deactivate();
        }
    }

    private void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
