/*
 * Runs a repeating meteor hazard through three timed phases: downtime, anticipation, then active,
 * with lengths in seconds from downTime, anticipationTime and activeTime. Entering anticipation
 * picks distinct spawn points from points with a seed and shows staggered warning particles there.
 * During the active phase the server drops pooled meteors from 40 units up, offset 40 along +x,
 * onto those spots. Meteors and the warning, scorch and explosion particles are pooled as children
 * and the pools grow when every entry is in use. The phase timer runs only when this is not a Bolt
 * client and only after a start delay of about two seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]  
public class MeteorController : Saveable_Entity
{
    List<Vector3> spawnPositions = new List<Vector3>();
   
    [HeaderAttribute("Meteors")]
    public long numOfMeteors = 12;

    [HeaderAttribute("Entity Seed")]
    [SerializeField]
    private IntVariable seed;

    List<Meteor> spawnedMeteors = new List<Meteor>();

    /// <summary>
    /// Candidate target positions; only their x and z are used.
    /// </summary>
    public Vector3[] points;
    public Vector3[] Points
    {
        get
        {
            return points;
        }
        set
        {
            points = value;
        }
    }

    public int Seed
    {
        get
        {
            return seed.Variable;
        }
    }

    /// <summary>
    /// Each phase resets timer when it ends, so every phase is timed from its own start, e.g. 4 + 2
    /// + 4 gives a 10 second cycle.
    /// </summary>
    private MeteorState state = MeteorState.DOWNTIME;

    private enum MeteorState
    {
        DOWNTIME,
        ANTICIPATING,
        ACTIVE
    }

    [HeaderAttribute("Audio")]
    [FMODUnity.EventRef]
    [SerializeField]
    string anticipationSound;

    [SerializeField]
    GameObject meteorPrefab;

    [HeaderAttribute("Timer")]
    [SerializeField]
    private int downTime = 4;
    [SerializeField]
    private int anticipationTime = 2;
    [SerializeField]
    private int activeTime = 4;

    private float timer;

    [HeaderAttribute("Particles")]
    [SerializeField]
    private GameObject anticipationParticle;
    List<ParticleSystem> spawnedAnticipationParticles = new List<ParticleSystem>();
    [SerializeField]
    private GameObject scorchParticle;
    List<ParticleSystem> spawnedScorchParticles = new List<ParticleSystem>();
    [SerializeField]
    private GameObject explotionParticle;
    List<ParticleSystem> spawnedExplotionParticles = new List<ParticleSystem>();

    private bool hazardInitialized = false;
    private bool droppingMeteors = false;

    private bool active = false;

    /// <summary>
    /// Raised on a running host when anticipation starts and when a spawn run starts.
    /// </summary>
    public Action OnAnticipation;
    public Action OnSpawnMeteors;

    private void InitPools()
    {
        // Each pool gets numOfMeteors inactive entries up front; a meteor's crash callback is
        // wired here.
        for (int i = 0; i < numOfMeteors; i++)
        {
            spawnedMeteors.Add(Instantiate(meteorPrefab, this.transform).GetComponent<Meteor>());
            spawnedMeteors[i].OnCrash += OnMeteorCrash;
            spawnedMeteors[i].gameObject.SetActive(false);

            spawnedAnticipationParticles.Add(Instantiate(anticipationParticle, this.transform).GetComponent<ParticleSystem>());
            spawnedAnticipationParticles[i].gameObject.SetActive(false);

            spawnedScorchParticles.Add(Instantiate(scorchParticle, this.transform).GetComponent<ParticleSystem>());
            spawnedScorchParticles[i].gameObject.SetActive(false);

            spawnedExplotionParticles.Add(Instantiate(explotionParticle, this.transform).GetComponent<ParticleSystem>());
            spawnedExplotionParticles[i].gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes from every meteor in the list, including ones added when the pool grew.
        for (int i = 0; i < spawnedMeteors.Count; i++)
        {
            spawnedMeteors[i].OnCrash -= OnMeteorCrash;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // True offline or on a server; a running client skips the phase machine.
        if(active && !(BoltNetwork.IsRunning && BoltNetwork.IsClient))
        {
            timer += Time.deltaTime;

            switch (state)
            {
                case MeteorState.DOWNTIME:
                    State_Downtime();
                    break;
                case MeteorState.ANTICIPATING:
                    State_Anticipating();
                    break;
                case MeteorState.ACTIVE:
                    State_Active();
                    break;
                default:
                    break;
            }
        }
    }

    private void Start()
    {
        InitPools();
        StartCoroutine(Delay());
    }

    IEnumerator<WaitForSeconds> Delay()
    {
        float latency = 0f;

        if (BoltNetwork.IsClient)
        {
            // Half the server ping is taken as the one-way delay and subtracted from the
            // two-second wait, with the absolute value kept non-negative.
            latency = BoltNetwork.Server.PingNetwork / 2;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2f - latency));
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        // Until this is set, Update does nothing.
        active = true;
    }


    private void State_Downtime()
    {
        // Cleared every downtime frame so the next active phase can start one new spawn run.
        droppingMeteors = false;

        if (timer >= downTime)
        {
            timer = 0f;

            // Anticipate is called with the stored seed; on a running host it replaces that value
            // with the incremented one.
            Anticipate(seed.Variable);

            state = MeteorState.ANTICIPATING;
        }
    }

    private void State_Anticipating()
    {
        if (timer >= anticipationTime)
        {
            timer = 0f;

            state = MeteorState.ACTIVE;
        }
    }

    private void State_Active()
    {
        if (!droppingMeteors)
        {
            // Meteors are launched here only on a server; droppingMeteors limits it to one spawn
            // run per active phase.
            if (BoltNetwork.IsServer)
            {
                droppingMeteors = true;

                StartCoroutine(SpawnMeteors());
            }
        }

        if (timer >= activeTime)
        {
            timer = 0f;

            state = MeteorState.DOWNTIME;
        }
    }

    public void Anticipate(int rngSeed)
    {
        if (BoltNetwork.IsRunning && !BoltNetwork.IsClient)
        {
            // The host advances the shared seed each cycle, so successive waves use new positions;
            // offline the stored seed is used unchanged.
            seed.Variable = seed.Variable + 1;
            rngSeed = seed.Variable;
            OnAnticipation();
        }

        List<int> tempIndexList = new List<int>();
        spawnPositions.Clear();

        // Count is the smaller of the meteor count and the number of points, e.g. 12 meteors and 8
        // points gives 8.
        long count = 0;
        if (points.Length > numOfMeteors)
        {
            count = numOfMeteors;
        }
        else
        {
            count = points.Length;
        }

        // Seeding Unity's global generator makes the chosen points depend only on the seed, so
        // peers given the same seed pick the same positions in the same order.
        UnityEngine.Random.InitState(rngSeed);

        for (int i = 0; i < count; i++)
        {
            int rnd = UnityEngine.Random.Range(0, points.Length);
            // Redraws until an unused index comes up; since count never exceeds points.Length, an
            // unused one always remains.
            while (tempIndexList.Contains(rnd))
            {
                rnd = UnityEngine.Random.Range(0, points.Length);
            }
            tempIndexList.Add(rnd);

            // Targets are flattened onto y = 0.
            spawnPositions.Add(new Vector3(points[tempIndexList[i]].x, 0, points[tempIndexList[i]].z));
        }

        // Spawn positions are filled before this returns, so SpawnMeteors can read them later.
        StartCoroutine(PlayAnticipation());        
    }

    System.Collections.IEnumerator PlayAnticipation()
    {
        long count = 0;
        if (points.Length > numOfMeteors)
        {
            count = numOfMeteors;
        }
        else
        {
            count = points.Length;
        }

        for (int i = 0; i < count; i++)
        {
            var particle = GetPooledParticle(spawnedAnticipationParticles, anticipationParticle);
            particle.transform.position = spawnPositions[i] + new Vector3(0, 0.1f, 0);
            particle.gameObject.SetActive(true);
            particle.Play();

            // Warnings appear one per 0.1 seconds, in the same order meteors are later dropped.
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator<WaitForSeconds> SpawnMeteors()
    {
        if (BoltNetwork.IsRunning && !BoltNetwork.IsClient)
        {
            OnSpawnMeteors?.Invoke();
        }

        long count = 0;
        if (points.Length > numOfMeteors)
        {
            count = numOfMeteors;
        }
        else
        {
            count = points.Length;
        }

        for (int i = 0; i < count; i++)
        {
            // Each meteor starts 40 units above and 40 units along +x from its target, so it falls
            // diagonally.
            Vector3 pos = new Vector3(spawnPositions[i].x+40f, 40, spawnPositions[i].z);

            var meteor = GetAvailableMeteor();
            meteor.transform.position = pos;
            meteor.SetStartPos(pos);
            meteor.SetEndPos(spawnPositions[i]);
            meteor.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Runs a spawn run outside the phase machine; it uses the spawnPositions from the latest
    /// Anticipate.
    /// </summary>
    public void SpawnMeteorsFromEvent()
    {
        StartCoroutine(SpawnMeteors());
    }

    void OnMeteorCrash(Vector3 pos)
    {
        // Scorch and explosion effects come from their own pools and are placed at the crash
        // point.
        var particle = GetPooledParticle(spawnedScorchParticles, scorchParticle);
        particle.transform.position = pos;
        particle.gameObject.SetActive(true);
        particle.Play();

        var particle2 = GetPooledParticle(spawnedExplotionParticles, explotionParticle);
        particle2.transform.position = pos;
        particle2.gameObject.SetActive(true);
        particle2.Play();

        foreach (var item in spawnedAnticipationParticles)
        {
            // Warning particles within 0.1 units of the crash point are hidden, which also frees
            // them for reuse.
            if(Vector3.Distance(item.transform.position, pos) <= 0.1f)
            {
                item.gameObject.SetActive(false);
            }
            
        }
    }

    /// <summary>
    /// Returns the first inactive meteor among the first numOfMeteors entries; if none is free, a
    /// new one is created, subscribed and added to the pool.
    /// </summary>
    Meteor GetAvailableMeteor()
    {
        for (int i = 0; i < numOfMeteors; i++)
        {
            if(spawnedMeteors[i].gameObject.activeInHierarchy == false)
            {
                return spawnedMeteors[i];
            }
        }

        var meteor = Instantiate(meteorPrefab, this.transform).GetComponent<Meteor>();
        spawnedMeteors.Add(meteor);
        meteor.OnCrash += OnMeteorCrash;
        return meteor;
    }

    /// <summary>
    /// Returns the first inactive particle in the given pool, otherwise creates one from poolObject
    /// under this transform and adds it.
    /// </summary>
    private ParticleSystem GetPooledParticle(List<ParticleSystem> pool, GameObject poolObject)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].gameObject.activeInHierarchy)
            {
                return pool[i];
            }
        }
        var particle = Instantiate(poolObject, this.transform).GetComponent<ParticleSystem>();
        pool.Add(particle);
        return particle;
    }

    void PlaySound(string clip)
    {
        // Plays an FMOD one-shot event at this object's position.
        FMODUnity.RuntimeManager.PlayOneShot(clip, this.transform.position);
    }
}
