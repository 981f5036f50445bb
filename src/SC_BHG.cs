/*
 * A shot whose visual scales along an animation curve over its lifetime and which ends in a
 * delayed explosion. DestroyShot acts only on the server: it starts the explosion and raises
 * OnBHGCollision, which Network_SC_BHG uses to replicate it. ForceDestroyShot starts the same
 * coroutine directly. Ordinary hits deal no damage because DealDamage is empty, and only the
 * explosion calls the base implementation. The exploding flag makes the sequence run once and
 * freezes the rigidbody each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class SC_BHG : BaseShot
{
    [SerializeField] Transform visual;

    Vector3 originScale = Vector3.one;
    [SerializeField] AnimationCurveVariable animCurve;
    [Header("BHG Settings")]
    [SerializeField] float delay = 0.4f;
    [Tooltip("Set the delay for when to destroy the gameobject after showing explosion")]
    [SerializeField] float delayBeforeDestroyingGameObject = 3;

    float t;
    bool exploding;

    bool hasDealtDamage = false;

    StudioEventEmitter audioSource;

    bool firstFrame = true;

    public System.Action<BaseShot> OnBHGCollision;

    public override void Initialize()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<StudioEventEmitter>();
        }
        // The starting scale is captured here so Update multiplies the prefab's own scale instead
        // of compounding its own output.
        originScale = visual.localScale;
        base.Initialize();
    }

    void FixedUpdate()
    {
        if (firstFrame)
        {
            firstFrame = false;
            if (rbody != null)
            {
                RaycastCollisionOnShot(2f);
            }
        }
        else
        {
            RaycastCollision(0.3f);
        }
    }

    void Update()
    {

        if (exploding)
        {
            rbody.velocity = Vector3.zero;
        }
        
        UpdateLifeTimer();

        // Example: timer 1.5 with maxDuration 3 gives t 0.5, so the visual becomes originScale
        // times the curve's value at 0.5.
        t = timer / maxDuration;

        visual.localScale = originScale * animCurve.Variable.Evaluate(t);
    }

    void ExplosionDamage(Vector3 hitPoint)
    {
        base.DealDamage(hitPoint);
    }

    protected override void DealDamage(Vector3 impactPoint)
    {
    }

    public void ForceDestroyShot(Vector3 position)
    {
        StartCoroutine(ExplosionBehaviour(position));
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        if (BoltNetwork.IsServer)
        {
            ForceDestroyShot(transform.position);
            OnBHGCollision?.Invoke(this); // For Network
        }
    }

    IEnumerator ExplosionBehaviour(Vector3 position)
    {
        
        if (!exploding)
        {
            exploding = true;
            transform.position = position;
            ExplosionManager.Instance.SpawnExplosion(explosionPool, transform.position);
            audioSource.Stop();
            visual.gameObject.SetActive(false);
            rbody.velocity = Vector3.zero;

            // Damage and OnShotDestroyed wait for delay after the explosion spawns. The object
            // itself lives delayBeforeDestroyingGameObject longer, and only the server removes it.
            yield return new WaitForSeconds(delay);
            ScreenShaker.AddTrauma(1f);

            if (BoltNetwork.IsServer)
            {
                ExplosionDamage(transform.position);
            }
            
            GetComponent<Collider>().enabled = false;
            
            if (BoltNetwork.IsServer)
            {
                OnShotDestroyed?.Invoke(this);
            }

            yield return new WaitForSeconds(delayBeforeDestroyingGameObject);
            timer = 0;

            if (BoltNetwork.IsServer && GetComponent<BoltEntity>().IsAttached)
            {
                BoltNetwork.Destroy(gameObject);
            }
            else if (BoltNetwork.IsServer)
            {
                Destroy(gameObject);
            }
        }
    }

    protected override void OnEnable()
    {
        hasDealtDamage = false;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }
}
