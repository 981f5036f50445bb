/*
 * Drives a volcano hazard that swells at intervals and then throws pooled stones at random points
 * in a ring between minRadius and maxRadius. A single timer, advanced in Animate, moves the state
 * from idle through anticipating to spitting. Update starts LaunchMultiple once the timer passes
 * spawnRate, and Animate scales the mesh height along two animation curves. In a Bolt network
 * session the server publishes state and timer through a BoltSyncronizeTimer, and clients follow
 * that state and replay launches from a seeded random sequence. Looping mode repeats the cycle,
 * while ShootContinuously turns the first eruption into an endless stream.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;

public class Volcano : Saveable_Entity {

    public enum VolcanoBehaviour
    {
        Looping,
        ShootContinuously


    }
    /// <summary>
    /// The server or an offline game decides the transitions; clients copy the networked value,
    /// except that LaunchMultiple sets SPITTING locally.
    /// </summary>
    enum VolcanoState
    {
        IDLE,
        ANTICIPATING,
        SPITTING
    }

    [Header("Damage Area")]
    public double minRadius = 5;
    public double maxRadius = 20;

    /// <summary>
    /// spawnRate is the length of one cycle in timer seconds, and startDelay shortens only the
    /// first cycle (see Initialize).
    /// </summary>
    [Header("Spawning")]
    public double startDelay = 3;
    [Tooltip("Rate at which the volcano spits")]
    public double spawnRate = 10;
    /// <summary>
    /// Sets the gap between stones in a burst: at 3 per second, each stone follows the previous one
    /// after about 0.33 s.
    /// </summary>
    public double volcanostonesPerSecond = 3;
    /// <summary>
    /// Number of stones per burst, and also the starting pool size.
    /// </summary>
    public int stoneCount = 10;

    [HideInInspector]
    public string volcanoSpitAnimPath = "";

    public VolcanoBehaviour volcanoBehaviour = VolcanoBehaviour.Looping;
    [SerializeField]
    IntVariable seed;

    VolcanoState volcanoState = VolcanoState.IDLE;
    VolcanoState prevVolcanoState = VolcanoState.IDLE;
    /// <summary>
    /// Seconds into the current cycle; Initialize may start it below zero, and each Looping burst
    /// resets it to zero.
    /// </summary>
    float timer = 0;


    [SerializeField]
    Transform spawnpoint;
    [SerializeField]
    VolcanoStone vulcanoStonePrefab;
    [Header("Particles")]
    [SerializeField]
    ParticleSystem[] spitParticles;

    [Header("Anticipation")]
    [SerializeField]
    float anticipationTime = 2;
    [SerializeField]
    AnimationCurveVariable vulcanoAnticipationAnimCurve;

    [SerializeField]
    AnimationCurveVariable vulcanoAfterSpitAnimCurve;
    [SerializeField]
    float afterSpitTime = 2;
    Vector3 defaultScale;

    float afterSpitTimer = 0;

    /// <summary>
    /// Stones are reused: inactive entries are free, and active ones are in flight.
    /// </summary>
    List<VolcanoStone> pool=new List<VolcanoStone>();

    [SerializeField]
    MotorShake motorShake;

    [Header("Audio")]
    [SerializeField, EventRef]
    string anticipationSnd;
    [SerializeField, EventRef]
    string spitSnd;

    /// <summary>
    /// Stays false until Initialize runs, so Update does nothing during the network start delay.
    /// </summary>
    bool active = false;

    /// <summary>
    /// Set once in ShootContinuously mode so that Update starts the burst only one time.
    /// </summary>
    bool shootingContiniously=false;

    /// <summary>
    /// Assigned only in networked sessions; every use is guarded by BoltNetwork checks, so offline
    /// play never touches it.
    /// </summary>
    BoltSyncronizeTimer syncronizer;
    public override void Init()
    {
        // Loads the after-spit curve from Resources at volcanoSpitAnimPath; the as-cast leaves the
        // field null if the asset is missing or is another type.
        vulcanoAfterSpitAnimCurve = Resources.Load(volcanoSpitAnimPath) as AnimationCurveVariable;
    }
    IEnumerator Delay()
    {
        // Clients wait two seconds minus half of the server's PingNetwork value, and the server
        // waits the full two seconds. Abs keeps the wait non-negative if half the ping exceeds
        // two.
        float delay = 0;
        if (BoltNetwork.IsClient)
        {
            delay = BoltNetwork.Server.PingNetwork / 2;
            yield return new WaitForSeconds(Mathf.Abs(2 - delay));
        }
        else
        {
            yield return new WaitForSeconds(2);
        }
        Initialize();

        syncronizer = GetComponent<BoltSyncronizeTimer>();

        // The server writes its initial state into the synchronizer as soon as the synchronizer is
        // fetched.
        if (!BoltNetwork.IsSinglePlayer && BoltNetwork.IsServer)
        {
            syncronizer.state.EnumState = (int)volcanoState;
        }
    }
    private void Start()
    {
        // Offline, initialization happens at once and no synchronizer is fetched.
        if (!BoltNetwork.IsRunning)
        {
            Initialize();
            return;
        }
        // Instantiate gives this volcano its own copy of the seed asset, so the increments in
        // PerlinLaunch leave the shared asset unchanged.
        seed = Instantiate(seed);

        StartCoroutine(Delay());       
            
    }

    void Initialize()
    {
        volcanoState = VolcanoState.IDLE;
        prevVolcanoState = volcanoState;
        defaultScale = transform.localScale;
        CreateVulcanoStonePool();
       
            // With the defaults spawnRate 10, anticipationTime 2 and startDelay 3, the timer
            // starts at 8 - 3 = 5. Anticipation therefore begins after 3 s and the first burst
            // after just over 5 s.
            timer = (float)(spawnRate - anticipationTime) - (float)startDelay;    
        active = true;
    }

    void CreateVulcanoStonePool()
    {
        for(int i=0; i < stoneCount; i++)
        {
            pool.Add(CreateStone());
        }
    }
    private void OnDestroy()
    {
        // Stones sit under the volcano's parent rather than the volcano, so they have to be
        // destroyed here explicitly.
        for (int i = pool.Count - 1; i >= 0; i--)
        {
            Destroy(pool[i].gameObject);
        }
    }
    VolcanoStone CreateStone()
    {
        // Parenting to transform.parent keeps stones out of the volcano's hierarchy, so the scale
        // animation in Animate does not stretch them.
        VolcanoStone newStone = (Instantiate(vulcanoStonePrefab, spawnpoint.position, Quaternion.identity,transform.parent));
        newStone.Initialize();
        newStone.gameObject.SetActive(false);
        return newStone;
    }
    /// <summary>
    /// Returns the first inactive pooled stone; if every stone is in flight, the pool grows by one.
    /// </summary>
    VolcanoStone GetAvailableStone()
    {
        VolcanoStone vulcanoStone;

        foreach (VolcanoStone stone in pool)
        {
            if (!stone.gameObject.activeSelf)
                return stone;
        }
        vulcanoStone = CreateStone();
        pool.Add(vulcanoStone);

        return vulcanoStone;
    }

    private void Update()
    {
        if (!active)
            return;

            Animate();       


            // Only the server or an offline game starts bursts here; clients start theirs from the
            // synchronized state below.
            if (timer > spawnRate && !BoltNetwork.IsClient&&!shootingContiniously)
            {
                // ShootContinuously sets the flag so this branch never runs again. Looping instead
                // resets the timer, both locally and on the synchronizer, to begin a new cycle.
                if (volcanoBehaviour == VolcanoBehaviour.ShootContinuously)                
                    shootingContiniously = true;
                
                
                if (volcanoBehaviour == VolcanoBehaviour.Looping)
                {

                    timer = 0;
                    if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
                    {
                        syncronizer.ResetTimer();
                    }
                }
                StartCoroutine(LaunchMultiple());
            }
        // When the local and networked states differ, the server pushes its own state and a client
        // adopts the server's, keeping its old value. On the server, prevVolcanoState keeps the
        // IDLE set in Initialize, so both branches below run only on clients.
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer && (int)volcanoState != syncronizer.state.EnumState)
        {
            if (BoltNetwork.IsServer)
            {
                syncronizer.state.EnumState = (int)volcanoState;
            }
            else
            {
                prevVolcanoState = volcanoState;
                volcanoState = (VolcanoState)syncronizer.state.EnumState;
            }

            if (volcanoState == VolcanoState.SPITTING)
            {
                // SPIT ON CLIENT TOO
                if (BoltNetwork.IsClient)
                {
                    timer = 0;
                    StartCoroutine(LaunchMultiple());
                }
            }
            else if (volcanoState == VolcanoState.IDLE  && prevVolcanoState==VolcanoState.ANTICIPATING)
            {                
                // A client that sees the state go from anticipating straight to idle takes the
                // server's timer and runs a burst; LaunchMultiple then sets its state to SPITTING.
                timer = syncronizer.state.Time;
                StartCoroutine(LaunchMultiple());
            }
        }
    }

    void Animate()
    {
        // The server copies its timer to the synchronizer every frame; clients advance their own
        // and replace it only in Update.
        timer += Time.deltaTime;
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
        {
            if (BoltNetwork.IsServer)
            {
                syncronizer.state.Time = timer;
            }
        }

                
        if (volcanoState != VolcanoState.SPITTING)
        {
            // The denominator equals anticipationTime, so timeValue runs from 0 to 1 over the last
            // anticipationTime seconds of the cycle. With spawnRate 10 and anticipationTime 2, a
            // timer of 9 gives clamp(1, 0, 2) / 2 = 0.5, and any timer of 8 or less gives 0.
            float timeValue = Mathf.Clamp(timer - ((float)spawnRate - anticipationTime), 0, anticipationTime) / (((float)spawnRate) - ((float)spawnRate - anticipationTime));
            float scaleValue = vulcanoAnticipationAnimCurve.Variable.Evaluate(timeValue);

            if(timeValue <= 0)
            {
                // Only the server or an offline game changes the state; clients receive it through
                // the synchronizer.
                if (!BoltNetwork.IsClient)
                {
                    volcanoState = VolcanoState.IDLE;
                }
            }
            else
            {
                // The anticipation sound is tied to the IDLE state, which the server leaves on the
                // same frame by switching to ANTICIPATING.
                if (volcanoState == VolcanoState.IDLE)
                {
                    
                    PlaySound(anticipationSnd);

                    if (!BoltNetwork.IsClient)
                    {
                        volcanoState = VolcanoState.ANTICIPATING;
                    }
                }
            }

            //Animate Scale
            transform.localScale = new Vector3(defaultScale.x, defaultScale.y * scaleValue, defaultScale.z);
            return;
        }
        // After a burst the height follows the after-spit curve over afterSpitTime seconds.
        // LaunchMultiple resets afterSpitTimer to zero, and the clamp holds the ratio at 1 once
        // that time has passed.
        afterSpitTimer += Time.deltaTime;
        afterSpitTimer = Mathf.Clamp(afterSpitTimer, 0, afterSpitTime);
        float afterSpitTimeValue = afterSpitTimer / afterSpitTime;
        float afterSpitScaleValue = vulcanoAfterSpitAnimCurve.Variable.Evaluate(afterSpitTimeValue);
        // In Looping mode, reaching the end returns to IDLE; the timer was reset at the burst, so
        // the anticipation window is far off again. In ShootContinuously mode the state stays
        // SPITTING, and the motor shake is switched on every frame from then on.
        if (afterSpitTimeValue == 1 && volcanoBehaviour == VolcanoBehaviour.Looping)
        {
            if (!BoltNetwork.IsClient)
            {
                volcanoState = VolcanoState.IDLE;
            }
        }
        else if(afterSpitTimeValue==1)
        {
            motorShake.enabled = true;
            motorShake.ToggleShake(true);
        }

        transform.localScale = new Vector3(defaultScale.x, defaultScale.y * afterSpitScaleValue, defaultScale.z);
    }

    void PerlinLaunch()
    {
        // Reseeding Unity's global random generator from the seed and then incrementing the seed
        // makes each launch draw from a fixed sequence. Server and client therefore land stones on
        // the same points as long as their seed values agree.
        UnityEngine.Random.InitState(seed.Variable);
        seed.Variable++;

        // The normalized unit-circle point gives a horizontal direction, which is scaled to a
        // distance between minRadius and maxRadius. Half that distance is passed to
        // CalculateThrowData as its third argument: 6 for a stone landing 12 units away.
        Vector2 random = UnityEngine.Random.insideUnitCircle.normalized;
        random *= UnityEngine.Random.Range((float)minRadius, (float)maxRadius);
        Vector3 target = transform.position + new Vector3(random.x, 0, random.y);

        Utils.ThrowData properties = Utils.CalculateThrowData(spawnpoint.position, target, random.magnitude / 2, Physics.gravity.y);

        VolcanoStone stone = GetAvailableStone();
        stone.transform.position = spawnpoint.position;
        stone.SetVelocity(properties.velocity);
        stone.SetTarget(target);
        stone.gameObject.SetActive(true);



    }


    void Launch()
    {
        // Same as PerlinLaunch without reseeding; used when Bolt is not running.
        Vector2 random = UnityEngine.Random.insideUnitCircle.normalized;
        random *= UnityEngine.Random.Range((float)minRadius, (float)maxRadius); 
        Vector3 target = transform.position + new Vector3(random.x, 0, random.y);

        Utils.ThrowData properties = Utils.CalculateThrowData(spawnpoint.position, target, random.magnitude / 2, Physics.gravity.y);

        VolcanoStone stone = GetAvailableStone();
        stone.transform.position = spawnpoint.position;
        stone.SetVelocity(properties.velocity);
        stone.SetTarget(target);
        stone.gameObject.SetActive(true);
    }

    IEnumerator LaunchMultiple()
    {
        // Entering SPITTING and zeroing afterSpitTimer restarts the after-spit animation in
        // Animate.
        volcanoState = VolcanoState.SPITTING;
        afterSpitTimer = 0;
        PlaySound(spitSnd);
        // spitParticles needs one entry, plus a second one for ShootContinuously mode.
        spitParticles[0].Play();
        if (volcanoBehaviour == VolcanoBehaviour.ShootContinuously)
        {
            spitParticles[1].Play();          
        }
        for (int i = 0; i < stoneCount; i++)             
        {
            if (BoltNetwork.IsRunning)
                PerlinLaunch();
            else if (!BoltNetwork.IsRunning)
                Launch();
            // With the defaults, 10 stones at 3 per second make a burst of about 3.3 s.
            yield return new WaitForSeconds(1 / (float)volcanostonesPerSecond);
        }
        if (volcanoBehaviour == VolcanoBehaviour.ShootContinuously)
        {
            // In ShootContinuously mode the burst hands over to an endless stream at the same
            // rate.
            StartCoroutine(LaunchContinuously());
        }
    }

    IEnumerator LaunchContinuously()
    {

        // The loop has no exit; it ends only when Unity stops the coroutine, for example when the
        // object is disabled or destroyed.
        while (true)
        {
            if (BoltNetwork.IsRunning)
            {
                PerlinLaunch();
                
            }
            else if (!BoltNetwork.IsRunning)
                Launch();


            yield return new WaitForSeconds(1 / (float)volcanostonesPerSecond);
        }
    }

    void PlaySound(string clip)
    {
        // FMOD plays the event once at the volcano's position.
        RuntimeManager.PlayOneShot(clip, transform.position);
    }

    /// <summary>
    /// Draws the landing ring in the editor: red for minRadius, yellow for maxRadius.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, (float)minRadius);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, (float)maxRadius);
    }

}
