/*
 * Fires an instant beam along the shot's forward axis and then chains it from tank to tank. On
 * enable, three parallel raycasts find the first impact; damage goes through the base shot's
 * DealDamage, and a hit on the player layer starts the chain. Each hop searches a lag-compensated
 * sphere around the last hit point, picks one tank not yet in hitTanks, waits
 * timeBetweenChainReactions, then damages and draws a beam to it. Beams are redrawn on the child
 * LineRenderers and faded through their material's _BeamFade property. When no new target is
 * found, a cooldown coroutine deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt.LagCompensation;
using FMODUnity;
using UnityEngine;

public class SC_ChainLightning : BaseShot
{

    private Vector3 currentPosition = Vector3.zero;

    [Header("Chaining settings")]
    [SerializeField]
    private float chainReactionDistance = 10;
    [SerializeField]
    private float timeBetweenChainReactions = 0.3f;
    [SerializeField]
    private float cooldownDuration = 2;

    [SerializeField]
    private TankPropertiesList tanks = null;

    /// <summary>
    /// Transforms that may not be chained to. It is seeded with the owner's tank on enable and
    /// grows by one for each hop.
    /// </summary>
    private List<Transform> hitTanks = new List<Transform>();
    /// <summary>
    /// The most recent chain target. It is kept when hitTanks is reset so the chain does not jump
    /// straight back onto the tank it is standing on.
    /// </summary>
    private Transform lastHitTank;

    [SerializeField]
    private float maxShootDistance = 60f;

    [SerializeField]
    private ParticleSystem damageParticle;

    [Header("Line Renderer Settings")]
    [SerializeField]
    private float squiggleSpacing = .75f;
    [SerializeField]
    private float beamWidth = 0.2f;
    [SerializeField]
    private float fadeDuration = 1f;
    [SerializeField]
    private ParticleSystem anticipationParticle;
    [SerializeField]
    private bool showAnticipation = false;
    [SerializeField]
    // the intensity of randomness when drawing the laser line from the first to the last point
    private AnimationCurveVariable squiggleIntensityCurve = null;
    // The curve for the multiple beams bouncing and fading out
    [SerializeField]
    private AnimationCurveVariable fadeCurve = null;
    // First line is anticipation
    // After the first line, the lines are beams (can be more than one)
    private List<LineRenderer> lines = new List<LineRenderer>();
    /// <summary>
    /// The LineRenderer on this object itself, used only to preview a hop when showAnticipation is
    /// set; it needs at least two positions for ChainReaction.
    /// </summary>
    private LineRenderer anticipationLine;
    private ColorChangeListener colorChanger;

    // People seem to be able to avoid pulses
    // This is supposed to be a layer mask damage thing
    [SerializeField]
    private LayermaskVariable damageMask = null;

    /// <summary>
    /// Kept index for index with lines, so lineMaterials[i] is the material of lines[i].
    /// </summary>
    private List<Material> lineMaterials = new List<Material>();

    [Header("Sound")]
    [SerializeField]
    [EventRef]
    private string chainingSnd = null;
    [SerializeField]
    [EventRef]
    private string impactSnd = null;

    public override void Initialize()
    {
        anticipationLine = GetComponent<LineRenderer>();
        anticipationLine.enabled = false;

        // The pool initializes its shots after deactivating them, so inactive lines count too.
        LineRenderer[] _lines = GetComponentsInChildren<LineRenderer>(true);

        lines.Clear();
        lineMaterials.Clear();

        // The root's own renderer is skipped, so lines holds only child renderers and the
        // anticipation line stays separate.
        foreach (LineRenderer line in _lines)
        {
            if (line.gameObject != this.gameObject)
            {
                lines.Add(line);
                lineMaterials.Add(line.material);
            }
        }

        colorChanger = damageParticle.GetComponent<ColorChangeListener>();

        initialized = true;
    }

    private void InitMaterialColor()
    {
        // With no owner there is no tank to take a colour from, so the lines keep their current
        // colours.
        if(owner == Players.NONE)
        {
            return; // We got called without initializing
        }
        colorChanger.Initialize(tanks.GetTank(owner));
        // Every beam line takes the owner's _RimColor, both as the material tint and as the
        // renderer's start and end colour.
        Color ownerColor = tanks.GetTank(owner).PlayerMaterial.GetColor("_RimColor");
        for(int i = 0; i < lines.Count; i++)
        {
            lineMaterials[i].SetColor("_TintColor", ownerColor);
            lines[i].startColor = ownerColor;
            lines[i].endColor = ownerColor;
        }
    }

    protected override void OnEnable()
    {
        if(!initialized)
        {
            Initialize();
        }

        // Shared properties; need to be last initialized as the OnEnable overrides stuff
        InitMaterialColor();
        currentPosition = transform.position;
        hitTanks.Clear();
        // If the owner has no tank, the NullReferenceException is swallowed and hitTanks starts
        // empty.
        try
        {
            hitTanks.Add(tanks.GetTank(owner).Tank.transform);
        }
        catch (System.NullReferenceException) { }

        RaycastBeam();
    }

    private void RaycastBeam()
    {
        float beamOffset = 0;
        RaycastHit hit;
        bool didHit = false;
        bool didHitPlayer = false;
        Vector3 lastHitPoint = Vector3.zero;
        float lastHitDistance = 0;
        // Raycast 3 times and draw lines parallel to each other
        for (int i = 0; i < 3; i++)
        {
            // Each ray starts one unit behind the shot and is shifted sideways by beamWidth times
            // beamOffset. The offsets are 0, -1 and +1 over the three passes, giving a centre ray
            // and one on each side.
            if (Physics.Raycast(new Ray((transform.forward * -1) + transform.position + (-transform.right * beamWidth * beamOffset), transform.forward), out hit, maxShootDistance, collisionMask.Variable))
            {
                didHit = true;
                lastHitPoint = hit.point;
                lastHitDistance = hit.distance;
                if (damageParticle != null)
                {
                    damageParticle.transform.position = hit.point;
                    damageParticle.Play();
                    PlayAudio(impactSnd, hit.point);
                    
                }
                // Damage is dealt on every pass whose hit is in damageMask, so up to three hits
                // can each call DealDamage.
                if ((damageMask.Variable & 1 << hit.collider.gameObject.layer) != 0)
                {
                    base.DealDamage(hit.point);

                    if (hit.collider.gameObject.layer == TagsAndLayersUtil.playerLayer)
                    {
                        hitTanks.Add(hit.collider.transform);
                        lastHitTank = hit.collider.transform;
                        didHitPlayer = true;
                        CheckForChainReaction(hit.point);
                        // Setting i to 3 ends the loop after this pass. The beam is then drawn to
                        // this player hit point, and later rays are not cast.
                        i = 3;
                    }
                }
            }

            // Until a player is hit, each pass starts its own CoolDown coroutine.
            if (!didHitPlayer)
            {
                StartCoroutine(CoolDown());
            }

            // The beam is drawn once after the loop, to the last point a ray hit.

            if (i == 0)
                beamOffset = -1;
            else if (i == 1)
                beamOffset = 1;
        }
        // A full miss draws the beam out to maxShootDistance. Otherwise it is drawn to the point
        // and distance of the last ray that hit.
        if (!didHit)
        {
            DrawAllBeams(transform.position, transform.position + transform.forward * maxShootDistance, maxShootDistance);
        }
        else
        {
            DrawAllBeams(transform.position, lastHitPoint, lastHitDistance);
            ScreenShaker.AddTrauma(1);
        }
    }

    private void RaycastBeam(Vector3 target)
    {
        // One chain hop: damage at the target, a beam from the previous hop point, then a search
        // for the next target from here.
        base.DealDamage(target);

        if (damageParticle != null)
        {
            damageParticle.transform.position = target;
            damageParticle.Play();

            // The chaining sound plays at the hop's start point, while the particle is moved to
            // the target.
            PlayAudio(chainingSnd, currentPosition);
        }

        DrawAllBeams(currentPosition, target, Vector3.Distance(currentPosition, target));

        CheckForChainReaction(target);
        
    }

    private void DrawAllBeams(Vector3 start, Vector3 target, float distance)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].enabled = true;

            // Index 0 is drawn as a straight line; every other line gets random squiggle points.
            if (i == 0)
            {
                // First line is the anticipation line
                DrawBeam(lines[i], start, target, distance, false);
            }
            else
            {
                DrawBeam(lines[i], start, target, distance, true);
            }
            StartCoroutine(FadeOutBeam(lines[i], distance));
        }
    }

    private void DrawBeam(LineRenderer lr, Vector3 fromPosition, Vector3 toPosition, float distance, bool squiggled)
    {
        List<Vector3> points = new List<Vector3>();

        points.Add(fromPosition);

        if (squiggled)
        {
            // Points are placed every squiggleSpacing up to, but not including, distance. For
            // example, distance 3 with spacing 0.75 adds points at 0.75, 1.5 and 2.25, giving 5
            // positions with the two ends. A distance of 0 adds none.
            for(float distanceTraveled = squiggleSpacing; distanceTraveled < distance; distanceTraveled += squiggleSpacing)
            {
                Vector3 standardPosition = Vector3.MoveTowards(fromPosition, toPosition, distanceTraveled);
                float currentSquiggleIntensity = squiggleIntensityCurve.Variable.Evaluate(distanceTraveled / distance);
                Vector3 squiggledPosition = RandomizePoint(standardPosition, currentSquiggleIntensity);
                points.Add(squiggledPosition);
            }
        }

        points.Add(toPosition);

        lr.positionCount = points.Count;
        lr.SetPositions(points.ToArray());
    }

    private Vector3 RandomizePoint(Vector3 point, float intensity)
    {
        // Each axis is offset independently within plus or minus intensity, so the jitter fills a
        // cube rather than a sphere.
        float x = point.x + Random.Range(intensity * -1, intensity);
        float y = point.y + Random.Range(intensity * -1, intensity);
        float z = point.z + Random.Range(intensity * -1, intensity);

        return new Vector3(x, y, z);
    }

    protected override void OnDisable()
    {
        foreach (LineRenderer line in lines)
        {
            line.positionCount = 0;
        }

        TerminateShotInfo();
    }

    private IEnumerator FadeOutBeam(LineRenderer lr, float distance)
    {
        float timer = 0;
        float duration = fadeDuration;
        while (timer < duration)
        {
            float lerpValue = timer / duration;

            // The fade value comes from fadeCurve at the normalised time and is forced to 1 once
            // fadeDuration has passed.
            lr.material.SetFloat("_BeamFade", fadeCurve.Variable.Evaluate(lerpValue));

            timer += Time.deltaTime;
            yield return null;
        }
        lr.material.SetFloat("_BeamFade", 1f);
    }

    private void CheckForChainReaction(Vector3 target, int loops = 1)
    {
        currentPosition = target;

        bool hitSomethingElse = false;

        // Bolt's lag-compensated overlap returns hitboxes of networked bodies within
        // chainReactionDistance of the last hit point.
        BoltPhysicsHits hits = BoltNetwork.OverlapSphereAll(currentPosition, chainReactionDistance);

        if (hits.count > 0)
        {
            // Avoid hitting the shooting tank itself
            for (int i = 0; i < hits.count; i++)
            {
                // The first body in result order that is not in hitTanks becomes the single next
                // target.
                if (!hitTanks.Contains(hits[i].body.transform))
                {
                    hitSomethingElse = true;

                    hitTanks.Add(hits[i].body.transform);
                    lastHitTank = hits[i].body.transform;
                    StartCoroutine(ChainReaction(hits[i].body.transform));
                    break;  // Only do one chain
                }
            }

            // We didn't hit anything, but there were targets close that we didn't hit
            // Stop checking the tanks and check the closest target first
            if (!hitSomethingElse && hits.count > 1 && loops > 0)
            {
                // hitTanks is cut back to the owner and the current tank, then the search is done
                // once more with loops set to 0. For example, with tanks B and C in range after
                // hitting B then C, the retry from C picks B again. So two tanks that stay close
                // can alternate hops.
                hitTanks.Clear();
                hitTanks.Add(tanks.GetTank(owner).Tank.transform);
                hitTanks.Add(lastHitTank);
                CheckForChainReaction(target, 0); // Recursive call, but hitTanks prevents infinte loop, and we only check one more time
            }
        }

        // With no new target the chain stops here, and the object is deactivated after
        // cooldownDuration.
        if (!hitSomethingElse)
        {
            StartCoroutine(CoolDown());
        }
    }

    private void PlayAudio(string snd, Vector3 position)
    {
        RuntimeManager.PlayOneShot(snd, position);
    }

    private IEnumerator ChainReaction(Transform target)
    {
        if (showAnticipation)
        {
            anticipationLine.SetPosition(0, currentPosition);
            anticipationLine.SetPosition(1, target.position);
            anticipationLine.enabled = true;
            anticipationParticle.gameObject.SetActive(true);

            float timer = 0;
            while (timer < timeBetweenChainReactions)
            {
                float lerpValue = timer / timeBetweenChainReactions;

                timer += Time.deltaTime;
                anticipationParticle.transform.position = Vector3.Lerp(currentPosition, target.position, lerpValue);
                yield return null;
            }

            anticipationParticle.gameObject.SetActive(false);
            anticipationLine.enabled = false;
        }
        else
        {
            // Without the preview, the hop is simply delayed by the same time.
            yield return new WaitForSeconds(timeBetweenChainReactions);
        }

        
        // Fade is reset to 0 on every line before the hop, so the beams are fully visible when
        // redrawn.
        for(int i = 0; i < lines.Count; i++)
        {
            lines[i].material.SetFloat("_BeamFade", 0);
        }

        // The target's position is read after the delay, so the hop lands where the tank is now,
        // not where it was found.
        RaycastBeam(target.position);
    }

    private IEnumerator CoolDown()
    {
        yield return new WaitForSeconds(cooldownDuration);
        // Deactivating the object stops its running coroutines and triggers OnDisable, which
        // clears the line points.
        gameObject.SetActive(false);
    }
}
