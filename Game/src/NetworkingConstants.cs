/// <summary>
/// Holds shared networking strings and two enums that classify messages by kind and by the
/// operation they request.
/// </summary>
public static class NetworkingConstants
{
    public const string SERVER_SPECIAL_CHAR = "%";

    public const string DEFAULT_CLIENT_NAME = "Guest";

    /// <summary>
    /// Members get implicit values from 0 in declaration order, so inserting or reordering shifts
    /// every later value.
    /// </summary>
    public enum MESSAGE_TYPES
    {
        ChatMessage,
        ChatMessages,
        LobbyMessage,
        GameMessage,
    }

    public enum NETWORK_FUNCTIONS
    {
        /// <summary>
        /// NULL is value 0, the enum's default, so an unset NETWORK_FUNCTIONS field reads as NULL.
        /// </summary>
        NULL,
        START_GAME,
        SEND_NAME_CODE,
        SEND_GAME_CODE,
        UPDATE_PLAYER_ID,
        LOBBY_CREATED,
        SEND_GAME_SETTINGS,
        UPDATE_LOBBY_STATE,
        UPDATE_GAME_SETTINGS,
        RECEIVE_GAME_SETTINGS,
        SEND_CONNECTION_INFO,
        MOVE_PLAYER,
        ADD_UNIT,
        EDIT_UNIT,
        REMOVE_UNIT,
        ADD_TEAM,
        REMOVE_TEAM,
        LOCK_TEAM,
        LOCK_TEAMS,
        UNLOCK_TEAM,
        UNLOCK_TEAMS,
        READY,
        UNREADY,
        SEND_PLAYER_COUNT,
        SEND_LOBBY_GAMES,
        SEND_PASSWORD,
        JOIN_GAME,
        SUCCESS,
        SEND_FRESH_GAME_STATE,
        FILE_SEND,
        ERROR,
        ADD_BOT,
        REMOVE_BOT,
        SET_BOT_DIFFICULTY,
        UPLOAD_GAME_TYPE,
        REQUEST_GAME_TYPE,
        GAME_TYPE
    }
}
