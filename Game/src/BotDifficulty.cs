/// <summary>
/// Bot strength. The values run 0..n-1 without gaps (the lobby cycles through them) and the names,
/// in lower case, are the chat words of the /bot command.
/// </summary>
public enum BotDifficulty
{
    EASY = 0,
    NORMAL = 1,
    HARD = 2,
}
