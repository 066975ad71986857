// The script's view of one ability, handed to guest functions as userdata; battle may be null.
// Only public members are seen by scripts.
public class AbilityLua
{
    internal readonly BattleLua Battle;
    internal readonly AbilityInstance Ability;

    public AbilityLua(BattleLua battle, AbilityInstance ai)
    {
        Battle = battle;
        Ability = ai;
    }
}
