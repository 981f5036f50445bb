/*
 * A lever that toggles the online session's open state after repeated trigger hits. Each hit from
 * a player1-tagged object heats the lever up, swinging it partway and shaking the motor. After
 * shotsToToggle hits, a running multiplayer server flips open, updates the yes/no labels, tells
 * Network_SessionManager and broadcasts ToggleSessionPrivacyEvent; clients apply the value through
 * OnEvent. A toggle locks the switch for cooldown seconds while Update plays the full swing.
 * Joining a session or starting an online server reads the lever state back from the room's "open"
 * property.
 */
using UnityEngine;
using Bolt;

public class SessionSwitch : GlobalEventListener
{
    public bool StartedBackupHost { get; set; }

    private Network_SessionManager manager = null;
    [SerializeField] private AnimationCurveVariable rotationCurve    = null;
    [SerializeField] private AnimationCurveVariable heatupCurve      = null;
    [SerializeField] private Transform lever                         = null;
    [SerializeField] private int shotsToToggle                       = 3;
    [SerializeField] private float cooldown                          = 3f;
    [SerializeField] private float leverSwingTime                    = 1f;

    private int currentShots    = 0;
    private float timer         = 0f;

    private Quaternion startRotation;
    private Quaternion toggleRotation;

    private bool interactable   = true;
    private bool open           = false;
    private bool heatingUp      = false;

    [FMODUnity.EventRefAttribute] public string hitSound     = "";
    [FMODUnity.EventRefAttribute] public string toggleSound  = "";

    [SerializeField] private MotorShake motorShake = null;

    [SerializeField] ParticleSystem particles = null;
    [SerializeField] private Tanknarok.Localization.LocalizedText textMesh = null;

    [HeaderAttribute("Text meshes")]
    [SerializeField] TMPro.TMP_Text yesText = null;
    [SerializeField] TMPro.TMP_Text noText = null;

    [HeaderAttribute("Text Material")]
    [SerializeField] Material textMultipliedMaterial = null;
    [SerializeField] Material textAdditiveMaterial = null;

    [HeaderAttribute("TextColors")]
    [SerializeField] Color selectedColor;
    [SerializeField] Color deselectedColor;
    [SerializeField] IC_GeneralTrigger icTrigger = null;

    float currentFrame;


    /// <summary>
    /// OnEnable or Start may run Initialize first, and this flag stops the subscriptions from being
    /// added twice.
    /// </summary>
    bool initialized = false;

    private void Initialize()
    {
        manager = FindObjectOfType<Network_SessionManager>();
        motorShake = GetComponent<MotorShake>();
        InitBolt.OnConnectedToSession += UpdateVisualsOnJoin;
        InitBolt.OnBoltStateChanged += UpdateVisualsOnStateChange;
        InitBolt.OnInitBoltStateChanged += BoltInitStateChanged;
        icTrigger.OnTriggered += OnTriggered;
        initialized = true;
    }

    private void OnEnable()
    {
        base.OnEnable();
        if (!initialized)
        {
            Initialize();
        }
        // Re-enabling discards any partial heat-up, so earlier hits no longer count.
        currentShots = 0;
        heatingUp = false;
        UpdateVisualsOnJoin();
    }

    private void Start()
    {
        startRotation = lever.rotation;
        toggleRotation = startRotation;
        // Negating the quaternion's z mirrors a pure Z rotation, so a lever resting at +30° about
        // Z gets a toggled pose of −30°.
        toggleRotation.z *= -1f;
        if (!initialized)
            Initialize();
    }

    /// <summary>
    /// Returning true keeps this listener registered across Bolt shutdown and startup.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    /// <summary>
    /// On a client, the server's broadcast resets local heat-up and applies its open value, with
    /// the same sound, particles and cooldown swing.
    /// </summary>
    public override void OnEvent(ToggleSessionPrivacyEvent evnt)
    {
        timer = 0f;
        currentShots = 0;
        TriggerSessionToggle(evnt.Open);
    }

    private void OnDestroy()
    {
        InitBolt.OnConnectedToSession -= UpdateVisualsOnJoin;
        InitBolt.OnBoltStateChanged -= UpdateVisualsOnStateChange;
        InitBolt.OnInitBoltStateChanged -= BoltInitStateChanged;
    }

    private void UpdateVisualsOnJoin()
    {
        // Skips when Bolt is not running or is single-player. The property is compared with
        // "True", the text bool.ToString produces; a missing property keeps the previous value.
        if ((InitBolt.Running == true && BoltNetwork.IsSinglePlayer) || InitBolt.Running==false)
            return;
        
        Bolt.Photon.PhotonRoomProperties pp = InitBolt.ServerInfo;
        if (pp["open"] != null)
        {
            if (pp["open"].ToString() == "True")
            {
                open = true;
            }
            else
            {
                open = false;
            }
        }
        UpdateVisuals();
        SetText(open);
    }

