/// <summary>
/// Teams. The unassigned team and the spectators are spelled several ways in the files; each
/// spelling is an alias of one value. The playable teams' names are what the lobby shows and parses.
/// </summary>
public static class TeamUtility
{
    public enum TeamType
    {
        None = 0,
        NONE = None,
        UNASSIGNED = None,
        SPECTATOR = 1,
        Spectator = SPECTATOR,
        RED = 2,
        ORANGE = 3,
        YELLOW = 4,
        GREEN = 5,
        BLUE = 6,
        VIOLET = 7,
        DARK = 8,
        WHITE = 9,
    }
}
