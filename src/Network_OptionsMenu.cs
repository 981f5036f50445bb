/*
 * Keeps the max points and max health settings in step across a Bolt session and restores local
 * values afterwards. Start snapshots both settings into copies, and while Bolt runs single-player
 * every change to the live values is mirrored into them. The host sends current values to each new
 * connection and to all clients when the menu closes, and receivers apply them in OnEvent. When
 * Bolt starts single-player without a preceding host migration, the snapshot is written back,
 * undoing values received during networked play.
 */
using Bolt;
using UnityEngine;

public class Network_OptionsMenu : GlobalEventListener
{
    [SerializeField] private GameSettings gameSettings = null;

    private GameSettings originalGameSettings;

    private bool hostMigration;

    /// <summary>
    /// Returning true keeps this listener through Bolt startup and shutdown, so the snapshot and
    /// migration flag carry across sessions.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    public override void OnEvent(MenuUpdateEvent evnt)
    {
        gameSettings.maxPoints.Variable = evnt.MaxPoints;
        gameSettings.maxHealth.Variable = evnt.MaxHealth;
    }

    public override void BoltStartDone()
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer && !hostMigration)
        {
            gameSettings.maxHealth.Variable = originalGameSettings.maxHealth.Variable;
            gameSettings.maxPoints.Variable = originalGameSettings.maxPoints.Variable;
        }

        // Cleared after every start, so a migration only protects the next start.
        hostMigration = false;
    }

    private void Start()
    {
        originalGameSettings = new GameSettings();
        // Instantiate makes separate objects, so writes to the live settings leave the copies
        // unchanged.
        originalGameSettings.maxHealth = Instantiate(gameSettings.maxHealth);
        originalGameSettings.maxPoints = Instantiate(gameSettings.maxPoints);

        gameSettings.maxHealth.OnVariableUpdated += UpdateOriginalHealth;
        gameSettings.maxPoints.OnVariableUpdated += UpdateOriginalPoints;

        Network_ConnectionManager.OnConnection += TriggerMenuUpdateEvent;
        MenuNavigation.OnToggleMenu += TriggerMenuUpdateToAll;
        Network_HostMigration.OnHostMigrationStart += OnHostMigration;
    }

    private void OnDestroy()
    {
        gameSettings.maxHealth.OnVariableUpdated -= UpdateOriginalHealth;
        gameSettings.maxPoints.OnVariableUpdated -= UpdateOriginalPoints;

        Network_ConnectionManager.OnConnection -= TriggerMenuUpdateEvent;
        MenuNavigation.OnToggleMenu -= TriggerMenuUpdateToAll;
        Network_HostMigration.OnHostMigrationStart -= OnHostMigration;
    }

    private void OnHostMigration()
    {
        hostMigration = true;
    }

    private void UpdateOriginalHealth(int i)
    {
        if (InitBolt.Running && BoltNetwork.IsSinglePlayer)
        {
            originalGameSettings.maxHealth.Variable = i;
        }
    }

    private void UpdateOriginalPoints(int i)
    {
        if (InitBolt.Running && BoltNetwork.IsSinglePlayer)
        {
            originalGameSettings.maxPoints.Variable = i;
        }
    }

    private void TriggerMenuUpdateToAll(bool on)
    {
        // Only the host sends: returns when Bolt isn't running, is single-player, or runs as a
        // client.
        if ((!InitBolt.Running) || ((InitBolt.Running && (BoltNetwork.IsSinglePlayer || BoltNetwork.IsClient))))
        {
            return;
        }

        // Sent only when the menu closes, after the host may have changed settings.
        if (!on)
        {
            MenuUpdateEvent menuUpdateEvent = MenuUpdateEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);

            menuUpdateEvent.MaxPoints = gameSettings.maxPoints.Variable;
            menuUpdateEvent.MaxHealth = gameSettings.maxHealth.Variable;

            menuUpdateEvent.Send();
        }
    }

    private void TriggerMenuUpdateEvent(BoltConnection connection)
    {
        if (BoltNetwork.IsRunning)
        {
            if (BoltNetwork.IsSinglePlayer || BoltNetwork.IsClient)
            {
                return;
            }
        }

        // Sent reliably and in order to the new connection only.
        MenuUpdateEvent menuUpdateEvent = MenuUpdateEvent.Create(connection, ReliabilityModes.ReliableOrdered);

        menuUpdateEvent.MaxPoints = gameSettings.maxPoints.Variable;
        menuUpdateEvent.MaxHealth = gameSettings.maxHealth.Variable;

        menuUpdateEvent.Send();
    }
}
