/*
 * A single spike cell that runs a four-state cycle of Anticipating, Shaking, Active and Retracted,
 * moving between states by comparing its Timer against the configured durations. The manager calls
 * SetSpikeSettings, then Initialize, then UpdateSpikeBehaviour every frame while writing Timer.
 * Entering a state runs its entry effects through ChangeSpikeState. Timed spikes loop and ask for
 * a timer reset on each anticipation. Trigger spikes stay retracted until InitSpikes runs again,
 * either from the manager or from a player entering the collider. Dust comes from one static
 * particle system.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// handles its own behaviour in its own state machine 
/// a manager object will spawn the spikes over a network on one machine and gets behaviour updates from an event
/// </summary>

public class FloorSpikes : Saveable_Entity
{
    public enum SpikeState { Anticipating, Shaking, Active, Retracted };
    [HideInInspector]
    public SpikeState state;
    /// <summary>
    /// When true, the cycle runs once per trigger and Retracted is where it stops.
    /// </summary>
    private bool activateByTrigger; //trigger range

    [HideInInspector]
    public bool activated; //activated by trigger range

    private List<Transform> spikeHoles = new List<Transform>();
    [SerializeField] private Transform spikeParticleParent;
    [SerializeField] private Transform spikeHolesParent;
       
    [Header("Particles")]
    [SerializeField] private ParticleSystem timedSpikeParticles;
    [SerializeField] private ParticleSystem triggerSpikeParticles;


    [SerializeField] private ParticleSystem activateParticle;
    /// <summary>
    /// Static, so one emitter is shared by every FloorSpikes instance; InitSpikeParticle must
    /// create it before the first anticipation emits into it.
    /// </summary>
    private static ParticleSystem spawnedParticleSystem;

    [Header("Collider")]
    [SerializeField] private Collider spikeCollider;

    [Header("Audio")]
    [FMODUnity.EventRef]
    [SerializeField] private string activateSound;
    [FMODUnity.EventRef]
    [SerializeField] private string appearSound;

    /// <summary>
    /// spike behaviour settings
    /// </summary>
    private float loweredDuration = 2;
    private float anticipationDuration = 0.5f;
    private float raisedDuration = 2;
    private float speedMultiplier = 12;

    private bool spikesInitialized;
    private float timer;
    private float startOffset;
    private bool active;
    /// <summary>
    /// Set on entering anticipation; the manager reads it, zeroes the timer and clears it.
    /// </summary>
    private bool resetTimer;

    public bool ActivateByTrigger
    {
        get { return activateByTrigger; }
        set { activateByTrigger = value; }
    }

    public float Timer
    {
        get { return timer; }
        set { timer = value; }
    }

    public bool Active
    {
        get { return active; }
    }

    public bool ResetTimer
    {
        get { return resetTimer; }
        set { resetTimer = value; }
    }

    public void UpdateSpikeBehaviour()
    {
        // A trigger spike that is not running does nothing.
        if (activateByTrigger && !active)
            return;

        switch (state)
        {
            case SpikeState.Anticipating:
                State_Anticipating();
                break;
            case SpikeState.Shaking:
                State_Shaking();
                break;
            case SpikeState.Active:
                State_Active();
                break;
            case SpikeState.Retracted:
                State_Retracted();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The entry action runs before state is assigned.
    /// </summary>
    private void ChangeSpikeState(SpikeState newSpikeState)
    {
        switch (newSpikeState)
        {
            case SpikeState.Anticipating:
                StartAnticipation();
                break;
            case SpikeState.Shaking:
                StartShaking();
                break;
            case SpikeState.Active:
                PlayAudio(activateSound);
                ActiveSpikes();
                break;
            case SpikeState.Retracted:
                StartRetraction();
                break;
            default:
                break;
        }

        state = newSpikeState;
    }

    private void StartRetraction()
    {
        if (spikeCollider != null)
            spikeCollider.enabled = false;

        if (activateByTrigger)
            activated = false;
    }

    private void ActiveSpikes()
    {
        if (activateParticle != null)
            activateParticle.Play();

        spikeCollider.enabled = true;
    }

    private void StartShaking()
    {

    }

    private void StartAnticipation()
    {
        PlayAudio(appearSound);
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        float angle = 0;
        // Emits one dust particle at each spike hole's position, with the shared emitter tilted by
        // a random whole number of degrees from -10 to 9 about X and Z.
        for(int i = 0, count = spikeHoles.Count; i < count; i++)
        {
            angle = Random.Range(-10, 10);
            emitParams.applyShapeToPosition = true;
            emitParams.position = spikeHoles[i].position;
            spawnedParticleSystem.transform.eulerAngles = new Vector3(angle, 0, angle);
            spawnedParticleSystem.Emit(emitParams, 1);
        }   

        // A trigger spike that reaches anticipation without having been activated is stopped here.
        if (activateByTrigger && !activated)
            active = false;

        resetTimer = true;
    }

    /// <summary>
    /// With anticipation 1, raised 2 and lowered 2, the spike moves to Shaking at 0.75, Active at 1
    /// and Retracted at 3. A timed spike returns to Anticipating at 5, and its reset request then
    /// restarts the count.
    /// </summary>
    private void State_Anticipating()
    {
        if (timer >= anticipationDuration - (anticipationDuration / 4))
            ChangeSpikeState(SpikeState.Shaking);
    }
     
    private void State_Shaking()
    {
        if (timer >= anticipationDuration)
            ChangeSpikeState(SpikeState.Active);
    }

    private void State_Active()
    {
        if (timer >= raisedDuration + anticipationDuration)
            ChangeSpikeState(SpikeState.Retracted);
    }

    private void State_Retracted()
    {
        // Trigger spikes stay retracted.
        if (!activateByTrigger && timer >= loweredDuration + raisedDuration + anticipationDuration)
            ChangeSpikeState(SpikeState.Anticipating);
    }

    /// <summary>
    /// Caches the hole transforms and moves each by up to 0.2 units in X and Z; the shift is
    /// applied to the transforms themselves.
    /// </summary>
    private void InitSpikeHoles(int seed)
    {
        float x;
        float y;
        Vector3 pos = Vector3.zero;
        for(int i = 0; i < spikeHolesParent.childCount; i++)
        {
            spikeHoles.Add(spikeHolesParent.GetChild(i));
            x = Random.Range(-0.2f, 0.2f);
            y = Random.Range(-0.2f, 0.2f);
            pos.x = x;
            pos.z = y;
            spikeHoles[i].position += pos;
        }
    }

    /// <summary>
    /// Networked timed start: waits the lag-compensated 2 seconds, then startOffset, before the
    /// first anticipation.
    /// </summary>
    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(LagCompensation());
        yield return new WaitForSeconds(startOffset);
        ChangeSpikeState(SpikeState.Anticipating);
        if (!activateByTrigger)
            active = true;
    }

    /// <summary>
    /// Returns 2 seconds, less half the server ping value on a client, the same formula as the
    /// manager's delay.
    /// </summary>
    private float LagCompensation()
    {
        float t = 0;
        if (BoltNetwork.IsClient)
            t = BoltNetwork.Server.PingNetwork / 2;

        if (BoltNetwork.IsClient)
            return Mathf.Abs(2 - t);

        return 2;
    }

    //called from FloorSpikeManager during Start
    public void Initialize(int seed)
    {
        InitSpikeHoles(seed);

        // Offline timed spikes start at once; trigger spikes only set up their holes and wait.
        if (!BoltNetwork.IsRunning)
        {
            if (!activateByTrigger)
            {
                ChangeSpikeState(SpikeState.Anticipating);
                active = true;
            }
        }
        else if (BoltNetwork.IsRunning && !activateByTrigger)
            StartCoroutine(Delay());
    }

    /// <summary>
    /// Must run before Initialize and InitSpikeParticle, which read activateByTrigger.
    /// </summary>
    public void SetSpikeSettings(float startOffset, float loweredDur, float anticipationDur, float raisedDur, float speed, bool activateByTrigger = false)
    {
        this.startOffset = startOffset;
        loweredDuration = loweredDur;
        anticipationDuration = anticipationDur;
        raisedDuration = raisedDur;
        speedMultiplier = speed;
        this.activateByTrigger = activateByTrigger;
    }

    /// <summary>
    /// Overwrites the static emitter and parents it to the manager; the prefab chosen depends on
    /// this spike's activation mode.
    /// </summary>
    public void InitSpikeParticle()
    {
        if (activateByTrigger)
            spawnedParticleSystem = Instantiate(triggerSpikeParticles, transform.parent);
        else
            spawnedParticleSystem = Instantiate(timedSpikeParticles, transform.parent);
    }

    //init spikes called from manager if trigger activated 
    public void InitSpikes(bool loop)
    {
        // Restarts the run. The Anticipating entry then sets resetTimer again, so the manager
        // zeroes the timer on its next update.
        active = true;
        activated = true;
        resetTimer = false;
        timer = 0;
        ChangeSpikeState(SpikeState.Anticipating);   
    }

    private void OnTriggerEnter(Collider other)
    {
        if (activateByTrigger)
        {
            // Player-layer contact starts the spike, just as a tank in range does through the
            // manager.
            if (!activated && other.gameObject.layer == TagsAndLayersUtil.playerLayer)
            {
                InitSpikes(false);
            }
        }    
    }

    private void PlayAudio(string clip)
    {
        FMODUnity.RuntimeManager.PlayOneShot(clip, transform.position);
    }
}
