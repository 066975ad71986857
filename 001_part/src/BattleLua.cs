// The script's read-only view of a battle, handed to guest functions as userdata. Only public
// members are seen by scripts.
public class BattleLua
{
    internal readonly LuaHost Host;
    internal readonly BattleSerializable Battle;

    public BattleLua(LuaHost host, BattleSerializable bs)
    {
        Host = host;
        Battle = bs;
    }
}
