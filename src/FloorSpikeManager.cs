/*
 * Places floor spike prefabs at positions authored in edit mode and runs them in play mode. In
 * edit mode, Start announces the manager through OnManagerCreated and Update draws a mesh preview
 * for each entry. In play mode, Start instantiates one FloorSpikes per entry with the shared
 * timing settings, and Update advances their state machines each frame. Timed spikes share one
 * timer, which is zeroed when a spike re-enters anticipation and copied into every spike so they
 * stay in phase. When neither a client nor single player, that timer is published through
 * OnUpdate. Trigger spikes each keep their own timer and start when a tank comes within
 * triggerRange.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FloorSpikeManager : Saveable_Entity
{
    /// <summary>
    /// Normal fills all four corners of a cell, Halved fills two neighbouring corners starting at
    /// offsetIndex, and Single fills the one corner at offsetIndex, as DrawSpike previews them.
    /// </summary>
    public enum SpikeType { Normal, Halved, Single};
    
    public enum SpikeActivation { OnTrigger, OnTimer };

    [System.Serializable]
    public class EditorSpikeObject
    {
        public SpikeType spikeType;
        public Vector3 position;
        /// <summary>
        /// Index into offsets, from 0 to 3; Start also uses it to pick the spawned prefab's Y
        /// rotation in 90 degree steps.
        /// </summary>
        public int offsetIndex;

        public EditorSpikeObject(SpikeType t, Vector3 p, int offset) { spikeType = t; position = p; offsetIndex = offset; }
    }

    /// <summary>
    /// Raised with the shared timer and the first spike's state as an int, at most once per half
    /// second of timer change.
    /// </summary>
    public System.Action<float, int> OnUpdate;

    [SerializeField] private TankPropertiesList tanks;

    [HideInInspector]
    public List<EditorSpikeObject> editorSpikes = new List<EditorSpikeObject>();
    private List<FloorSpikes> spawnedSpikes = new List<FloorSpikes>();

    [HideInInspector]
    public float startOffset;

    [HideInInspector]
    public SpikeActivation spikeActivation = SpikeActivation.OnTimer;
    /// <summary>
    /// One flag per authored spike, true while any tank is within triggerRange; it is allocated
    /// only in OnTrigger mode.
    /// </summary>
    private bool[] triggeredSpikes;

    /// <summary>
    /// The three durations are seconds of spike timer and are copied into each spike by Start; with
    /// the defaults 2, 1 and 2 a timed spike cycles every 5 seconds.
    /// </summary>
    [HideInInspector]
    public float loweredDuration = 2;
    [HideInInspector]
    public float anticipationDuration = 1;
    [HideInInspector]
    public float raisedDuration = 2;
    [HideInInspector]
    public float speedMultiplier = 12;

    [SerializeField] private float triggerRange = 1;

    public bool[] TriggeredSpikes
    {
        get { return triggeredSpikes; }
        set { triggeredSpikes = value; }
    }

    /// <summary>
    /// Shared phase clock for timed spikes, written by Update and by UpdateTimers.
    /// </summary>
    private float timer;
    public float Timer
    {
        get { return timer; }
        set { timer = value; }
    }

    [SerializeField] private IntVariable seed;

    /// <summary>
    /// Timer value at the last OnUpdate broadcast.
    /// </summary>
    private float updateTimer;

    /// <summary>
    /// Gates all play-mode updates; Start sets it directly for timed managers, and Delay sets it
    /// for trigger managers.
    /// </summary>
    private bool active;
    /// <summary>
    /// Ensures the shared dust particle system is created only once.
    /// </summary>
    private bool spikeParticleSpawned;

    [Header("Prefab Variables")]
    [SerializeField] private Mesh mesh;
    [SerializeField] private Material material;
    [SerializeField] private GameObject normalSpikePrefab;
    [SerializeField] private GameObject halvedSpikePrefab;
    [SerializeField] private GameObject singleSpikePrefab;

    /// <summary>
    /// Four diagonal cell corners half a unit out, clockwise seen from above: (0.5,0,0.5),
    /// (0.5,0,-0.5), (-0.5,0,-0.5), (-0.5,0,0.5). Index i+1 is the next corner, which Halved
    /// previews rely on.
    /// </summary>
    private Vector3[] offsets = new Vector3[]
    {
        (Vector3.forward + Vector3.right) / 2
        ,(-Vector3.forward + Vector3.right) / 2
        ,(-Vector3.forward + -Vector3.right) / 2
        ,(Vector3.forward + -Vector3.right) / 2
    };
    public Vector3[] Offsets
    {
        get { return offsets; }
    }

    /// <summary>
    /// Both are raised only outside play mode, from Start and OnDestroy respectively.
    /// </summary>
    public static System.Action<FloorSpikeManager> OnManagerCreated;
    public static System.Action<FloorSpikeManager> OnManagerDestroyed;

    /// <summary>
    /// State of the first spawned spike as an int, kept current by the authority branch of Update
    /// or set by UpdateStates.
    /// </summary>
    public int SpikeState { get; set; }
    public Vector3 GetPoint(int i)
    {
        return editorSpikes[i].position;
    }
     

    /// <summary>
    /// Drops spikes placed on exactly the same position, keeping one of each. Iterates backwards so
    /// RemoveAt does not shift entries still to be visited; i is stepped back when an entry before
    /// it is removed, so it keeps pointing at the same spike.
    /// </summary>
    public override void ReadyFields()
    {

        for(int i = editorSpikes.Count-1; i >= 0; i--)
        {
            for(int j = editorSpikes.Count - 1; j >= 0; j--)
            {
                if (i != j && editorSpikes[i].position == editorSpikes[j].position)
                {
                    editorSpikes.RemoveAt(j);
                    if (j < i)
                        i--;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (!Application.isPlaying)
        {
            OnManagerDestroyed?.Invoke(this);
        }
    }

    /// <summary>
    /// Holds trigger managers inactive for 2 seconds; a client subtracts half the server ping
    /// value, so 0.1 gives 1.9 seconds, and Abs keeps the wait non-negative.
    /// </summary>
    private IEnumerator Delay()
    {
        float t = 0;
        if (BoltNetwork.IsClient)
            t = BoltNetwork.Server.PingNetwork / 2;

        if (BoltNetwork.IsClient)
            yield return new WaitForSeconds(Mathf.Abs(2 - t));
        else
            yield return new WaitForSeconds(2);
        active = true;
    }

    private void Start()
    {
        if (!Application.isPlaying)
        {
            OnManagerCreated?.Invoke(this);
            return;
        }

        // Replaced with a clone before it is incremented per spike, so the serialized original is
        // not changed.
        seed = Instantiate(seed);

        if (spikeActivation == SpikeActivation.OnTrigger)
            triggeredSpikes = new bool[editorSpikes.Count];

        // Manager-level state starts at Anticipating to match the spikes it is about to spawn.
        SpikeState = (int)FloorSpikes.SpikeState.Anticipating;

        for (int i = 0; i < editorSpikes.Count; i++)
        {
            GameObject spikes = null;

            switch (editorSpikes[i].spikeType)
            {
                case SpikeType.Normal:
                    spikes = normalSpikePrefab;
                    break;
                case SpikeType.Halved:
                    spikes = halvedSpikePrefab;
                    break;
                case SpikeType.Single:
                    spikes = singleSpikePrefab;
                    break;
                default:
                    spikes = normalSpikePrefab;
                    break;
            }

            Quaternion rot = Quaternion.identity;
            // Yaw comes from offsetIndex; index 2 yields 180 degrees.
            rot.eulerAngles = new Vector3(0, GetOffsetRotation(editorSpikes[i].offsetIndex), 0);

            

            // Spawned as a child of the manager, which also becomes the parent of the shared
            // particle system.
            FloorSpikes fs = Instantiate(spikes, GetPoint(i), rot, transform).GetComponent<FloorSpikes>();
            fs.SetSpikeSettings(startOffset, loweredDuration, anticipationDuration, raisedDuration, speedMultiplier, (spikeActivation == SpikeActivation.OnTrigger ? true : false));
            // Offline a timed spike raises dust in Initialize, so the shared particle system is made
            // from the first spike before that.
            spawnedSpikes.Add(fs);
            InitSpikeParticle();
            fs.Initialize(seed.Variable);

            // Consecutive seeds: the k-th spike gets the starting value plus k.
            seed.Variable++;
        }

        // Does nothing if the loop already created the particle system.
        InitSpikeParticle();
        // Trigger managers wait for Delay before checking ranges; timed managers start at once,
        // each spike having already begun its own start sequence in Initialize.
        if (spikeActivation == SpikeActivation.OnTrigger)
            StartCoroutine(Delay());
        else
            active = true;
    }

    /// <summary>
    /// Creates the shared particle system once, through the first spawned spike, which picks the
    /// trigger or timed particle prefab from its own settings.
    /// </summary>
    private void InitSpikeParticle()
    {
        if (spikeParticleSpawned)
            return;
        
        spikeParticleSpawned = true;
        spawnedSpikes[0].InitSpikeParticle();                             
    }

    /// <summary>
    /// Integer division gives 360 / 4 = 90 degree steps, so index 3 maps to 270, and any index
    /// outside 0 to 3 falls back to 90.
    /// </summary>
    private float GetOffsetRotation(int offset)
    {
        float angle = 360 / offsets.Length;
        for (int i = 0; i < offsets.Length; i++)
        {
            if (offset == i)
                return angle * i;
        }
        return angle;
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            // Edit-mode preview, which runs on editor updates because of ExecuteInEditMode.
            for(int i = 0; i < editorSpikes.Count; i++)
            {
                DrawSpike(i);
            }
        }
        else
        {
            if (active)
            {
                if (spikeActivation == SpikeActivation.OnTrigger)
                {
                    // Refreshes triggeredSpikes before it is read below.
                    ChecKTriggerRange();

                    for (int i = 0; i < triggeredSpikes.Length; i++)
                    {
                        // Each trigger spike keeps its own clock: it is zeroed when the spike asks
                        // for a reset on entering anticipation, and advanced only while the spike
                        // is active.
                        if (spawnedSpikes[i].ResetTimer)
                        {
                            spawnedSpikes[i].Timer = 0;
                            spawnedSpikes[i].ResetTimer = false;
                        }

                        // A tank in range starts a spike that is not already running; activated is
                        // cleared again on retraction, so a tank that stays in range restarts it.
                        if (triggeredSpikes[i] && !spawnedSpikes[i].activated)
                        {
                            spawnedSpikes[i].InitSpikes(false);
                        }

                        if (spawnedSpikes[i].Active)
                            spawnedSpikes[i].Timer += Time.deltaTime;
                    }
                }
                else if(!BoltNetwork.IsClient && !BoltNetwork.IsSinglePlayer)
                {
                    for (int i = 0; i < spawnedSpikes.Count; i++)
                    {
                        // Any spike re-entering anticipation zeroes the shared timer, which
                        // restarts every spike's cycle together because they all read it.
                        if (spawnedSpikes[i].ResetTimer)
                        {
                            timer = 0;
                            spawnedSpikes[i].Timer = 0;
                            spawnedSpikes[i].ResetTimer = false;
                        }
                    }


                    // The first spike stands in for all of them, since they share one timer.
                    if (spawnedSpikes[0].Active)
                        timer += Time.deltaTime;

                    UpdateTimers(timer);
                    SpikeState = (int)spawnedSpikes[0].state;
                    // Broadcasts when the timer has moved more than half a second since the last
                    // broadcast. A reset also counts: going from 5.02 to 0 differs by 5.02 and
                    // triggers one.
                    if(Mathf.Abs(timer - updateTimer) > 0.5f)
                    {
                        updateTimer = timer;
                        OnUpdate?.Invoke(timer, SpikeState);
                    }
                    
                }
                else if(spikeActivation == SpikeActivation.OnTimer)
                {
                    for (int i = 0; i < spawnedSpikes.Count; i++)
                    {
                        if (spawnedSpikes[i].ResetTimer)
                        {
                            timer = 0;
                            spawnedSpikes[i].Timer = 0;
                            spawnedSpikes[i].ResetTimer = false;
                        }
                    }


                    if (spawnedSpikes[0].Active)
                        timer += Time.deltaTime;

                    //update timers to spawned spikes
                    UpdateTimers(timer);
                }

                // Runs each spike's state machine after this frame's timers are set.
                for (int i = 0; i < spawnedSpikes.Count; i++)
                {
                    spawnedSpikes[i].UpdateSpikeBehaviour();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same corner rules as SpikeType; for example, a Halved spike with offsetIndex 3
    /// draws corners 3 and 0. Meshes go on the InvisibleForCamera layer.
    /// </summary>
    private void DrawSpike(int x)
    {
        switch (editorSpikes[x].spikeType)
        {
            case SpikeType.Normal:
                for (int i = 0; i < 4; i++)
                {
                    Graphics.DrawMesh(mesh, GetPoint(x) + offsets[i], Quaternion.identity, material, LayerMask.NameToLayer("InvisibleForCamera"));
                }
                break;
            case SpikeType.Halved:
                Graphics.DrawMesh(mesh, GetPoint(x) + offsets[editorSpikes[x].offsetIndex], Quaternion.identity, material, LayerMask.NameToLayer("InvisibleForCamera"));
                Graphics.DrawMesh(mesh, GetPoint(x) + offsets[editorSpikes[x].offsetIndex + 1 >= offsets.Length ? 0 : editorSpikes[x].offsetIndex + 1], Quaternion.identity, material, LayerMask.NameToLayer("InvisibleForCamera"));
                break;
            case SpikeType.Single:
                Graphics.DrawMesh(mesh, GetPoint(x) + offsets[editorSpikes[x].offsetIndex], Quaternion.identity, material, LayerMask.NameToLayer("InvisibleForCamera"));
                break;
            default:
                for (int i = 0; i < 4; i++)
                {
                    Graphics.DrawMesh(mesh, GetPoint(x) + offsets[i], Quaternion.identity, material, LayerMask.NameToLayer("InvisibleForCamera"));
                }
                break;
        }
    }

    /// <summary>
    /// For each spike, the flag ends true when any tank is within triggerRange. The first tank in
    /// range sets it and ends the scan, and a tank out of range sets false only until a later one
    /// is found in range. With no tanks the flag keeps its previous value.
    /// </summary>
    private void ChecKTriggerRange()
    {
        for(int i = 0; i < editorSpikes.Count; i++)
        {
            for(int j = 0; j < tanks.Variable.Count; j++)
            {
                if (Vector3.Distance(GetPoint(i), tanks.Variable[j].Tank.transform.position) <= triggerRange)
                {
                    triggeredSpikes[i] = true;
                    j = tanks.Variable.Count; //break out of inner for
                }
                else
                    triggeredSpikes[i] = false;
            }
        }
    }
    /// <summary>
    /// Pushes one time value to the manager and every spike; Update uses it for timed spikes.
    /// </summary>
    public void UpdateTimers(float t)
    {
        Timer = t;
        for (int i = 0; i < spawnedSpikes.Count; i++)
        {
            spawnedSpikes[i].Timer = t;       
        }

    }

    /// <summary>
    /// Assigns the state directly instead of through ChangeSpikeState, so no entry sounds,
    /// particles or collider changes run. A spike already Active that is told Active again has its
    /// timer zeroed.
    /// </summary>
    public void UpdateStates(int state)
    {
        SpikeState = state;
        for (int i = 0; i < spawnedSpikes.Count; i++)
        {
            if (spawnedSpikes[i].state == FloorSpikes.SpikeState.Active && state == (int)FloorSpikes.SpikeState.Active)
            {
                spawnedSpikes[i].Timer = 0;
            }
            spawnedSpikes[i].state = (FloorSpikes.SpikeState)state;
        }
    }

    /// <summary>
    /// bools is indexed in step with spawnedSpikes; a true flag starts a spike that is not yet
    /// activated.
    /// </summary>
    public void UpdateActiveSpikes(bool[] bools)
    {
        for (int i = 0; i < bools.Length; i++)
        {
            if (bools[i] && !spawnedSpikes[i].activated)
            {
                spawnedSpikes[i].InitSpikes(false);
            }
            else if(spawnedSpikes[i].activated)
            {
                spawnedSpikes[i].Deactivate();
            }
        }
    }
} 
