/// <summary>
/// Battle events of GameMessage. The client's request, the server's handling and the echo the
/// clients apply are spelled differently in the files; each group is one value under several names.
/// </summary>
public static class BattleConstants
{
    public enum BATTLE_EVENTS
    {
        /// <summary>A unit's move: the client's request, the server's case, the applied echo. A
        /// logged message without an event replays as a move.</summary>
        UNIT_ACTION = 0,
        NONE = UNIT_ACTION,
        PLAYERACTION = UNIT_ACTION,
        UNIT_MOVEMENT = UNIT_ACTION,

        DEPLOY_UNIT = 1,
        DEPLOY = DEPLOY_UNIT,
        UNIT_DEPLOYED = DEPLOY_UNIT,

        /// <summary>A cleared premove; a logged rejection replays as one.</summary>
        CLEAR_PREMOVE = 2,
        CANCEL_PREMOVE = CLEAR_PREMOVE,
        PREMOVE_CANCELLED = CLEAR_PREMOVE,
        QUEUE_ABILITY_REJECTED = CLEAR_PREMOVE,

        UNIT_ACTIVATED = 3,
        SERVER_ACTIVATION = UNIT_ACTIVATED,

        REQUEST_INVALID = 4,
        REQUEST_REJECTED = REQUEST_INVALID,

        UNIT_DIED = 5,
        UNIT_DEATH = UNIT_DIED,

        /// <summary>A death among the simulation's past events.</summary>
        DEATH = 6,
    }
}
