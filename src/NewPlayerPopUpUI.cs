/*
 * Shows a short-lived pop-up naming a player who joined or left, with a randomly chosen localized
 * message, then animates it and removes it. Initialize must be called first, because it caches the
 * starting scale and CanvasGroup that Update uses every frame. Each frame advances a timer clamped
 * to duration and drives scale and alpha from two curves sampled at timer/duration. Once the timer
 * reaches duration, it fires OnDestroyUI and destroys the object.
 */
using TMPro;
using UnityEngine;
using Tanknarok.Localization;

public class NewPlayerPopUpUI : MonoBehaviour
{
    private readonly LocalizationKey[] connectDescriptions = new[]
    {
        LocalizationKey.network_newplayerconnected_message01,
        LocalizationKey.network_newplayerconnected_message02,
        LocalizationKey.network_newplayerconnected_message03,
        LocalizationKey.network_newplayerconnected_message04,
        LocalizationKey.network_newplayerconnected_message05,
        LocalizationKey.network_newplayerconnected_message06,
        LocalizationKey.network_newplayerconnected_message07
    };
    
    private readonly LocalizationKey[] disconnectDescriptions = new[]
    {
        LocalizationKey.network_playerdisconnected_message01,
        LocalizationKey.network_playerdisconnected_message02,
        LocalizationKey.network_playerdisconnected_message03,
        LocalizationKey.network_playerdisconnected_message04
    };
    
    public enum ConnectionType
    {
        CONNECT,
        DISCONNECT
    }

    [Header("Text")] 
    [SerializeField] private TextMeshProUGUI nicknameText = default;
    [SerializeField] private TextMeshProUGUI joinText = default;
    
    [Header("Animation")] 
    [SerializeField] private AnimationCurveVariable popCurve = default;
    [SerializeField] private AnimationCurveVariable fadeCurve = default;
    [SerializeField] private float duration = default;
    
    private float timer;
    private CanvasGroup canvasGroup;
    private Vector3 initialScale;
    /// <summary>
    /// Raised once, just before the pop-up destroys itself.
    /// </summary>
    public System.Action OnDestroyUI = null;

    public void Initialize(string name, ConnectionType connectionType)
    {
        initialScale = transform.localScale;
        canvasGroup = GetComponent<CanvasGroup>();
        
        nicknameText.text = name;
        if (connectionType == ConnectionType.CONNECT)
        {
            // Random.Range with int arguments excludes the upper bound, so with seven keys the
            // index is 0 to 6. If the lookup fails, joinText keeps whatever text it had.
            if (Localize.GetLocalizedText(connectDescriptions[Random.Range(0, connectDescriptions.Length)].ToString(), out string newText))
            {
                joinText.text = (newText);
            }
        }
        else
        {
            if (connectionType == ConnectionType.DISCONNECT)
            {
                if (Localize.GetLocalizedText(disconnectDescriptions[Random.Range(0, disconnectDescriptions.Length)].ToString(), out string newText))
                {
                    joinText.text = (newText);
                }
            }
        }
        timer = 0f;
        // Applied here so the pop-up takes the curve's scale at time zero before its first Update.
        ApplyScale();
    }

    void Update()
    {
        IncreaseTimer();
        ApplyScale();
        ApplyFading();
        CheckDestroy();
    }

    private void IncreaseTimer()
    {
        // The clamp lets CheckDestroy test exact equality. For example, with duration 2, timer
        // 1.98 and deltaTime 0.05, the result is 2 rather than 2.03.
        timer = Mathf.Min(timer + Time.deltaTime, duration);
    }
    
    private void ApplyScale()
    {
        transform.localScale = initialScale * EvaluatePopCurve();
    }
    
    private void ApplyFading()
    {
        canvasGroup.alpha = EvaluateFadeCurve();
    }

    private float EvaluatePopCurve()
    {
        // duration must be above zero for this ratio to run from 0 to 1.
        float delta = timer / duration;
        return popCurve.Variable.Evaluate(delta);
    }
    
    private float EvaluateFadeCurve()
    {
        float delta = timer / duration;
        return fadeCurve.Variable.Evaluate(delta);
    }

    private void CheckDestroy()
    {
        // The equality only holds once IncreaseTimer has clamped the timer to duration.
        if (timer == duration)
        {
            OnDestroyUI?.Invoke();
            // Cleared so the callback runs at most once, even though Destroy only takes effect at
            // the end of the frame.
            OnDestroyUI = null;
            Destroy(gameObject);
        }
    }
}