    private void UpdateVisualsOnStateChange(InitBolt.BoltState state)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("SessionSwitch | UpdateVisualsOnStateChange" + Network_HostMigration.hostMigrationOngoing.ToString());
        }
        if (state == InitBolt.BoltState.RunningOnlineServer)
        {
            open = InitBolt.ServerInfo["open"].ToString() == "True";
            UpdateVisuals();
            SetText(open);
        }
    }

    private void UpdateVisuals()
    {
        if (open == false)
            lever.rotation = startRotation;
        else
        {
            lever.rotation = toggleRotation;
        }
    }

    private void BoltInitStateChanged(InitBolt.InitBoltState state)
    {
        if(state == InitBolt.InitBoltState.OnMigratingToBackupHost)
        {
            StartedBackupHost = true;
        }
    }
    
    /// <summary>
    /// While locked after a toggle, the timer drives the full swing and the shake, and the switch
    /// unlocks after cooldown seconds. Otherwise, after a hit, the timer drives the partial heat-up
    /// swing.
    /// </summary>
    void Update()
    {
        if (!interactable )
        {
            timer += Time.deltaTime;
            PlayVisuals();
            Shake();

            if (timer >= cooldown)
            {
                timer = 0f;
                interactable = true;
                return;
            }
        }
        else if (heatingUp)
        {
            timer += Time.deltaTime;
            PlayHeatupVisuals();
            Shake();
        }
    }

    private void PlayHeatupVisuals()
    {
        // At most two shots count. With leverSwingTime 1 at timer 0.5, one shot reads the curve at
        // 0.5; two shots read it at 0.25 and double the result, so the swing is both slower and
        // larger.
        float normalizedTimer = timer / Mathf.Clamp(currentShots, 0, 2) / leverSwingTime;
        float curveValue = heatupCurve.Variable.Evaluate(normalizedTimer) * Mathf.Clamp(currentShots, 0, 2);
        if (open == false)
            lever.rotation = Quaternion.Lerp(startRotation, toggleRotation, curveValue);
        else
        {
            lever.rotation = Quaternion.Lerp(toggleRotation, startRotation, curveValue);
        }
    }

    private void Shake()
    {
        // The timer equals deltaTime only on the first frame after a reset to zero, because 0 +
        // deltaTime is exact. That frame starts the shake, which stops once the timer reaches 0.2
        // s.
        if (timer == Time.deltaTime)
        {
            motorShake.ToggleShake(true);
        }
        else if (timer >= 0.2f)
        {
            motorShake.ToggleShake(false);
        }
    }

    private void PlayVisuals()
    {
        // open has already been set to the new value, so the swing runs from the old pose to the
        // new one.
        float normalizedTimer = timer / leverSwingTime;
        float curveValue = rotationCurve.Variable.Evaluate(normalizedTimer);
        if (open)
            lever.rotation = Quaternion.Lerp(startRotation, toggleRotation, curveValue);
        else
        {
            lever.rotation = Quaternion.Lerp(toggleRotation, startRotation, curveValue);
        }
    }

    /// <summary>
    /// Flips the current value, while the overload below sets a given one. Both lock the switch so
    /// Update plays the cooldown swing.
    /// </summary>
    private void TriggerSessionToggle()
    {
        TriggerAudioVisuals();

        interactable = false;
        heatingUp = false;

        open = !open;
        SetText(open);
        manager.ToggleSessionPrivacy(open);
    }

    private void TriggerSessionToggle(bool isOpen)
    {
        TriggerAudioVisuals();

        interactable = false;
        heatingUp = false;

        open = isOpen;
        SetText(open);
        manager.ToggleSessionPrivacy(open);
    }

    /// <summary>
    /// Reapplies the current value to the labels, lever and manager without flipping it, sound or
    /// particles.
    /// </summary>
    private void ForceSessionToggle()
    {
        SetText(open);
        UpdateVisuals();
        manager.ToggleSessionPrivacy(open);
    }

    /// <summary>
    /// The chosen side gets selectedColor with the additive material, and the other side gets
    /// deselectedColor with the multiplied material.
    /// </summary>
    private void SetText(bool open)
    {
        if (open)
        {
            SetTextColorAndMaterial(yesText, selectedColor, textAdditiveMaterial);
            SetTextColorAndMaterial(noText, deselectedColor, textMultipliedMaterial);
        }
        else
        {
            SetTextColorAndMaterial(yesText, deselectedColor, textMultipliedMaterial);
            SetTextColorAndMaterial(noText, selectedColor, textAdditiveMaterial);
        }
    }

    private void SetTextColorAndMaterial(TMPro.TMP_Text text, Color color, Material material)
    {
        text.color = color;
        text.fontSharedMaterial = material;
    }

    private void TriggerAudioVisuals()
    {
        FMODUnity.RuntimeManager.PlayOneShot(toggleSound, transform.position);
        if (particles != null)
            particles.Play();
    }

    private void OnTriggered(GameObject other)
    {
        // Storing Time.time in currentFrame lets only one hit count per frame. Hits are ignored
        // while the switch is locked.
        if (Time.time != currentFrame && other.gameObject.CompareTag(TagsAndLayersUtil.player1) && interactable)
        {
            FMODUnity.RuntimeManager.PlayOneShot(hitSound, transform.position);
            heatingUp = true;
            timer = 0f;
            currentShots++;
            if (currentShots >= shotsToToggle)
            {
                // Reaching shotsToToggle locks the switch on every peer. Only a running
                // multiplayer server resets the count and toggles; a client waits for the server's
                // event.
                interactable = false;
                if (BoltNetwork.IsRunning && BoltNetwork.IsServer && !BoltNetwork.IsSinglePlayer)
                {
                    currentShots = 0;
                    TriggerSessionToggle();
                    TriggerPrivacyChangeEvent();
                }
            }
            currentFrame = Time.time;
        }
    }

    private void TriggerPrivacyChangeEvent()
    {
        // Sent ReliableOrdered to all clients, so they receive toggles in the order they happened.
        var evnt = ToggleSessionPrivacyEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        evnt.Open = open;
        evnt.Send();
    }
}
