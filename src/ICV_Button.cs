using FMODUnity;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Component that is added on the tank push button
/// </summary>
public class ICV_Button : IC_Base
{

    /// <summary>
    /// Listeners run after the animator's "Pressed" flag is set, so handlers see the button already
    /// animated down.
    /// </summary>
    [SerializeField]
    private UnityEvent OnButtonPressed = new UnityEvent();
    [SerializeField]
    private UnityEvent OnButtonReleased = new UnityEvent();

    [SerializeField] private Animator buttonAnimator;

    /// <summary>
    /// FMOD event path for the press sound; not played in this class.
    /// </summary>
    [SerializeField, EventRef]
    private string btnPressedSnd;


    /********* Unity standard methods *********/
    void Start()
    {
        // Initialize comes from IC_Base and must run before any trigger callback reaches this
        // component.
        Initialize();
    }


    /********* collider methods *********/
    /// <summary>
    /// Called by the interactible collider when something enters this collider
    /// Custom IC implementation
    /// </summary>
    /// <param name="ic"></param>
    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        if (buttonAnimator != null)
            buttonAnimator.SetBool("Pressed", true);
        
        OnButtonPressed?.Invoke();
    }


    /// <summary>
    /// Called by the interactible collider when something exits this collider
    /// Custom IC implementation
    /// </summary>
    /// <param name="ic"></param>
    protected override void OnCustomTriggerExit(InteractableCollider ic, Collider other)
    {
        if (buttonAnimator != null)
            buttonAnimator.SetBool("Pressed", false);

        OnButtonReleased?.Invoke();
    }

    /// <summary>
    /// Drives the animator's "Active" flag only; it does not stop presses from firing the events.
    /// </summary>
    public void Toggle(bool value)
    {
        if(buttonAnimator != null)
            buttonAnimator.SetBool("Active", value);
    }

}
