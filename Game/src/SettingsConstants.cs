/// <summary>
/// Limits that settings, maps and lobbies are checked against.
/// </summary>
public static class SettingsConstants
{
    /// <summary>Players in one game, spectators and bots included. Four unit ids per player must fit
    /// in a byte.</summary>
    public const int MAX_PLAYERS = 32;
    /// <summary>The playable teams of a lobby.</summary>
    public const int MAX_TEAMS = 8;
    public const int MAX_UNITS_PER_PLAYER = 4;
    /// <summary>Width and length of a map in tiles.</summary>
    public const int MAX_MAP_SIZE = 40;
    /// <summary>Highest tile level of a map.</summary>
    public const int MAX_MAP_HEIGHT = 20;
    /// <summary>gameSpeed 5 plays at normal speed.</summary>
    public const float MIN_GAME_SPEED = 0.5f;
    public const float MAX_GAME_SPEED = 20f;
}
