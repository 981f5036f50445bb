/// <summary>
/// Seven reasons a session connection can end, numbered 0 to 6 in order.
/// </summary>
public enum DisconnectReason {

	KICKED_BY_HOST,

	PLAYER_CONNECTION_TIMEOUT,
	
	CONNECTION_REFUSED_BLACKLISTED,

	LOST_CONNECTION_TO_SERVER,

	DIFFERENT_GAMEVERSION,

	PLAYER_QUIT_SESSION,

	SERVER_SHUTDOWN,
}
