/*
 * Gives the host a hold-to-show bot menu on the first Rewired player, active only while Bolt runs
 * as server. Pressing the menu button opens it; in single-player without the debug flag it only
 * shows informationText. Releasing closes it. While open, bot buttons add or remove NPC tanks in
 * the lobby during play, rate-limited by spawnCoolDown.
 */
using UnityEngine;
using UnityEngine.Events;
using Rewired;
using System;

public class ServerMenu : MonoBehaviour
{
    private Player rewiredPlayer;
    private bool isOpen;
    private float lastSpawnTime;
    [SerializeField] private float spawnCoolDown = 1f;
    [SerializeField] private GameObject informationText;

    public Action<bool> OnMenuToggle;

    private void Start()
    {
        rewiredPlayer = ReInput.players.Players[0];
    }

    private void Update()
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            // GetButtonDown is true only on the press frame; on later frames the else branch
            // closes the menu once the button is no longer held.
            if (rewiredPlayer.GetButtonDown(RewiredInputStrings.lobbyServerMenu))
            {
                if (BoltNetwork.IsSinglePlayer && !Debug_FeatureSelect.singlePlayer)
                {
                    informationText.SetActive(true);
                }
                else
                {
                    OpenMenu();
                }
            }
            else if (isOpen && !rewiredPlayer.GetButton(RewiredInputStrings.lobbyServerMenu))
            {
                CloseMenu();
            }

            if (isOpen)
            {
                MenuOpen();
            }
            else
            {
                MenuClosed();
            }
        }
    }
    private void CloseMenu()
    {
        OnMenuToggle?.Invoke(false);
        isOpen = false;
    }
    private void OpenMenu()
    {
        OnMenuToggle?.Invoke(true);
        isOpen = true;
    }
    private void MenuOpen()
    {
        // E.g. with spawnCoolDown 1 and a bot added at time 10.0, no add or remove happens before
        // 11.0.
        if (Time.time < (lastSpawnTime + spawnCoolDown))
            return;

        if (LevelManager.InLobby() && GameManager.gameLoopState == GameLoopState.PLAYING)
        {
            // Adding fires on release but removing while held, so holding remove takes one bot
            // each time the cooldown runs out.
            if (rewiredPlayer.GetButtonUp(RewiredInputStrings.lobbyAddBot))
            {
                if (TankSpawner.SpawnNPCTank())
                {
                    TriggerCooldown(); 
                }
            }
            else if (rewiredPlayer.GetButton(RewiredInputStrings.lobbyRemoveBot))
            {
                if (TankSpawner.RemoveNPCTank())
                {
                    TriggerCooldown(); 
                }
            }
        }
    }

    private void TriggerCooldown()
    {
        lastSpawnTime = Time.time;
    }

    private void MenuClosed()
    {

    }
}
