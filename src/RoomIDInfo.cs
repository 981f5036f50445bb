/*
 * Shows or hides the room-ID panel through Animator bools in response to network, match, lobby and
 * menu events. Showing reads the "id" room property from InitBolt.ServerInfo, prints it and
 * derives a localized region name from it. The panel starts hidden at Start and appears when a
 * session is created or joined, when a lobby has connections, after a multiplayer match ends, and
 * after host-migration resume in the lobby. It hides when a multiplayer match starts or
 * single-player starts.
 */
using UnityEngine;
using TMPro;
using Tanknarok.Localization;

public class RoomIDInfo : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI idText = null;
    [SerializeField] LocalizedText regionText = null;
    
    private Animator animator = null;
    private bool active = false;

    private void Start()
    {
        Toggle(false);
        InitBolt.OnBoltStateChanged += OnBoltStateChanged;
        InitBolt.OnConnectionStateChanged += OnConnectionStateChanged;
        Network_ConnectionManager.OnConnectionCountChanged += OnConnectionCountChanged;
        Network_ConnectionManager.OnSessionCreated += SessionCreated;
        LevelManager.OnMatchStarted += OnMatchStarted;
        LevelManager.OnMatchOver += OnMatchOver;
        GameManager.OnGameResuming += OnGameResumingAfterHostmigration;
        InitBolt.OnConnectedToSession += ConnectedToSession;
        MenuNavigation.OnToggleMenu += OnToggleMenu;
    }

    private void OnGameResumingAfterHostmigration()
    {
        if (LevelManager.InLobby())
        {
            Toggle(true);
        }
    }

    private void OnDestroy()
    {
        InitBolt.OnBoltStateChanged -= OnBoltStateChanged;
        InitBolt.OnConnectionStateChanged -= OnConnectionStateChanged;
        Network_ConnectionManager.OnConnectionCountChanged -= OnConnectionCountChanged;
        Network_ConnectionManager.OnSessionCreated -= SessionCreated;
        LevelManager.OnMatchStarted -= OnMatchStarted;
        LevelManager.OnMatchOver -= OnMatchOver;
        GameManager.OnGameResuming -= OnGameResumingAfterHostmigration;
        InitBolt.OnConnectedToSession -= ConnectedToSession;
        MenuNavigation.OnToggleMenu -= OnToggleMenu;
    }

    private void OnConnectionStateChanged(InitBolt.ConnectionState newConnectionState)
    {
        if (InitBolt.boltState == InitBolt.BoltState.RunningClient)
        {
            // Only a running client updates the flag: it is true when connected and not
            // single-player.
            active = newConnectionState == InitBolt.ConnectionState.CONNECTED && !BoltNetwork.IsSinglePlayer;
        }
    }

    private void SessionCreated()
    {
        Toggle(true);
    }

    private void OnBoltStateChanged(InitBolt.BoltState newBoltState)
    {
        active = false;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("<color=yellow>ROOM ID was toggled OnBoltStateChanged to " + newBoltState + ", Set Animator " + active.ToString() + "</color>");
        }

        // Clears both the Active and the ActiveInstant animator bools.
        if (newBoltState == InitBolt.BoltState.StartingSinglePlayer)
        {
            Toggle(false);
            Toggle(false, true);
        }
    }

    private void OnMatchStarted()
    {
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
        {
            Toggle(false);
        }
    }

    private void OnMatchOver()
    {
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
        {
            Toggle(true);
        }
    }

    private void OnConnectionCountChanged(int count)
    {
        // Applies only in the two lobby themes. Any count above zero shows the panel, and zero
        // hides it only in single-player; otherwise the panel stays as it was.
        if (LevelManager.ActiveTheme == Theme.MAINLOBBY || LevelManager.ActiveTheme == Theme.WINLOBBY)
        {
            if (count > 0)
            {
                Toggle(true);
            }
            else if (BoltNetwork.IsSinglePlayer)
            {
                Toggle(false);
            }
        }
    }

    private void ConnectedToSession()
    {
        Toggle(true);
    }

    private void OnToggleMenu(bool value)
    {
        // Opening the menu during a running single-player game is ignored. Outside the lobby
        // themes, the panel follows the menu through the ActiveInstant bool.
        if (!(value && InitBolt.Running && BoltNetwork.IsSinglePlayer))
        {
            if(LevelManager.ActiveTheme != Theme.MAINLOBBY && LevelManager.ActiveTheme != Theme.WINLOBBY)
                Toggle(value, true);
        }
    }

    /// <summary>
    /// The text is refreshed only when showing and server info exists, so hiding leaves the last ID
    /// in place. The Animator is fetched lazily because the first call comes from Start.
    /// </summary>
    public void Toggle(bool value, bool instant = false)
    {
        if (value && InitBolt.ServerInfo != null)
        {
            idText.text = InitBolt.ServerInfo.CustomRoomProperties["id"].ToString();
            Debug.Log("ID: " + idText.text);
            // The region is looked up from the ID string itself.
            regionText.SetLocalizationKey(BoltRegions.GetLocalizationKeyFromRegion(BoltRegions.GetRegionFromID(idText.text)));
        }
        if (animator == null)
            animator = GetComponent<Animator>();
        if (instant == false)
        {
            animator.SetBool("Active", value);
        }
        else
        {
            animator.SetBool("ActiveInstant", value);
        }
    }
}
