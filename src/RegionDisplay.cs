using Tanknarok.Localization;
using UnityEngine;

/// <summary>
/// Label showing a network region's localized name. It follows InitBolt's best region while
/// enabled; derived displays show other regions through OnRegionChanged and fade the label with
/// canvasGroup.
/// </summary>
public class RegionDisplay : MonoBehaviour
{
    [SerializeField]
    private LocalizedText regionText;

    protected CanvasGroupAlphaAnimator canvasGroup;

    private void Awake()
    {
        Initialize();
    }

    protected virtual void Initialize()
    {
        canvasGroup = GetComponent<CanvasGroupAlphaAnimator>();
    }

    protected virtual void OnEnable()
    {
        OnRegionChanged(InitBolt.bestRegion);
        InitBolt.OnBestRegionChanged += OnRegionChanged;
    }

    private void OnDisable()
    {
        InitBolt.OnBestRegionChanged -= OnRegionChanged;
    }

    protected void OnRegionChanged(BoltRegions.BoltRegion region)
    {
        regionText.SetLocalizationKey(BoltRegions.GetLocalizationKeyFromRegion(region));
    }
}
