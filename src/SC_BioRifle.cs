using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SC_BioRifle : BaseShot
{
    [Header("Bio Shot Settings")]
    [SerializeField]
    private LayermaskVariable stickMask = null;

    [SerializeField]
    private ParticleSystem bubbleParticles;

    [SerializeField]
    private ParticleSystem landingParticles;

    [SerializeField]
    private float landingAnimDuration = .4f;

    [SerializeField]
    private float expandAnimDuration = .2f;

    [SerializeField]
    private float rejectedAnimDuration = .4f;

    [SerializeField]
    private int stages = 3;

    [SerializeField]
    private float maxScaleMultiplier = 10;

    [SerializeField]
    private List<ParticleSystem> explosionsPerStage = new List<ParticleSystem>();

    public static bool bioExplosionsPooled;
    private List<ParticleSystem> pooledExplosionsPerStage = new List<ParticleSystem>();
    private int currentStage = 1;

    private float scaleIncrease = 1f;
    private Vector3 originalScale = Vector3.one;

    private Transform targetToFollow;

    // Need to simulate following target, to make sure that it follows correctly on server's side
    private Vector3 targetLastPosition = Vector3.zero;
    private Vector3 targetLastRotation = Vector3.zero;

    private bool active = false;
    private bool damageIsFromAoe = false;
    private float damagedFrame;

    public System.Action OnShoot;
    public System.Action OnScaleUpdate;
    public System.Action OnTriggerDestroyShot;

    // Could be other things, but in our case just the size of the projectile
    // Use editor to change how fast/slow the shot gets bigger
    [SerializeField]
    private AnimationCurveVariable landingCurve = null;
    [SerializeField]
    private AnimationCurveVariable scaleIncreaseCurve = null;
    [SerializeField]
    private AnimationCurveVariable rejectedCurve = null;

    [Header("Bubble Intensity")]
    [SerializeField]
    private float maxBubbleIntensity = 100;
    [SerializeField]
    private float minBubbleIntensity = 10;
    private float currentBubbleIntensity = 10;

    [Header("Color Over Time")]
    [ColorUsage(true, true)]
    [SerializeField]
    private Color startColor = Color.green;
    [ColorUsage(true, true)]
    [SerializeField]
    private Color endColor = Color.red;
    private Color currentColor = Color.green;

    // PositionCorrection
    private Vector3 correctionPosition = Vector3.zero;
    private bool correctPosition = false;

    private ParticleSystem.EmissionModule particleEmission;
    private ParticleSystem.MainModule particleMain;

    private SC_BioRifle absorbedShot;

    // Need to be able to access this in cases we
    // want the projectile dont go over the max stage
    // (till now we use the one down there)
    public int CurrentStage
    {
        get { return currentStage; }
    }

    public bool Active
    {
        get { return active; }
    }

    public Vector3 CorrectionPosition
    {
        get { return correctionPosition; }
        set
        {
            correctionPosition = value;
            correctPosition = true;
        }
    }

    // Unity does not run this on Game Object activation, so it
    // cannot be on Start()
    public override void Initialize()
    {
        PoolExplosions();
        // Each merge adds maxScaleMultiplier / stages to the scale; with the defaults 10 / 3 gives
        // about 3.33 per stage.
        scaleIncrease = (maxScaleMultiplier / stages);
        originalScale = Vector3.one;
        // These module structs write through to the particle system, so they are cached once here
        // and then reused when the emission rate is set.
        particleEmission = bubbleParticles.emission;
        particleMain = bubbleParticles.main;
        if (visual != null)
            visualMaterial = visual.GetComponent<Renderer>().material;

        if (visualMaterial != null)
        {
            visualMaterialNotNull = true;
        }

        base.Initialize();
    }

    private void PoolExplosions()
    {
        Transform container;
        // The static flag means only the first bio shot creates the shared container, and later
        // instances look it up by name under the same parent. This assumes every instance shares
        // one parent transform.
        if (!bioExplosionsPooled)
        {
            container = new GameObject("Bio Blaster Explosions").transform;
            container.parent = transform.parent;
            bioExplosionsPooled = true;
        }
        else
        {
            container = transform.parent.Find("Bio Blaster Explosions");
        }
        for (int i = 0; i < explosionsPerStage.Count; i++)
        {
            // Every bio shot instance keeps its own copy of each stage's explosion, so a blob can
            // explode while other blobs are still alive.
            ParticleSystem pooledExplosion = Instantiate(explosionsPerStage[i], transform.parent);
            pooledExplosion.transform.parent = container;
            pooledExplosion.gameObject.SetActive(false);
            pooledExplosionsPerStage.Add(pooledExplosion);
        }
    }

    [Header("Visual")]
    [SerializeField]
    private Transform visual;
    private Material visualMaterial;
    private bool visualMaterialNotNull = false;
    protected override void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }
        // Initialize can leave the shot uninitialized, because base.Initialize is what sets the
        // flag. That is why the check runs again here instead of using an else.
        if (initialized)
        {
            currentStage = 1;

            visual.localScale = originalScale;

            // The collider radius follows the visual, which is a unit sphere scaled uniformly, so
            // half the x scale is used as the radius.
            GetComponent<SphereCollider>().radius = visual.localScale.x / 2f;

            bubbleParticles.transform.localScale = originalScale;

            absorbedShot = null;
        }
        base.OnEnable();

        targetToFollow = null;
        active = false;
        rbody.useGravity = true;

        if (bubbleParticles != null)
        {
            bubbleParticles.Play();
        }

        currentBubbleIntensity = minBubbleIntensity;
        particleEmission.rateOverTime = currentBubbleIntensity;
        
        // Starting a coroutine on an inactive object throws, and OnEnable can run while a parent
        // is still inactive.
        if(gameObject.activeInHierarchy)
            StartCoroutine(ScaleOnStart());
    }

    private IEnumerator ScaleOnStart()
    {
        SphereCollider col = GetComponent<SphereCollider>();
        float counter = 0;
        float duration = 0.1f;
        // Grows the blob from zero to full size over 0.1 seconds. The last frame can overshoot 1,
        // so the scale is snapped back afterwards. The collider keeps its last in-loop radius.
        while(counter < duration)
        {
            counter += Time.deltaTime;
            float lerpValue = counter / duration;
            visual.localScale = originalScale * lerpValue;
            bubbleParticles.transform.localScale = visual.localScale;
            col.radius = visual.localScale.x / 2f;
            yield return null;
        }
        visual.localScale = originalScale;
    }

    #region Timer Methods

    void UpdateTimer()
    {
        timer += Time.deltaTime;

        //Fire impact plus explosion
        if (timer >= maxDuration)
        {
            DealDamage(transform.position);
            DestroyShot(transform.position);
        }
        
        // The fraction of timer over maxDuration drives the colour from startColor to endColor,
        // e.g. 2.5 s of 5 s gives the colour halfway between.
        currentColor = Color.Lerp(startColor, endColor, (timer / maxDuration));
        ParticleSystem.MainModule main = bubbleParticles.main;
        main.startColor = currentColor;
        if (visualMaterialNotNull)
        {
            visualMaterial.SetColor("_EmissionColor", currentColor);
        }
    }

    public override void DamageShot(int damage, Vector3 pointOfImpact)
    {
        // Damage is only accepted when one of the collision checks has just flagged it as coming
        // from AoE or another shot. The flag is cleared only when the damage goes through.
        if (damageIsFromAoe)
        {
            if (!DamagedOnSameFrame())
            {
                damageIsFromAoe = false;
                base.DamageShot(damage, pointOfImpact);
            }
        }
        
    }

    // AoE COLLISION FIX
    // One of the shots was getting double damage of the explosion
    // This is been caused by th fact that this was calling DamageShot twice at the trigger stay
    // this was been fixed for the maximum damage variable cap, but it was not applying to the damage shot itself
    // So, here we check if we damaged on the same frame, if so, we dont call DamageShot at all
    private bool DamagedOnSameFrame()
    {
        // Time.time is the same for every call within one frame. Matching the stored time, or the
        // stored time plus one deltaTime, is treated as the same AoE hitting again.
        float currentTime = Time.time;
        float previousFramePlusDelta = damagedFrame + Time.deltaTime;
        // Should not be able to damage twice on the same frame
        // Bolt uses "if(damageTime < Time.time)"
        if (currentTime != damagedFrame)
        {
            // First damage on this frame
            if (currentTime != previousFramePlusDelta)
            {
                // This is the first time the AoE damaged this projectile
                // Could damage, as there is no possibility of two damages at once
                damagedFrame = currentTime;
                return false;
            }
            else
            {
                // AoE has collided with this projectile once already
                // Cannot damage, as it has already been damaged from this AoE trigger
                return true;
            }
        }
        else
        {
            // Whoa, damaged twice on the same frame
            return true;
        }
    }
    
    #endregion

    #region Update Method

    private bool initializedID = false;
    void Update()
    {
        UpdateTimer();
    }

    #endregion

    #region Fixed Update

    private void FixedUpdate()
    {
        // Lock Position after involving Physics
        // Physics can deviate objects from the Position we want it on the Air
        if (correctPosition)
            PositionCorrection();

        #region Target Follow Fix (client side)
        // The target needs to be accounted for, otherwise the server is going to try to simulate physics for the shot
        if (targetToFollow != null && targetToFollow.gameObject.activeInHierarchy)
        {
            // The shot is moved by the target's change since the last fixed step, not parented to
            // it, so the shot's own transform stays the one that gets synced.
            if (targetToFollow.position != targetLastPosition)
            {
                Vector3 difference = targetToFollow.position - targetLastPosition;
                // Followed Target has moved, we must follow
                transform.position += difference;
            }

            // Only the yaw change is applied, as an orbit around the target's pivot. Pitch and
            // roll changes of the target are ignored.
            if (targetToFollow.eulerAngles != targetLastRotation)
            {
                Vector3 difference = targetToFollow.eulerAngles - targetLastRotation;
                // Followed Target has rotated, we must follow
                transform.RotateAround(targetToFollow.position, Vector3.up, difference.y);
            }

            targetLastPosition = targetToFollow.position;
            targetLastRotation = targetToFollow.eulerAngles;
        }

        if (active)
        {
            // Active alone does not mean the shot is attached: a shot stuck to a target that is
            // gone or disabled is released so it can fall and stick again.
            if (targetToFollow == null || !targetToFollow.gameObject.activeInHierarchy)
            {
                //If target is destroyed and this shot is stuck in it, allows for shot to move again
                TargetWasDestroyed();
            }
        }
        #endregion

        // The box starts one unit behind the shot and sweeps one unit forward, so hits the shot
        // has already moved into are still found.
        CheckCollision(Boxcast(transform.position - transform.forward, 0.1f, transform.forward, 1f, collisionMask.Variable));
    }

    /// <summary>
    /// Invoked when the tank I'm following is destroyed
    /// </summary>
    private void TargetWasDestroyed()
    {
        targetLastPosition = transform.position;
        targetToFollow = null;
        active = false;
        rbody.useGravity = true;
    }
    #endregion

    #region Projectile Destruction

    protected override void DealDamage(Vector3 impactPoint)
    {
        try
        {
            // AoE damage is doubled at stage 2 and above, but never more than that, however many
            // stages there are.
            int explosionDamage = hitPoints * Mathf.Clamp(currentStage, 1, 2);
            TriggerAreaOfEffect(impactPoint, explosionDamage);
            
            if (!NetworkDummy)
            {
                OnShotExplode?.Invoke(impactPoint, originPosition, owner);
            }
        }
        catch (System.NullReferenceException) { }
    }

    private void StopParticles()
    {
        if (bubbleParticles != null)
        {
            bubbleParticles.Stop();
        }
    }
    #endregion

    #region Bio Blaster Methods
    //SET MINE towards what it collides with

    #region - Bio Blaster sticky behaviour -

    private void SetBioMine()
    {
        rbody.velocity = Vector3.zero;
        rbody.useGravity = false;

        if (landingParticles != null)
        {
            landingParticles.Play();
        }

        StartCoroutine(LandingAnim());

        // Only the server raises the scale update, so clients follow its stage instead of sending
        // their own.
        if (BoltNetwork.IsServer)
            OnScaleUpdate?.Invoke();
    }

    public IEnumerator LandingAnim()
    {
        float counter = 0;
        Vector3 baseScale = currentStage > 1 ? bubbleParticles.transform.localScale : originalScale;

        while (counter < landingAnimDuration)
        {
            counter += Time.deltaTime;

            float lerpDelta = counter / landingAnimDuration;

            // This changes only the visual. The collider radius and particle scale are left as
            // they were set before landing.
            visual.localScale = baseScale * landingCurve.Variable.Evaluate(lerpDelta);

            yield return null;
        }
    }
    #endregion

    public IEnumerator ExpandShot()
    {
        // Restarting the timer for time in field extension
        timer = 0f;
        // At max stage the animation still plays, but the stage and shot HP stay the same.
        if (currentStage < stages)
        {
            currentStage += 1;
            shotHP = maxShotHP;
        }

        if (BoltNetwork.IsServer)
            OnScaleUpdate?.Invoke();

        float counter = 0f;

        while (counter < expandAnimDuration)
        {
            counter += Time.deltaTime;
            float lerpDelta = counter / expandAnimDuration;
            float incrementPerFrame = scaleIncrease * scaleIncreaseCurve.Variable.Evaluate(lerpDelta);
            // The target scale is (stage - 1) times scaleIncrease, plus the curve's share of one
            // more step. With increase 3.33 at stage 3, a curve that ends at 1 finishes at 10, the
            // max multiplier.
            visual.localScale = originalScale * (((float)currentStage - 1) * scaleIncrease) + (Vector3.one * incrementPerFrame);
            bubbleParticles.transform.localScale = visual.localScale;
            yield return null;
        }

        GetComponent<SphereCollider>().radius = visual.localScale.x / 2f;

        // Bubble emission grows with the stage fraction, e.g. stage 2 of 3 gives 2/3 of
        // maxBubbleIntensity.
        float lerpValue = (float)currentStage / (float)stages;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
        {
            Debug.Log("<color=green>Bio Blaster:</color> lerpValue = " + lerpValue);
        }

        currentBubbleIntensity = maxBubbleIntensity * lerpValue;
        particleEmission.rateOverTime = currentBubbleIntensity;
    }

    public IEnumerator RejectShot()
    {
        if (BoltNetwork.IsServer)
            OnScaleUpdate?.Invoke();

        timer = 0f;

        float counter = 0;
        while (counter < rejectedAnimDuration)
        {
            counter += Time.deltaTime;
            float lerpdelta = counter / rejectedAnimDuration;

            visual.localScale = originalScale * ((float)currentStage * scaleIncrease) * (rejectedCurve.Variable.Evaluate(lerpdelta));
            yield return null;
        }
    }

    #region Bio Shot Melee Attacks
    public void AbsorbBioShot(SC_BioRifle other)
    {
        // Absorbing the shot already recorded just clears the record and returns, so the second
        // trigger event from the same pair does no second merge.
        if (absorbedShot == null)
        {
            absorbedShot = other;
        }
        else
        {
            if (absorbedShot == other)
            {
                absorbedShot = null;
                return;
            }
            else
            {
                absorbedShot = other;
            }
        }

        // The other shot is disabled at its own position, which ends its network shot info.
        if (other != null)
            other.BecomeAbsorbed(other.transform.position);

        if (currentStage < stages)
        {
            StartCoroutine(ExpandShot());
        }
        else
        {
            // A full-size blob still takes in the smaller one, but it plays the reject pulse
            // instead of growing.
            StartCoroutine(RejectShot());
        }
    }

    public void BecomeAbsorbed(Vector3 pointOfDestruction)
    {
        shotInfo.Terminate();
        gameObject.SetActive(false);
    }
    #endregion

    #region Custom Destroy Shot (Bio Blaster) (Communication with Server)

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        CustomDestroyShot(pointOfDestruction);
    }

    private void CustomDestroyShot(Vector3 pointOfDestruction, bool triggerOnDestroyAction = true)
    {
        StopParticles();

        // The stage picks the explosion size. Stages beyond the pooled list explode with no
        // effect.
        if (currentStage - 1 < pooledExplosionsPerStage.Count)
        {
            // The effect is placed on the ground plane at y 0, under the blob.
            pooledExplosionsPerStage[currentStage - 1].transform.position = new Vector3(transform.position.x, 0, transform.position.z);

            pooledExplosionsPerStage[currentStage - 1].gameObject.SetActive(true);
            pooledExplosionsPerStage[currentStage - 1].Play();
        }

        if (triggerOnDestroyAction)
        {
            CallDestroyShotAction();
        }
        
        ResetBaseShot();
    }

    public void ExternalDestroyShot()
    {
        // Not player initiated
        CustomDestroyShot(transform.position);
    }

    #endregion

    #region Bio Blaster Position + Scale Correction
    // Position Correction
    public void PositionCorrection()
    {
        // Moves toward the position sent from the server at shot speed until within 0.1 units,
        // working against physics drift.
        transform.position = Vector3.MoveTowards(transform.position, correctionPosition, speed * Time.deltaTime);

        // if it is close, stops correcting
        if (Vector3.Distance(transform.position, correctionPosition) < 0.1f)
        {
            correctPosition = false;
        }
    }

    // Scale Correction
    public void ScaleCorrection(float stage)
    {
        // Expands only one stage per call, even when the given stage is several above the current
        // one.
        if (stage > currentStage)
        {
            StartCoroutine(ExpandShot());
        }
    }

    // AtMaxScale
    // Need to be able to access this, in cases we want the projectile dont go over the max stage
    public bool AtMaxScale()
    {
        return (currentStage >= stages);
    }
    #endregion

    #endregion

    #region Collision

    #region Trigger
    private void OnTriggerEnter(Collider other)
    {
        //Allows for projectile to invade shields on start, if angleConstraint isnt to tight
        if (other.gameObject.layer == TagsAndLayersUtil.playerLayer)
        {
            DealDamage(other.transform.position);
            DestroyShot(transform.position);
            return;
        }
        BaseShot otherShot = other.GetComponent<BaseShot>();

        if (CheckBioShotCollision(otherShot)) return;

        if (CheckCollisionWithOtherShots(other, otherShot)) return;

        if (CheckCollisionWithAOE(other, otherShot)) return;

        if (CheckCollisionGeneral(other, otherShot)) return;

        CheckIfShouldStick(other);
    }

    private bool CheckBioShotCollision(BaseShot otherShot)
    {
        try
        {
            // A shot of another type makes this cast throw; the catch turns that into "not a bio
            // shot" so the other checks run.
            SC_BioRifle otherBio = (SC_BioRifle)otherShot;

            if (otherBio != null)
            {
                // When both blobs are at max stage they ignore each other, and this still returns
                // true so neither sticks nor explodes.
                if (!AtMaxScale() || !otherBio.AtMaxScale())
                {
                    // The side that is not stuck yet, or has the lower stage, gets absorbed. With
                    // equal active stages, this shot is the one taken in.
                    if (!otherBio.Active ||
                        otherBio.CurrentStage < currentStage)
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                        {
                            Debug.Log("Absorb other BioShot");
                        }
                        AbsorbBioShot(otherBio);
                        return true;
                    }
                    else
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
                        {
                            Debug.Log("Get absorbed by other BioShot");
                        }
                        otherBio.AbsorbBioShot(this);
                        gameObject.SetActive(false);
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        catch (System.Exception) { }

        return false;
    }

    private void CheckIfShouldStick(Collider other)
    {
        // Sticking happens only once. Later contacts keep the first target until it is destroyed.
        if ((stickMask.Variable & (1 << other.gameObject.layer)) != 0) // The bit at index other.gameObject.layer is 1
        {
            if (!active)
            {
                active = true;
                targetToFollow = other.transform;
                targetLastPosition = targetToFollow.position;
                targetLastRotation = targetToFollow.eulerAngles;

                SetBioMine();
            }
        }
    }

    private bool CheckCollisionWithOtherShots(Collider other, BaseShot otherShot)
    {
        if (otherShot != null)
        {
            if (active)
            {
                // Only a stuck blob trades damage with other shots. Each side gets the other's hit
                // points.
                otherShot.DamageShot(hitPoints, otherShot.transform.position);
                damageIsFromAoe = true;
                DamageShot(otherShot.HitPoints, transform.position);
                return true;
            }
        }
        return false;
    }

    private bool CheckCollisionWithAOE(Collider other, BaseShot otherShot)
    {
        if (other.gameObject.layer == TagsAndLayersUtil.areaOfEffectLayer || other.gameObject.layer == TagsAndLayersUtil.projectileLayer)
        {
            if (active)
            {
                damageIsFromAoe = true;
                // Max shot HP as damage ends the blob in one hit, unless DamagedOnSameFrame
                // rejects it as a repeat.
                DamageShot(maxShotHP, transform.position);
                return true;
            }
        }
        return false;
    }

    private bool CheckCollisionGeneral(Collider other, BaseShot otherShot)
    {
        if ((collisionMask.Variable & 1 << other.gameObject.layer) != 0)
        {
            DealDamage(transform.position);
            DestroyShot(transform.position);
            return true;
        }
        return false;
    }
    #endregion
    #endregion

    #region Trigger Stay

    private void OnTriggerStay(Collider other)
    {
        // Fixes issue where Bio Blaster placed down on front of tank would kill tank on start
        // Not using OnTriggerEnter for own tank when neewly planted
        if (active)
        {
            // pretty much nothing to do once its active
            return;
        }

        var otherTank = other.GetComponent<TankBehaviour>();
        if (otherTank != null)
        {
            if (otherTank.Player == owner)
            {
                return;
            }
        }
        
        CheckIfShouldStick(other);
    }
    #endregion
}
