/*
 * Fills a fixed list of kick/mute rows with non-local players' tanks and chains their navigation,
 * rebuilding on enable and when a tank is removed while active. Row events route back here: mute
 * toggles chat muting by nickname, and kick destroys the tank object if it is a local player or
 * NPC tank, else kicks the player by nickname.
 */
using Bolt;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuKickMute : MonoBehaviour
{
    [SerializeField]
    List<KickMuteUIElement> kickMuteElements = new List<KickMuteUIElement>();

    [SerializeField]
    TankPropertiesList tankList = null;
    [SerializeField]
    Selectable backButton = null;

    void Start()
    {
        tankList.OnTankRemoved += OnTankRemoved;

        foreach(KickMuteUIElement kickMute in kickMuteElements)
        {
            kickMute.OnKick += OnKick;
            kickMute.OnMuteToggle += OnMute;
        }
    }

    private void OnDestroy()
    {
        foreach (KickMuteUIElement kickMute in kickMuteElements)
        {
            kickMute.OnKick -= OnKick;
            kickMute.OnMuteToggle -= OnMute;
        }
    }

    void OnEnable()
    {
        SetupUI();
    }

    void OnTankRemoved(TankPropertiesContent tank)
    {
        if (gameObject.activeSelf)
            SetupUI();
    }

    private void SetupUI()
    {
        KickMuteUIElement prevElement = null;
        KickMuteUIElement currentElement = null;
        for (int i = 0; i < kickMuteElements.Count; i++)
        {
            currentElement = kickMuteElements[i];

            // Row i is tied to the Players value i, so the list order must match that enum; rows
            // for missing or local tanks are deactivated.
            TankPropertiesContent tank = tankList.GetTank((Players)i);
            if (tank != null && !tankList.LocalPlayers.Contains(tank.Player))
            {
                bool isPlayerMuted = ChatMuting.script.IsPlayerMuted(tank.Nickname);
                // Kicking is offered only to the server and only while in the lobby.
                bool kickable = BoltNetwork.IsServer && LevelManager.InLobby();
                currentElement.Activate(tank, kickable, isPlayerMuted);

                // Only active rows are linked, so navigation skips deactivated ones, e.g. with
                // rows 0 and 2 active, row 0 links straight to row 2.
                if (prevElement != null)
                {
                    currentElement.SetPrev(prevElement.GetKickSelectable, prevElement.GetMuteSelectable);
                    prevElement.SetNext(currentElement.GetKickSelectable, currentElement.GetMuteSelectable);
                }
                prevElement = currentElement;
            }
            else
            {
                currentElement.Deactivate();
            }
        }

        // The last active row links down to the back button, whose up points to that row's mute
        // control; with no active rows the back button's navigation is left as is.
        if (prevElement != null)
        {
            prevElement.SetNext(backButton, backButton);
            Navigation nav = backButton.navigation;
            nav.selectOnUp = prevElement.GetMuteSelectable;
            backButton.navigation = nav;
        }
    }

    private void OnMute(string nickname, bool playerMuted)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.CONNECTIONMANAGER))
            Debug.Log($"Mute {nickname} - {playerMuted.ToString()}");

        ChatMuting.script.ToggleMute(nickname, playerMuted);
    }

    private void OnKick(string nickname, Players player)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.CONNECTIONMANAGER))
            Debug.Log("Kick player: " + nickname);

        if (TankPropertiesList.IsPlayerOrNpcLocalTank(player))
            BoltNetwork.Destroy(tankList.GetTank(player).Tank.gameObject);
        else
            Network_ConnectionManager.KickPlayer(nickname, DisconnectReason.KICKED_BY_HOST, true);
    }
}
