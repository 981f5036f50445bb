/*
 * Synchronizes tank color choices over Bolt by linking the local ColorMenu to network events. A
 * received ColorChangeEvent steps that player's color in the menu, and the resulting key is
 * broadcast to all clients as a ColorAssignEvent. Each receiver applies the key to that player's
 * tank. The server also broadcasts selections made for local player or NPC tanks.
 * HandleNewConnection replays every current selection to a single new peer. On clients, changes to
 * each tank's color key are routed into the menu.
 */
using Bolt;
using UnityEngine;

[RequireComponent(typeof(ColorMenu))]
public class Network_ColorMenu : Bolt.GlobalEventListener
{
    private ColorMenu colorMenu;

    [SerializeField] private TankPropertiesList tankList;

    private void Awake()
    {
        colorMenu = GetComponent<ColorMenu>();
        colorMenu.OnNextColor += OnNextColorSelected;
        tankList.OnTankAdded += AddColorListener;
        tankList.OnTankRemoved += RemoveColorListener;
        // Clients subscribe to tanks already in the list and apply their current colors right
        // away, because OnTankAdded covers only tanks added later.
        if (BoltNetwork.IsClient)
        {
            foreach (TankPropertiesContent tank in tankList.Variable)
            {
                AddColorListener(tank);
                ChangeColor(tank);
            }
        }
    }

    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    private void AddColorListener(TankPropertiesContent tank)
    {
        tank.OnColorKeyChanged += ChangeColor;
    }

    private void RemoveColorListener(TankPropertiesContent tank)
    {
        tank.OnColorKeyChanged -= ChangeColor;
    }

    private void ChangeColor(TankPropertiesContent tank)
    {
        colorMenu.SetColor(tank);
    }

    private void OnDestroy()
    {
        colorMenu.OnNextColor -= OnNextColorSelected;
        tankList.OnTankAdded -= AddColorListener;
        tankList.OnTankRemoved -= RemoveColorListener;
        // Per-tank subscriptions are removed as well, so the tanks no longer hold delegates to
        // this component.
        foreach (TankPropertiesContent tank in tankList.Variable)
        {
            RemoveColorListener(tank);
        }
    }

    /// <summary>
    /// Use to send complete info to new connection
    /// </summary>
    public void HandleNewConnection(BoltConnection connection)
    {
        foreach (ColorMenu.SelecterData data in colorMenu.GetSelecterData().Values)
        {
            SendColorAssignEvent(connection, (int)data.Player, data.CurrentPaletteKey);
        }
    }

    public override void OnEvent(ColorChangeEvent evnt)
    {
        string colorKey = colorMenu.ChangeColor(evnt.Player, evnt.Direction);
        SendColorAssignEvent(GlobalTargets.AllClients, evnt.Player, colorKey);
    }

    private void SendColorAssignEvent(GlobalTargets target, int player, string colorKey)
    {
        // ReliableOrdered delivery means assignments arrive in the order they were sent. The last
        // key sent for a player is therefore the one applied.
        SendColorAssignEvent(ColorAssignEvent.Create(target, ReliabilityModes.ReliableOrdered), player, colorKey);
    }

    private void SendColorAssignEvent(BoltConnection target, int player, string colorKey)
    {
        SendColorAssignEvent(ColorAssignEvent.Create(target, ReliabilityModes.ReliableOrdered), player, colorKey);
    }

    private void SendColorAssignEvent(ColorAssignEvent evnt, int player, string colorKey)
    {        
        evnt.Player = player;
        evnt.Key = colorKey;
        evnt.Send();
    }

    public override void OnEvent(ColorAssignEvent evnt)
    {
        // The int player index is cast back to Players. If no tank is registered for that player
        // yet, the assignment is dropped and only logged.
        TankPropertiesContent tankOfPlayer = tankList.GetTank((Players)evnt.Player);
        if (tankOfPlayer != null)
        {
            colorMenu.ChangeColorFromEvent(evnt.Key, tankOfPlayer);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
            {
                Debug.LogWarning($"TankProperties of tank {(Players)evnt.Player} has not been set - ColorAssignEvent will not be executed");
            }
        }
    }

    private void OnNextColorSelected(ColorMenu.SelecterData selecterData)
    {
        // Only the server broadcasts here, and only for tanks that TankPropertiesList reports as a
        // local player or NPC tank.
        if (BoltNetwork.IsServer && TankPropertiesList.IsPlayerOrNpcLocalTank(selecterData.Player))
        {
            SendColorAssignEvent(GlobalTargets.AllClients, (int)selecterData.Player, selecterData.CurrentPaletteKey);
        }
    }
}
