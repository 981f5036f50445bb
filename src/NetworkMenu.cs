/*
 * Shows and hides the network menu's panels in response to InitBolt's initializer-state and
 * connection-state events. Start hides every panel, subscribes both handlers and fetches Rewired
 * player 0. OnDestroy unsubscribes, so the static events stop calling into a destroyed object. The
 * initializer handler records each state it receives. The connection handler reads that stored
 * state, so the join-by-ID panels swap only when an attempt or a failure arrives while the
 * initializer is in AttemptJoinServerViaID.
 */
using UnityEngine;

public class NetworkMenu : MonoBehaviour
{
    [Header("General UI")]
    [SerializeField] GameObject mainPanel;

    [Header("Join via ID")]
    [SerializeField] GameObject joinViaID;
    [SerializeField] GameObject searchingForID;

    [Header("Simulated Ping & Packet Loss")]
    [SerializeField] GameObject simulatePing;
    
    /// <summary>
    /// This is the last initializer state received. OnConnectionStateChanged depends on it, so it
    /// must be set before connection events arrive.
    /// </summary>
    InitBolt.InitializerState currentInitializerState;
    InitBolt.ConnectionState currentConnectionState;
    Rewired.Player rewirePlayer;

    void Start()
    {
        // Everything starts hidden, so no panel shows until the first state event arrives.
        ToggleAll(false);
        InitBolt.OnInitializerStateChanged += OnStateChanged;
        InitBolt.OnConnectionStateChanged += OnConnectionStateChanged;

        rewirePlayer = Rewired.ReInput.players.GetPlayer(0);
    }

    private void OnDestroy()
    {
        InitBolt.OnInitializerStateChanged -= OnStateChanged;
        InitBolt.OnConnectionStateChanged -= OnConnectionStateChanged;
    }

    private void ToggleAll(bool value)
    {
        ToggleMainPanel(value);
        ToggleJoinViaIDPanel(value);
        ToggleSearchPanel(value);
        ToggleSimulatePanel(value);
    }

    /// <summary>
    /// QuickJoin hides the main and simulate panels but leaves the join and search panels as they
    /// were. SelectMode clears every panel before showing the main and simulate panels. StartServer
    /// and any unlisted state change nothing.
    /// </summary>
    private void OnStateChanged(InitBolt.InitializerState state)
    {
        currentInitializerState = state;
        switch (state)
        {
            case InitBolt.InitializerState.JoinServerViaID:
                ToggleMainPanel(false);
                ToggleJoinViaIDPanel(true);
                ToggleSimulatePanel(false);
                break;
            case InitBolt.InitializerState.QuickJoin:
                ToggleMainPanel(false);
                ToggleSimulatePanel(false);
                break;
            case InitBolt.InitializerState.SelectMode:
                ToggleAll(false);
                ToggleMainPanel(true);
                ToggleSimulatePanel(true);
                break;
            case InitBolt.InitializerState.Started:
                ToggleAll(false);
                break;
            case InitBolt.InitializerState.StartServer:
                break;
            default:
                break;
        }
    }

    private void OnConnectionStateChanged(InitBolt.ConnectionState state)
    {
        currentConnectionState = state;
        switch (currentConnectionState)
        {
            case InitBolt.ConnectionState.ATTEMPTING_TO_CONNECT:
                // Only a join-by-ID attempt swaps the ID entry panel for the searching panel.
                // Attempts made from any other initializer state leave the panels untouched.
                if (currentInitializerState == InitBolt.InitializerState.AttemptJoinServerViaID)
                {
                    ToggleJoinViaIDPanel(false);
                    ToggleSearchPanel(true);
                    ToggleSimulatePanel(false);
                }
                break;
            case InitBolt.ConnectionState.CONNECTION_FAILED:
                // On failure the ID entry panel returns and the searching panel hides, so the
                // player can enter an ID again.
                if (currentInitializerState == InitBolt.InitializerState.AttemptJoinServerViaID)
                {
                    ToggleJoinViaIDPanel(true);
                    ToggleSearchPanel(false);
                    ToggleSimulatePanel(false);
                }
                break;
            case InitBolt.ConnectionState.NOTCONNECTED:
            case InitBolt.ConnectionState.CONNECTED:
            default:
                break;
        }
    }

    private void ToggleMainPanel(bool value)
    {
        mainPanel.SetActive(value);
    }

    private void ToggleJoinViaIDPanel(bool value)
    {
        joinViaID.SetActive(value);
    }

    private void ToggleSearchPanel(bool value)
    {
        searchingForID.SetActive(value);
    }

    private void ToggleSimulatePanel(bool value)
    {
        simulatePing.SetActive(value);
    }

    void Update()
    {
    }
}
