/*
 * Runs a pooled bomb that falls, lands and counts down to an explosion. OnEnable resets everything
 * a reuse needs, because the object is deactivated rather than destroyed after exploding. The
 * first collision arms the countdown. Update then runs Count, which starts a Flash pulse at each
 * whole-number tick, and each finished pulse speeds the countdown up. At zero, Explode shows a
 * pooled explosion, deals area damage on a Bolt server, and deactivates the bomb.
 */
using System.Collections;
using UnityEngine;

public class FallingTimeBomb : MonoBehaviour
{
    private float timer;
    [SerializeField] private float countFrom = 10.0f;

    private int count;

    [SerializeField] private Transform visual;

    [SerializeField] private AnimationCurveVariable scaleCurve;
    [SerializeField] private AnimationCurveVariable bounceCurve;

    [SerializeField] private ObjectPool explosionPool;
    [SerializeField] private ParticleSystem landingParticle;

    [Header("Audio")]
    [SerializeField] [FMODUnity.EventRef] private string fallingSound;
    [SerializeField] [FMODUnity.EventRef] private string landingSound;

    private Material material;
    private Rigidbody rbody;
    [SerializeField] private Color originColor = Color.white;
    [SerializeField] private Color heatupColor = Color.red;
    private float originalSpeedMultiplier;

    [SerializeField] private int damage = 10;
    [SerializeField] private float impactRadius = 1.0f;

    private float speedMultiplier = 3;
    private bool active;

    void OnEnable()
    {
        timer = countFrom;
        // Set one above the start value so the very first Count sees a different ceiling and
        // flashes at once: with countFrom 10, count is 11 and the first tick reads 10.
        count = (int)(timer + 1);
        active = false;
        // Undoes the increments made by Flash. Awake captures the original value, and Unity runs
        // Awake before the first OnEnable.
        speedMultiplier = originalSpeedMultiplier;

        if (material != null)
        {
            material.SetFloat("_Transition", 0);
        }

        GetComponent<Rigidbody>().velocity = Vector3.zero;
        visual.localPosition = Vector3.up;
        visual.localScale = Vector3.one;
        visual.eulerAngles = new Vector3(0, Random.Range(0, 360), Random.Range(0, 360));

        FMODUnity.RuntimeManager.PlayOneShot(fallingSound, transform.position); // SFX
    }

    void Awake()
    {
        timer = countFrom;
        originalSpeedMultiplier = speedMultiplier;
        material = visual.GetComponent<Renderer>().material;
        rbody = GetComponent<Rigidbody>();

    }

    private void FixedUpdate()
    {
        // ForceMode.Acceleration ignores mass, so the extra acceleration each step is gravity
        // multiplied by the mass value.
        rbody.AddForce(Physics.gravity * rbody.mass, ForceMode.Acceleration);
    }

    void Update()
    {
        if (!active)
            return;

        Count();

        if (timer <= 0)
        {
            Explode();
        }
    }


    void Count()
    {
        timer -= Time.deltaTime * speedMultiplier;

        // With speedMultiplier 3 the ceiling first drops about every third of a second, and each
        // drop starts another Flash.
        if (Mathf.CeilToInt(timer) != count)
        {
            count = Mathf.CeilToInt(timer);
            StartCoroutine(Flash());
        }

    }

    void HeatUp()
    {
        float colorPercentage = 1 - timer / countFrom;

        material.color = Color.Lerp(originColor, heatupColor, colorPercentage);
    }

    /// <summary>
    /// The pulse lasts about 1/speedMultiplier seconds, then adds one to speedMultiplier. Every
    /// later tick therefore runs faster, e.g. 3, then 4, then 5 seconds of countdown per real
    /// second.
    /// </summary>
    IEnumerator Flash()
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * speedMultiplier;

            float newScale = scaleCurve.Variable.Evaluate(t);

            visual.localScale = Vector3.one * newScale;
            yield return null;
        }

        speedMultiplier += 1;
    }

    void Explode()
    {
        var exp = explosionPool.GetAvailable();
        // The explosion takes the bomb's x and z but a fixed height of 0.5.
        exp.transform.position =
            new Vector3(transform.position.x, 0.5f, transform.position.z);
        exp.SetActive(true);

        // Damage is dealt only while Bolt is running and this peer is the server; the explosion
        // visual plays on every peer.
        if (BoltNetwork.IsRunning)
        {
            if (BoltNetwork.IsServer)
            {
                Damage();
            }
        }

        gameObject.SetActive(false);
    }

    void Damage()
    {
        // global:: is required because the method named Damage hides the Damage type inside this
        // class.
        DamageManager.Instance.SpawnAreaOfEffect(
            this.transform.position,
            Hazard.weaponID,
            damage,
            Players.NONE, global::Damage.DamageType.HITPOINT,
            false,
            impactRadius);
    }

    private void OnCollisionEnter(Collision other)
    {
        // Any first collision arms the countdown, but the particle, sound and bounce follow only
        // when that collision is on the ground layer.
        if (!active)
        {
            active = true;

            if (other.gameObject.layer == TagsAndLayersUtil.groundLayer)
            {
                if (landingParticle != null)
                {
                    landingParticle.Play();
                }

                FMODUnity.RuntimeManager.PlayOneShot(landingSound, transform.position); // SFX

                StartCoroutine(Bounce());
            }
        }
    }

    /// <summary>
    /// Lifts the visual from its landing position by the curve's value over one second, whatever
    /// speedMultiplier is.
    /// </summary>
    IEnumerator Bounce()
    {
        Vector3 startPos = visual.position;

        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime;

            visual.position = startPos + Vector3.up * bounceCurve.Variable.Evaluate(t);

            yield return null;
        }
    }
}
