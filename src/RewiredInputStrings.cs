/// <summary>
/// Holds, as static strings, the action, category and controller-map names passed to Rewired,
/// grouped in regions by action group. Rewired resolves actions and categories by name, so each
/// value must match the name in the input configuration exactly, including case. A misspelled value
/// would not match any configured action.
/// </summary>
public class RewiredInputStrings 
{

    #region MenuGroupActions
    /// <summary>
    /// Each name carries a prefix for its group, such as menu_, tank_ or lobby_, matching the
    /// region it sits in.
    /// </summary>
    public static string menuHorizontal = "menu_Horizontal";
    public static string menuVertical = "menu_Vertical";

    public static string menuUp = "menu_Up";
    public static string menuDown = "menu_Down";
    public static string menuLeft = "menu_Left";
    public static string menuRight = "menu_Right";

    public static string menuBack = "menu_Back";
    public static string menuClose = "menu_Close";
    public static string menuSelect = "menu_Select";
    public static string menuToggleRumble = "menu_ToggleRumble";
    #endregion

    #region TankGroupActions
    public static string tankMoveHorizontal = "tank_MoveHorizontal";
    public static string tankMoveVertical = "tank_MoveVertical";
    public static string tankAimHorizontal = "tank_AimHorizontal";
    public static string tankAimVertical = "tank_AimVertical";
    public static string tankShootBarrel = "tank_ShootBarrel";
    public static string tankShootAddon = "tank_ShootAddon";
    public static string tankHonk = "tank_Honk";
    #endregion

    #region LobbyGroupActions
    public static string lobbyChangeColorLeft = "lobby_ChangeColorLeft";
    public static string lobbyChangeColorRight = "lobby_ChangeColorRight";
    public static string lobbyReadyUp = "lobby_ReadyUp";
    public static string lobbyJoin = "lobby_Join";
    public static string lobbyLeave = "lobby_Leave";
    public static string lobbyAddBot = "lobby_AddBot";
    public static string lobbyRemoveBot = "lobby_RemoveBot";
    public static string lobbyServerMenu = "lobby_ServerMenu";
    #endregion

    #region DpadGroupActions
    /// <summary>
    /// This region holds the debug_-prefixed actions, including the debug camera opener as well as
    /// the d-pad entries.
    /// </summary>
    public static string debugActionBottom1 = "debug_ActionBottomRow1";
    public static string debugActionBottom2 = "debug_ActionBottomRow2";
    public static string debugDPadDown = "debug_DPadDown";
    public static string debugDPadUp = "debug_DPadUp";
    public static string debugDebugCameraOpen = "debug_DebugCameraOpen";
    #endregion

    #region ChatGroupActions
    /// <summary>
    /// Chat actions split into an emote subgroup (chat_emo_) and a text subgroup (chat_text_).
    /// </summary>
    public static string chatEmoToggle = "chat_emo_Toggle";
    public static string chatEmoHorizontal = "chat_emo_Horizontal";
    public static string chatEmoVertical = "chat_emo_Vertical";
    public static string chatTextFinish = "chat_text_Finish";
    public static string chatTextQuit = "chat_text_Quit";
    #endregion

    #region GeneralActions
    public static string generalStartChat = "general_StartChat";
    public static string generalOpenMenu = "general_OpenMenu";
    public static string generalAction = "general_Action";
    public static string generalShowScore = "general_ShowScore";
    #endregion

    #region OnlineCalloutActions
    public static string onlineCancel = "online_Cancel";
    public static string onlineAction = "online_Action";
    #endregion

    #region ActionCategories
    /// <summary>
    /// Category names, not actions. They match action categories in the Rewired configuration.
    /// </summary>
    public static string categoryDefault = "Default";
    public static string categoryMenu = "Menu";
    public static string categoryTank = "Tank";
    public static string categoryLobby = "Lobby";
    #endregion

    #region ControllerMaps
    /// <summary>
    /// Full type name of Rewired's joystick map class, for code that identifies controller maps by
    /// type name.
    /// </summary>
    public static string joystickMap = "Rewired.JoystickMap";
    #endregion
}
