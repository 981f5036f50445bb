/*
 * Selects a network mode when a collider lingers in its area. While the object is active, the
 * outer activationTrigger turns on the hologram, sound and animator. Being on enables the inner
 * trigger: staying inside it for durationBeforeSelection raises OnSelected, and leaving it raises
 * OnDeselected. For internet-dependent selectors, losing connectivity deactivates the selector,
 * turns it off and plays noInternetIndicator. Listeners tell selectors apart by Mode and ID.
 */
using UnityEngine;

public class Network_ModeSelection : MonoBehaviour
{
    public enum SelectionMode
    {
        SERVER,
        QUICK,
        CODE,
        ENTERONLINELOBBY,
        ENTERLOCALLOBBBY
    }

    [SerializeField] private SelectionMode mode = SelectionMode.SERVER;
    [SerializeField] private float durationBeforeSelection = 1f;
    [SerializeField] private bool dependsOnInternetConnection = true;

    [HeaderAttribute("Dependencies")]
    [SerializeField] private ParticleSystem hologram = null;
    [SerializeField] private InteractableCollider trigger = null;
    [SerializeField] private InteractableCollider activationTrigger = null;
    [SerializeField] private Animator animator = null;

    [HeaderAttribute("Sound")]
    [SerializeField][FMODUnity.EventRefAttribute] private string openSnd;
    [SerializeField][FMODUnity.EventRefAttribute] private string closeSnd;
	private FMODUnity.StudioEventEmitter hologramAudioSource = null;

    public System.Action<Network_ModeSelection> OnSelected;
    public System.Action<Network_ModeSelection> OnDeselected;

    private bool triggerable = true;
    private float selectionTimer = 0f;
    private bool on = false;
    private bool active = false;

    [SerializeField] ParticleSystem noInternetIndicator = null;

    public int ID { get; set; }
    public SelectionMode Mode { get { return mode;} }
    
    private void Start()
    {
        trigger.OnTriggerEnterEvent += OnEnterSelectionArea;
        trigger.OnTriggerStayEvent += OnStaySelectionArea;
        trigger.OnTriggerExitEvent += OnLeftSelectionArea;

        activationTrigger.OnTriggerEnterEvent += OnEnterArea;
        activationTrigger.OnTriggerStayEvent += OnStayArea;
        activationTrigger.OnTriggerExitEvent += OnExitArea;

        // The inner selection trigger stays disabled until ToggleOn(true) enables it.
        trigger.gameObject.SetActive(false);

        Network_ConnectionStatus.OnInternetAvailableChanged += InternetAvailabilityChanged;
        // Applies the current status straight away instead of waiting for the next change event.
        InternetAvailabilityChanged(Network_ConnectionStatus.HasInternet);

        hologram.Stop();
		// The internet check above may already have called ToggleOn(false) before this line runs.
		// That off branch accepts a null emitter; ToggleOn(true) does not.
		hologramAudioSource = hologram.GetComponent<FMODUnity.StudioEventEmitter>();
		
	}

    /// <summary>
    /// Acts only when dependsOnInternetConnection is set. It sets active to match availability and
    /// turns off a selector that is on, even on reconnect. The hologram then returns only through
    /// OnEnterArea or OnStayArea.
    /// </summary>
    private void InternetAvailabilityChanged(bool internetAvailable)
    {
        if (dependsOnInternetConnection)
        {
            triggerable = internetAvailable;
            ToggleActive(internetAvailable);
            if(on)
                ToggleOn(false);

            if (internetAvailable)
                noInternetIndicator.Stop();
            else
                noInternetIndicator.Play();
        }
    }
    private void OnDestroy()
    {
        trigger.OnTriggerEnterEvent -= OnEnterSelectionArea;
        trigger.OnTriggerStayEvent -= OnStaySelectionArea;
        trigger.OnTriggerExitEvent -= OnLeftSelectionArea;

        activationTrigger.OnTriggerEnterEvent -= OnEnterArea;
        activationTrigger.OnTriggerStayEvent -= OnStayArea;
        activationTrigger.OnTriggerExitEvent -= OnExitArea;

        Network_ConnectionStatus.OnInternetAvailableChanged -= InternetAvailabilityChanged;
    }

    private void OnEnterArea(InteractableCollider ic, Collider other)
    {
        if (active)
            ToggleOn(true);
    }

    /// <summary>
    /// Turns the hologram back on for a collider that stayed inside after the selector became
    /// active or was switched off.
    /// </summary>
    private void OnStayArea(InteractableCollider ic, Collider other)
    {
        if (active && !on)
            ToggleOn(true);
    }

    private void OnExitArea(InteractableCollider ic, Collider other)
    {
        if (active)
            ToggleOn(false);
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// OnEnable runs before Start, so this ToggleOn(false) can happen before hologramAudioSource is
    /// fetched.
    /// </summary>
    private void OnEnable()
    {
        ToggleOn(false);
        if (!Network_ConnectionStatus.HasInternet)
            InternetAvailabilityChanged(false);
    }

    /// <summary>
    /// On an internet-dependent selector, activating it while offline falls straight back to
    /// inactive through InternetAvailabilityChanged(false).
    /// </summary>
    public void ToggleActive(bool value)
    {
        active = value;
        if (!active)
            ToggleOn(false);
        if (active && !Network_ConnectionStatus.HasInternet)
            InternetAvailabilityChanged(false);
    }

    /// <summary>
    /// Each branch plays a one-shot sound, so passing false when already off still plays closeSnd.
    /// Because the inner trigger is toggled along with on, the selection area exists only while the
    /// hologram is on.
    /// </summary>
    public void ToggleOn(bool value)
    {
        if (value)
        {
            hologram.Play();
            hologramAudioSource.Play();
            FMODUnity.RuntimeManager.PlayOneShot(openSnd, transform.position);
        }
        else
        {
            hologram.Stop();
            if (hologramAudioSource != null)
                hologramAudioSource.Stop();
            FMODUnity.RuntimeManager.PlayOneShot(closeSnd, transform.position);
        }
        if (animator != null)
        {
            animator.SetBool("Active", value);
        }
        on = value;
        trigger.gameObject.SetActive(value);
    }

    /// <summary>
    /// If durationBeforeSelection is zero or below, entering selects at once. Otherwise entering
    /// restarts the dwell timer, even while inactive.
    /// </summary>
    private void OnEnterSelectionArea(InteractableCollider ic, Collider other)
    {
        if (active && durationBeforeSelection <= 0f)
            OnSelected?.Invoke(this);
        else
            selectionTimer = 0f;
    }

    private void OnStaySelectionArea(InteractableCollider ic, Collider other)
    {
        // The timer is clamped to the duration, so it reaches the duration exactly and OnSelected
        // fires once per stay. For example, with a duration of 1 and 0.3 s frames the timer goes
        // 0.3, 0.6, 0.9, then 1.0, which fires.
        if (active && selectionTimer < durationBeforeSelection)
        {
            selectionTimer = Mathf.Min(selectionTimer + Time.deltaTime, durationBeforeSelection);

            if (selectionTimer == durationBeforeSelection)
            {
                OnSelected?.Invoke(this);
            }
        }
    }

    private void OnLeftSelectionArea(InteractableCollider ic, Collider other)
    {
        if(active)
            OnDeselected?.Invoke(this);
    }
}
