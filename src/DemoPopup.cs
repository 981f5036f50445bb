/*
 * Drives a popup panel through an Animator's Active bool. It opens once popupTimer passes
 * popupDelay, counted from Start or from the end of a match, and closes when a match starts or
 * Cancel is called. Selecting or deselecting the button restarts a short scale transition between
 * the original and enlarged panel scale. Wishlist opens a store page in the Steam overlay. Both
 * timers use unscaled time, so they keep running when the time scale is zero.
 */
using UnityEngine;
using Steamworks;

public class DemoPopup : MonoBehaviour
{
    private Animator animator;

    private bool popup;
    
    private float popupTimer;
    private float popupDelay;

    private float selectTimer;
    [SerializeField] private float selectTransitionDuration = .2f;

    [SerializeField] private RectTransform panelParent;
    [SerializeField] private Vector3 maxSelectScale;
    [SerializeField] private MenuButtonCustom button;

    private bool selected;

    private Vector3 originalScale = Vector3.one;

    private readonly string wishlistURL = "https://store.steampowered.com/app/1029760/TANKNAROK/";

    public void Start()
    {
	    button.OnSelected += OnButtonSelected;
	    button.OnDeselected += OnButtonDeselected;

	    if (animator == null)
	    {
		    animator = GetComponent<Animator>();
	    }
	    
	    popup = true;

	    // Starting at the full duration keeps SelectBehaviour idle until the button is first
	    // selected or deselected.
	    selectTimer = selectTransitionDuration;
	    
	    // Subscriptions to static events are removed in OnDestroy so a destroyed popup is not
	    // called back.
	    LevelManager.OnMatchOver += Show;
	    LevelManager.OnMatchStarted += Hide;
    }

    private void OnButtonSelected(SelectableCustom button)
    {
	    selected = true;
	    selectTimer = 0;
    }
    
    private void OnButtonDeselected(SelectableCustom button)
    {
	    selected = false;
	    selectTimer = 0;
    }

    private void Update()
    {
	    if (popup)
	    {
		    popupTimer += Time.unscaledDeltaTime;
		    // popupDelay is not assigned in this class, so at its default of 0 the popup opens on
		    // the first frame after popup is set.
		    if (popupTimer >= popupDelay)
		    {
			    Popup();
		    }
	    }

	    if (gameObject.activeSelf)
	    {
		    if (selectTimer < selectTransitionDuration)
		    {
			    SelectBehaviour();
		    }
	    }
    }
    
    private void SelectBehaviour()
    {
	    // Clamping lands the last frame exactly on the target scale. Example: with a duration of
	    // 0.2 and 0.05 s elapsed, the panel is a quarter of the way between the two scales.
	    selectTimer = Mathf.Clamp(selectTimer + Time.unscaledDeltaTime, 0f, selectTransitionDuration);

	    if (selected)
	    {
		    panelParent.localScale = Vector3.Lerp(originalScale, maxSelectScale, (selectTimer / selectTransitionDuration));
	    }
	    else
	    {
		    panelParent.localScale = Vector3.Lerp(maxSelectScale, originalScale, (selectTimer / selectTransitionDuration));
	    }
    }

    private void OnDestroy()
    {
	    LevelManager.OnMatchOver -= Show;
	    LevelManager.OnMatchStarted -= Hide;
    }

    public void Show()
    {
	    popupTimer = 0f;
	    popup = true;
    }

    private void Popup()
    {
	    animator.SetBool("Active", true);
	    popup = false;
    }

    private void Hide()
    {
	    animator.SetBool("Active", false);
	    popup = false;
    }

    public void Wishlist()
    {
	    SteamFriends.ActivateGameOverlayToWebPage(wishlistURL);
    }

    public void Cancel()
    {
	    Hide();
    }
}
