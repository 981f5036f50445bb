using System;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the kick and mute menu: a remote player's nickname with a kick button and a mute
/// button. MenuKickMute fills the rows, links them for up and down navigation and handles the
/// presses through OnKick and OnMuteToggle.
/// </summary>
public class KickMuteUIElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI nicknameText;

    [SerializeField]
    private Button kickButton;

    [SerializeField]
    private Button muteButton;

    /// <summary>
    /// Label of the mute button, showing what a press does next.
    /// </summary>
    [SerializeField]
    private LocalizedText muteText;

    public Action<string, Players> OnKick;
    public Action<string, bool> OnMuteToggle;

    private string nickname;
    private Players player;
    private bool isMuted;

    public Selectable GetKickSelectable { get { return kickButton; } }
    public Selectable GetMuteSelectable { get { return muteButton; } }

    private void Awake()
    {
        kickButton.onClick.AddListener(Kick);
        muteButton.onClick.AddListener(ToggleMute);
    }

    public void Activate(TankPropertiesContent tank, bool kickable, bool isMuted)
    {
        nickname = tank.Nickname;
        player = tank.Player;
        this.isMuted = isMuted;

        nicknameText.text = nickname;
        kickButton.interactable = kickable;
        UpdateMuteText();

        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void SetPrev(Selectable kick, Selectable mute)
    {
        Navigation kickNavigation = kickButton.navigation;
        kickNavigation.selectOnUp = kick;
        kickButton.navigation = kickNavigation;

        Navigation muteNavigation = muteButton.navigation;
        muteNavigation.selectOnUp = mute;
        muteButton.navigation = muteNavigation;
    }

    public void SetNext(Selectable kick, Selectable mute)
    {
        Navigation kickNavigation = kickButton.navigation;
        kickNavigation.selectOnDown = kick;
        kickButton.navigation = kickNavigation;

        Navigation muteNavigation = muteButton.navigation;
        muteNavigation.selectOnDown = mute;
        muteButton.navigation = muteNavigation;
    }

    private void Kick()
    {
        OnKick?.Invoke(nickname, player);
    }

    private void ToggleMute()
    {
        isMuted = !isMuted;
        UpdateMuteText();
        OnMuteToggle?.Invoke(nickname, isMuted);
    }

    private void UpdateMuteText()
    {
        muteText.SetLocalizationKey(isMuted ? LocalizationKey.menu_kickmute_unmute : LocalizationKey.menu_kickmute_mute);
    }
}
