/*
 * Runs a missile launcher as a timed state machine driven from Update. After Delay, a dummy mesh
 * glides from spawnPoint to launchPoint (MoveDummyRocket) and then the visual box shakes
 * (Anticipating). Next the server launches a pooled missile at a random tank and raises OnLaunch,
 * and the box enters DownTime before looping back to MoveDummyRocket. ChangeState zeroes timer, so
 * each state measures time from its entry. The pool starts with one inactive copy of each listed
 * prefab and grows when every copy is active. In a networked session the seed is cloned, offset
 * per box and used to reseed UnityEngine.Random before each launch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System;

public class DeathBox : Saveable_Entity
{
    [Header("Entity Seed")]
    [SerializeField]
    private IntVariable seed;

    #region Object lists
    [Header("Object Lists")]
    [SerializeField]
    private int poolCount = 2;

    [SerializeField]
    private TankPropertiesList tanks;

    [SerializeField]
    private GameObjectRuntimeSet objectList;

    /// <summary>
    /// Missile pool, filled by CreatePoolFromMissiles and GetRandomObject and destroyed along with
    /// the box in OnDestroy.
    /// </summary>
    [SerializeField]
    private List<GameObject> spawnedObjects;
    #endregion

    Mesh currentMesh;

    [Header("Time Variables")]
    [SerializeField]
    private float timer;

    [Header("Visual Box")]
    [SerializeField]
    private Transform visual;

    [Header("Visual 'Dummy'")]
    [SerializeField]
    private MeshFilter visualMesh;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem launchParticles;

    #region Transforms
    [Header("Spawn Points")]
    [SerializeField]
    private Transform spawnPoint;
    [SerializeField]
    private Transform launchPoint;

    public float startDelay;
    #endregion

    #region Curves
    [Header("Curve from spawn to launchpoint")]
    [SerializeField]
    private AnimationCurveVariable visualCurve;
    #endregion

    #region Shake Variables
    [Header("Shake")]
    [SerializeField]
    private bool useMotorShake = false;
    [SerializeField]
    private bool shakePosition;
    [SerializeField]
    private bool shakeRotation = true;
    [SerializeField]
    private MotorShake shake;
    [SerializeField]
    private float shakeStrength;
    [SerializeField]
    private float rotStrength;
    [SerializeField]
    private AnimationCurveVariable shakeMultiplier;
    #endregion

    [Header("Launch Animation")]
    [SerializeField]
    private AnimationCurveVariable launchCurve;
    [SerializeField]
    private float launchAnimDuration;

    #region Timing
    /// <summary>
    /// anticipationTime is the dummy's glide time, shakingTime is the shake before launch, and
    /// downTime is the wait after launch. Each is compared against timer.
    /// </summary>
    [Header("Timing")]
    public float anticipationTime = 2f;
    public float shakingTime = 1.5f;
    public float downTime = 5f;
    #endregion

    #region Audio
    [Header("Audio")]
    StudioEventEmitter audioSource;
    [EventRef]
    [SerializeField]
    private string rocketAppearSnd;
    [EventRef]
    [SerializeField]
    private string shakingSound;
    [EventRef]
    [SerializeField]
    private string launchSound;
    #endregion

    #region Private vars
    GameObject launchObject; // Object we want to send
    Vector3 originPos;
    Quaternion originRot;
    Vector3 originScale;

    bool active = false;

    /// <summary>
    /// Idle has no handler in CheckState, so the box stays still until Delay moves it to
    /// MoveDummyRocket.
    /// </summary>
    enum State { Idle, DownTime, MoveDummyRocket, Anticipating }
    State state;
    #endregion

    public Action OnLaunch;

    #region Core Methods
    /// <summary>
    /// Runs the launch animation and missile launch directly, bypassing the state machine and the
    /// server check in State_Launching.
    /// </summary>
    public void OnLaunchEvent()
    {
        StartCoroutine(StartLaunch());
        LaunchObject();
    }
    #endregion

    #region Unity Methods
    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<StudioEventEmitter>();
        StoreInitialValues();
        CreatePoolFromMissiles();

        SetupUniqueRandomSeed();

        ChangeState(State.Idle);

        StartCoroutine(Delay());
    }

    void SetupUniqueRandomSeed()
    {
        if (BoltNetwork.IsRunning)
        {
            // Instantiate clones the variable, so the increments in LaunchObject change only this
            // box's copy. The distance to (6,0,2) is truncated and added: a box at (6,0,5) adds 3
            // and one at (10,0,2) adds 4.
            seed = Instantiate(seed);
            seed.Variable += (int)(new Vector3(6f, 0f, 2f) - transform.position).magnitude;

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                Debug.Log("Entity Seed: " + seed.Variable);
        }
    }

    void StoreInitialValues()
    {
        originPos = visual.position;
        originRot = visual.localRotation;
        originScale = visual.localScale;
    }

    /// <summary>
    /// One inactive instance per prefab in objectList, parked at (200,0,0) with the same -90° X
    /// rotation used for launch.
    /// </summary>
    void CreatePoolFromMissiles()
    {
        var count = objectList.GetList().Count;
        for (int i = 0; i < count; i++)
        {
            var go = Instantiate(objectList.GetList()[i], new Vector3(200, 0, 0), Quaternion.Euler(-90, 0, 0));
            go.SetActive(false);
            spawnedObjects.Add(go);
        }
    }

    /// <summary>
    /// Puts the dummy back at spawnPoint showing the chosen object's mesh, so the next
    /// MoveDummyRocket glides that mesh toward launchPoint.
    /// </summary>
    private void InitLaunchObject()
    {
        visualMesh.transform.position = spawnPoint.position;
        launchObject = GetRandomObject();
        currentMesh = launchObject.GetComponentInChildren<MeshFilter>(true).mesh;
        launchObject.transform.rotation = Quaternion.Euler(-90, 0, 0);
        launchObject.transform.position = launchPoint.position;

        visualMesh.mesh = currentMesh;

        visualMesh.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Not active yet
        if (!active)
            return;

        timer += Time.deltaTime;
        CheckState();
    }

    void ChangeState(State newState)
    {
        switch (newState)
        {
            case State.Anticipating:
                PlayAudio(shakingSound);
                break;
            case State.MoveDummyRocket:
                PlayAudio(rocketAppearSnd);
                break;
            case State.Idle:
            default:
                break;
            case State.DownTime:
                break;
        }
        timer = 0;
        state = newState;
    }

    void CheckState()
    {
        switch (state)
        {
            case State.DownTime:
                State_DownTime();
                break;
            case State.MoveDummyRocket:
                State_MoveDummyRocket();
                break;
            case State.Anticipating:
                State_Anticipating();
                break;
            default:
                break;
        }
    }

    void State_DownTime()
    {
        if (timer >= downTime)
        {
            ChangeState(State.MoveDummyRocket);
        }
    }
    void State_MoveDummyRocket()
    {
        // Lerp starts from the dummy's current position each frame, so the curve value works as a
        // fraction of the remaining distance. The dummy reaches launchPoint on a frame where the
        // curve gives 1. With anticipationTime 2, one second in gives t 0.5.
        float t = timer / anticipationTime;
        visualMesh.transform.position = Vector3.Lerp(visualMesh.transform.position, launchPoint.position, visualCurve.Variable.Evaluate(t));

        if (timer >= anticipationTime)
        {
            ChangeState(State.Anticipating);
        }
    }

    void State_Anticipating()
    {
        // Each frame either enables the MotorShake component or applies a fresh random offset
        // through OnAnticipation.
        if (useMotorShake)
        {
            shake.enabled = true;
        }
        else
            OnAnticipation();

        // Once shakingTime has passed, the box is put back at its origin if position shake was on.
        // The launch then runs and the state moves to DownTime.
        if (timer >= shakingTime)
        {
            if (shakePosition)
            {
                visual.position = originPos;
            }
            State_Launching();
            ChangeState(state = State.DownTime);
        }
    }

    /// <summary>
    /// On every peer the emitter stops and shake is disabled, but only the server launches and
    /// raises OnLaunch.
    /// </summary>
    void State_Launching()
    {
        if (audioSource != null)
            audioSource.Stop();

        if (BoltNetwork.IsServer)
        {
            OnLaunch?.Invoke();
            // StartLaunch has to start before LaunchObject. Its first step, which StartCoroutine
            // runs immediately, hides the dummy, and InitLaunchObject then shows it again at
            // spawnPoint.
            StartCoroutine(StartLaunch());
            LaunchObject();
        }

        shake.enabled = false;
    }

    /// <summary>
    /// Pooled instances are separate scene objects, so they are destroyed along with the box.
    /// </summary>
    void OnDestroy()
    {
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            Destroy(spawnedObjects[i]);
        }
    }
    #endregion

    IEnumerator Delay()
    {
        // Same start offset as the crusher (none offline, 2 s on the server, 2 s minus half the
        // ping on a client), followed by startDelay before the first glide.
        if (BoltNetwork.IsRunning)
        {
            float ping = 0;
            if (BoltNetwork.IsClient)
                ping = BoltNetwork.Server.PingNetwork / 2;
            if (BoltNetwork.IsClient)
            {
                yield return new WaitForSeconds(Mathf.Abs(2f - ping));
            }
            else
                yield return new WaitForSeconds(2f);
        }

        yield return new WaitForSeconds(startDelay);
        ChangeState(State.MoveDummyRocket);
        active = true;
    }

    #region Utility
    /// <summary>
    /// Returns the first inactive pooled object in list order. A random prefab is instantiated only
    /// when every pooled object is active, and the new instance joins the pool.
    /// </summary>
    GameObject GetRandomObject()
    {
        for (int i = 0; i < spawnedObjects.Count; i++)
        {
            GameObject go = spawnedObjects[i];
            if (!go.activeInHierarchy)
                return go;
        }

        GameObject newObject = Instantiate(objectList.GetList()[
            UnityEngine.Random.Range(0, objectList.GetList().Count)
            ],
            spawnPoint.position, Quaternion.Euler(-90, 0, 0));

        newObject.SetActive(false);
        spawnedObjects.Add(newObject);
        return newObject;
    }

    /// <summary>
    /// t runs from 0 to 1 over shakingTime and scales the random spread through shakeMultiplier.
    /// With shakeStrength 0.1 and a curve value of 0.5, each X and Z offset stays within ±0.05.
    /// Rotation shake changes X and Z and keeps Y at 0.
    /// </summary>
    void OnAnticipation()
    {
        var t = timer / shakingTime;
        if (shakePosition)
        {
            float randPosY = UnityEngine.Random.Range(-shakeStrength, shakeStrength);
            float randPosZ = UnityEngine.Random.Range(-shakeStrength, shakeStrength);
            visual.position = originPos + new Vector3(randPosY, 0, randPosZ) * shakeMultiplier.Variable.Evaluate(t);
        }

        if (shakeRotation)
        {
            float randRotX = UnityEngine.Random.Range(-rotStrength, rotStrength);
            float randRotZ = UnityEngine.Random.Range(-rotStrength, rotStrength);
            visual.localRotation = Quaternion.Euler(originRot.eulerAngles.x + randRotX * shakeMultiplier.Variable.Evaluate(t), 0, originRot.eulerAngles.z + randRotZ * shakeMultiplier.Variable.Evaluate(t));
        }


    }

    private void LaunchObject()
    {
        // Reseeding before the object and target are chosen, then incrementing, gives each launch
        // the next value in this box's seed sequence.
        if (BoltNetwork.IsRunning) {
            UnityEngine.Random.InitState(seed.Variable);
            seed.Variable += 1;
        }

        InitLaunchObject();

        launchObject.transform.rotation = Quaternion.Euler(-90, 0, 0);
        launchObject.transform.position = launchPoint.position;
        launchObject.gameObject.SetActive(true);
        // The missile is aimed at a random tank from the list and then activated.
        launchObject.GetComponent<RandomTargetMissile>().SetTarget(tanks.GetRandomTank().Tank.transform);
        launchObject.GetComponent<RandomTargetMissile>().ActivateMissile();
        PlayAudio(launchSound);
    }

    /// <summary>
    /// Squashes the visual box along Y by launchCurve over launchAnimDuration, with time advancing
    /// by Time.fixedDeltaTime per iteration. Rotation is blended toward a random shake with weight
    /// t2, which falls from 1 to 0 so the wobble fades. Rotation is restored at the end, while
    /// scale keeps the last curve value.
    /// </summary>
    IEnumerator StartLaunch()
    {
        if (launchParticles != null)
        {
            launchParticles.Play();
        }

        visualMesh.gameObject.SetActive(false);

        var time = 0f;
        while (time < launchAnimDuration)
        {
            var t = time / launchAnimDuration;
            visual.localScale = new Vector3(originScale.x, originScale.y * launchCurve.Variable.Evaluate(t), originScale.z);

            if (shakeRotation)
            {
                float randRotX = UnityEngine.Random.Range(-rotStrength, rotStrength);
                float randRotZ = UnityEngine.Random.Range(-rotStrength, rotStrength);

                var t2 = 1 - time / launchAnimDuration;
                visual.localRotation = Quaternion.Lerp(visual.transform.localRotation, Quaternion.Euler(originRot.eulerAngles.x + randRotX * shakeMultiplier.Variable.Evaluate(t2), 0, originRot.eulerAngles.z + randRotZ * shakeMultiplier.Variable.Evaluate(t2)), t2);
            }
            time += Time.fixedDeltaTime;
            yield return null;
        }

        visual.localRotation = originRot;
    }
    #endregion


    #region Audio Methods
    void PlayAudio(string clip)
    {
        RuntimeManager.PlayOneShot(clip, transform.position);
    }
    #endregion
}
