/// <summary>
/// Each value's position indexes a row in the language text files, so inserting, removing or
/// reordering a name would shift every later index and show the wrong text in every language. New
/// keys go only after lobby_ui_joindiscordfooter. NOT_DEFINED holds index zero, so a key left at
/// its default value maps to it and not to a real line. Spelling in names such as
/// network_regionselect_southameraica and network_regionselect_soutkorea must stay as it is, since
/// code and data refer to these exact names and renaming a member breaks them. The numbered connect
/// and disconnect messages come in runs of ten; adding an eleventh belongs at the end of the enum
/// rather than beside the others. Keys are grouped by screen only by where they were appended, so
/// later entries of a group can sit far from the first ones, as with ingamemenu_retryidtip and
/// ingamemenu_exittolobby, which come after the menu keys.
/// </summary>
public enum LocalizationKey {
    //DON'T ALTER ANY EXISTING ORDER OF THIS FILE - YOU CANT THINK OF THE POSSIBLE, EXISTING LANGUAGES OVERRIDES IT PRODUCES!!!!

    // TL;DR - You can only ever add new entries at the END of THIS list
    // **********************************************************
    // 
    // This enum represents every single line of text in the game which needs to be able to be 
    // localized. You can only append new values to the end of this enum! Never change the value 
    // of these enums, or rearrange text in the languages .csv text files. Exceptions
    // can only be made by the developers. If there is text in the game which isnt in this enum,
    // please find out why and make changes if needed.
    //
    // *********************************************************
    NOT_DEFINED,
    menu_languageselect,
    menu_languagelabel,
    
    pickupText_AirStrike,
    pickupText_Cluster,
    pickupText_Controlled,
    pickupText_OrbitalStrike,
    pickupText_RapidMissiles,
    pickupText_Grenades,
    pickupText_SeekingMissiles,
    pickupText_Explosive,
    pickupText_GigaVolt,
    pickupText_Laser,
    pickupText_Piercing,
    pickupText_Plasma,
    pickupText_Scatter,
    pickupText_SuperSpeed,
    pickupText_Shotgun,
    pickupText_IonCannon,
    pickupText_Krokogator,
    pickupText_HyperBeam,
    pickupText_BHG,
    pickupText_Fragmenting,
    pickupText_Minigun,
    pickupText_Shield,

    ingamemenu_playonline,
    ingamemenu_backtolocal,
    ingamemenu_joinviaid,
    ingamemenu_quickjoin,
    ingamemenu_hostgame,

    lobby_onlinelever_question,

    ingamemenu_enterid,
    ingamemenu_enteriderror,
    
    ingamemenu_hostservertip, 

    ingamemenu_stopsearchtip,

    lobby_ui_readyup,
    lobby_ui_changecolor,
    lobby_ui_ready,
    lobby_ui_servermenu,
    lobby_ui_addbot,
    lobby_ui_removebot,

    onlinelobby_ui_copied,
    onlinelobby_ui_id,
    onlinelobby_ui_region,

    ingame_rumbleOn,
    ingame_rumbleOff,

    misc_yes,
    misc_no,
    misc_server,
    misc_client,
    misc_singleplayer,
    initbolt_ui_creatingserver,

    initbolt_ui_searchinggame,
    initbolt_ui_findinggameid,
    initbolt_ui_enterid,

    initbolt_ui_gohome,

    initbolt_ui_preparequickjoin,
    initbolt_ui_connectingtogame,

    initbolt_ui_hostmigration,
    initbolt_ui_resumeafterhostmigration,
    initbolt_ui_hostleftthegame,

    initbolt_ui_connectionfailed,

    initbolt_ui_expandingsearch,
    initbolt_ui_waitingtojoingame,

    network_waittojoin_title,

    menu_common_select,
    menu_common_navigate,
    menu_common_back,
    menu_common_on,
    menu_common_off,
    menu_common_none,
    menu_common_low,
    menu_common_medium,
    menu_common_high,
    menu_rumble_title,

    menu_main_resume,
    menu_main_gameOptions,
    menu_main_options,
    menu_main_kickmute,
    menu_main_exit,
    menu_gameoptions_maxPoints,
    menu_gameoptions_maxhealth,
    menu_gameoptions_screenshake,
    menu_options_mastervolume,
    menu_options_musicvolume,
    menu_options_sfxvolume,
    menu_options_resolution,
    menu_options_antialiasing,
    menu_options_vsync,
    menu_options_shadows,
    menu_options_ambientocclusion,
    menu_options_bloom,
    menu_options_softparticles,
    menu_options_fullscreen,
    menu_kickmute_title,
    menu_kickmute_kick,
    menu_kickmute_mute,
    menu_kickmute_unmute,
    menu_exit_lobby,
    menu_exit_desktop,

    ingamemenu_retryidtip,
    ingamemenu_exittolobby,

    network_waittojoin_health,
    network_waittojoin_player,
    network_waittojoin_score,

    network_newplayerconnected_message01,
    network_newplayerconnected_message02,
    network_newplayerconnected_message03,
    network_newplayerconnected_message04,
    network_newplayerconnected_message05,
    network_newplayerconnected_message06,
    network_newplayerconnected_message07,
    network_newplayerconnected_message08,
    network_newplayerconnected_message09,
    network_newplayerconnected_message10,

    network_playerdisconnected_message01,
    network_playerdisconnected_message02,
    network_playerdisconnected_message03,
    network_playerdisconnected_message04,
    network_playerdisconnected_message05,
    network_playerdisconnected_message06,
    network_playerdisconnected_message07,
    network_playerdisconnected_message08,
    network_playerdisconnected_message09,
    network_playerdisconnected_message10,

    network_status_nointernet,
    network_status_connectionissues,

    network_error_disconnected,
    network_error_kicked,
    network_error_connectiontoserverlost,
    network_error_kickedbyserverforced,
    network_error_kickedbyservertimeout,
    network_error_friendjoin,
    network_error_unabletojoinfriend,

    initbolt_ui_timedout,
    
    //controllable texts
    controls_move,
    controls_aim,
    controls_changecolor,
    controls_firebarrel,
    controls_fireaddon,
    controls_readyup,
    controls_honk,
    controls_emote,
    controls_rumble,
    
    controls_setting_assigncontroller,

    misc_pressanykey,
    misc_loading,

    network_regionselect_asia,
    network_regionselect_australia,
    network_regionselect_canada,
    network_regionselect_chinesemainland,
    network_regionselect_europe,
    network_regionselect_india,
    network_regionselect_japan,
    network_regionselect_russia,
    network_regionselect_russiaeast,
    network_regionselect_southameraica,
    network_regionselect_soutkorea,
    network_regionselect_usaeast,
    network_regionselect_usawest,
    network_regionselect_title,

    error_controller_disconnected,
    error_controllerDisconnectMessage,

    lobby_ui_joindiscord,
    lobby_ui_joindiscordfooter
}
