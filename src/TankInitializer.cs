using static ProtocolTokens;
using UnityEngine;

/// <summary>
/// Handles all of the initialization logic across different events that need to be called in order to spawn in our tank
/// We use Attached() to get the token send by the host, and ControlGained() to initialize the tank/input logic
/// </summary>
public class TankInitializer : Bolt.EntityBehaviour<ITankState>
{
    [SerializeField]
    private TankPropertiesList tankList;

    private TankBehaviour tankBehaviour;
    private TankShooting tankShooting;
    private TankEditorInitializer editorInitializer;

    #region Custom Callbacks

    /// <summary>
    /// The key is read from this tank's own properties, keeping the attach token in step with its
    /// current colour.
    /// </summary>
    public void UpdateAttachTokenColorIndex(TankPropertiesContent tank)
    {
        TankSettings settings = entity.AttachToken as TankSettings;
        if (settings != null)
        {
            settings.colorKey = tankBehaviour.TankProperties.ColorKey;
        }
    }

    #endregion

    public override void Attached()
    {
        // Cache important components
        tankBehaviour = GetComponent<TankBehaviour>();
		tankShooting = GetComponent<TankShooting>();
        editorInitializer = GetComponent<TankEditorInitializer>();

        // Define default values if we are host and we didn't receive any token
        Players playerType;
        // The nickname stays empty unless a token supplies one.
        string nickname = "";
        int spawnOrder;
        string colorKey = ColorMenu.undefinedColorKey;

        if (entity.AttachToken == null)
        {
            // is host, doesn't have a control token
            playerType = TankPropertiesList.GetAvailablePlayerSlot();
            // Spawn order is the count before this tank is added, so the third tank gets 2, since
            // AddTank runs at the end.
            spawnOrder = tankList.Variable.Count;

            // Prepare to load the color that was used last game as the host
            if (ColorMenu.Instance.ColorAvailable(ColorMenu.localPlayerColorKey))
            {
                colorKey = ColorMenu.localPlayerColorKey;
            }
        }
        else
        {
            // is client, we should receive a control token
            TankSettings settings = (TankSettings)entity.AttachToken;

            // The slot comes straight from the token's player ID, with no availability check.
            playerType = (Players)settings.playerID;
            nickname = settings.nickname;
            spawnOrder = settings.spawningOrder;
            colorKey = settings.colorKey;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
        {
            Debug.Log("<color=yellow> Attached running in TankInitializer </color>" + playerType);
        }

        // Call initialize methods on necessary prefabs
        tankBehaviour.Player = playerType;
        tankBehaviour.SetSpawningOrder(spawnOrder);
        tankBehaviour.InitializeTankProperties(colorKey);
        tankBehaviour.TankProperties.Nickname = nickname;
        tankBehaviour.Initialize();
        tankShooting.Initialize();

        editorInitializer.InitializeAll();
        GetComponent<TankTeleportEffectManager>().Initialize(tankBehaviour.TankProperties);

        // Define default input
        TankInput tankInput = GetComponent<TankInput>();
        // Every tank starts with online input; ControlGained swaps the strategy on the side that
        // gains control.
        tankInput.SetNewInputStrategy(new OnlinePlayerInput());
        tankInput.PlayerType = PlayerType.ONLINE;
        tankInput.Owner = playerType;
        tankInput.Initialize();

        //Important to call the fullreset before the tank is added to the list, cause the list could set the tank color again after the value has been set
        tankBehaviour.FullReset();

        tankList.AddTank(tankBehaviour.TankProperties);

        // Adding callback to update color token for pause menu
        tankBehaviour.TankProperties.OnColorKeyChanged += UpdateAttachTokenColorIndex;
    }

    /// <summary>
    /// We use this callback to check the PlayerType send by the server (which will be either CLIENT or AI), then add a TankInput with the corresponding input strategy
    /// </summary>
    public override void ControlGained()
    {
        TankControlGainedToken token = (TankControlGainedToken)entity.ControlGainedToken;
		TankInput ownerTankInput = GetComponent<TankInput>();
        // Player types other than LOCAL and AI keep the online strategy set in Attached.
        ownerTankInput.PlayerType = (PlayerType)token.playerType;

        switch (ownerTankInput.PlayerType)
        {
            case PlayerType.LOCAL:
                ownerTankInput.RewiredPlayer = InputManager.GetRewiredPlayer();
                ownerTankInput.SetNewInputStrategy(new LocalPlayerInput());
                tankList.AddLocalTank(tankBehaviour.TankProperties);

                // Only local tanks save their colour choice.
                ColorMenu.Instance.SaveColorData(tankBehaviour.TankProperties.Player, tankBehaviour.TankProperties.ColorKey);

                break;

            case PlayerType.AI:
                ownerTankInput.SetNewInputStrategy(new NPCTank_Input());
                tankList.AddNPCTank(tankBehaviour.TankProperties);
                break;
        }

        // Reset runs again because the input strategy and the list membership have just changed.
        tankBehaviour.FullReset();
    }

    /// <summary>
    /// We use this callback to remove the tank reference in the tank list and unsubscribe from color changes
    /// </summary>
    public override void Detached()
    {
        // Undoes both the list entry and the colour-key subscription made in Attached.
        tankList.RemoveTank(tankBehaviour.TankProperties);
        tankBehaviour.TankProperties.OnColorKeyChanged -= UpdateAttachTokenColorIndex;
    }
}
