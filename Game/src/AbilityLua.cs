using System.Collections.Generic;
using MoonSharp.Interpreter;

// The script's view of one ability, handed to guest functions as userdata; battle may be null.
// Only public members are seen by scripts. While the ability is cast (LuaAbility.Execute) it also
// makes the script's changes to the battle, through BattleRules, into the cast's mini events;
// outside a cast those calls are refused.
public class AbilityLua
{
    internal readonly BattleLua Battle;
    internal readonly AbilityInstance Ability;
    // Set only while the ability is cast.
    internal BattleSimulation Sim;
    internal List<MiniEvent> Events;
    internal Move Move;

    public AbilityLua(BattleLua battle, AbilityInstance ai)
    {
        Battle = battle;
        Ability = ai;
    }

    // The caster's tile.
    public HexCoordinates Tile
    {
        get { return Ability.parent == null ? null : Ability.Origin; }
    }

    // The tile the cast (or the running channel) is aimed at; null when there is none.
    public HexCoordinates Target
    {
        get
        {
            Move move = Move ?? Ability.channelMove;
            return move == null || move.moveDirection == null || Ability.parent == null ? null : Ability.Target(move);
        }
    }

    public int MinRange { get { return Ability.minRange; } }
    public int MaxRange { get { return Ability.maxRange; } }
    public int ChannelTurns { get { return Ability.ChannelTurns; } }
    public bool Channelling { get { return Ability.channelMove != null; } }

    // The way back from the channel's target to the caster, which faces the other way (toward the
    // target); null when not channelling.
    public MoveDirection FromTarget()
    {
        Move move = Ability.channelMove;
        return move == null || move.moveDirection == null ? null
            : new MoveDirection((sbyte)-move.moveDirection.dx, (sbyte)-move.moveDirection.dz, move.moveDirection.endTileFacing);
    }

    BattleSerializable Cast(string what)
    {
        if (Sim == null)
            throw new ScriptRuntimeException(what + ": only while the ability is cast");
        return Sim.battleData;
    }

    // A map object of the ability, driven by the object script of that module, on a tile of the map
    // with that many turns left.
    public void Drop(HexCoordinates tile, string module, int turns)
    {
        BattleSerializable bs = Cast("Drop");
        LuaAbility scripted = Ability as LuaAbility;
        var dropped = new LuaObject();
        dropped.scriptName = GameCommons.Lua.LuaSandbox.ModulePath(module);
        dropped.gameType = scripted != null ? scripted.gameType : null;
        dropped.timer = turns;
        if (tile == null || !AbilityInstance.OnMap(Sim, tile) || dropped.Script == null)
            throw new ScriptRuntimeException("Drop: no tile or no object script " + module);
        Ability.Animate(AbilityInstance.First(Events));
        BattleRules.AddObject(bs, Ability.parent, Ability.id, tile, AbilityInstance.First(Events), dropped);
    }

    List<AbilityObjectSerializable> Objects(BattleSerializable bs)
    {
        var objects = new List<AbilityObjectSerializable>();
        foreach (int id in Ability.parent.mapObjects)
        {
            AbilityObjectSerializable aos;
            if (bs.battleObjects.TryGetValue(id, out aos) && aos.abilityType == Ability.id)
                objects.Add(aos);
        }
        return objects;
    }

    // Each of the ability's map objects acts (a meteor falls): one turn fewer left. Answers the
    // fewest turns left, or -1 when it has none.
    public int Fall()
    {
        BattleSerializable bs = Cast("Fall");
        int fewest = -1;
        foreach (AbilityObjectSerializable aos in Objects(bs))
        {
            AbilityInstance.Adjust<ObjectUpdateAdjustment>(AbilityInstance.First(Events), aos);
            aos.timer = System.Math.Max(0, aos.timer - 1);
            fewest = fewest < 0 ? aos.timer : System.Math.Min(fewest, aos.timer);
        }
        return fewest;
    }

    // The ability's map objects go away.
    public void Clear()
    {
        BattleSerializable bs = Cast("Clear");
        foreach (AbilityObjectSerializable aos in Objects(bs))
            BattleRules.RemoveObject(bs, aos, AbilityInstance.First(Events));
    }

    // The caster appears on a free tile of the map (its own included), with the cast's facing, in a
    // mini event of its own; false when the tile isn't free.
    public bool Warp(HexCoordinates tile)
    {
        BattleSerializable bs = Cast("Warp");
        if (tile == null || (!tile.Equals(Ability.Origin) && !AbilityInstance.Free(bs, Sim.map, tile)))
            return false;
        MiniEvent appear = AbilityInstance.Next(Events);
        NextTurnAdjustment adjustment = AbilityInstance.Adjust<NextTurnAdjustment>(appear, Ability.parent);
        adjustment.abilitySpot = (BattleUnitSerializable.UnitAction)Ability.abilityPos;
        AbilityInstance.Mark(adjustment, TileIndicatorUtility.tileIndicatorType.MOVEMENT, tile);
        BattleRules.MoveEntity(bs, Ability.parent, new HexCoordinates(tile.X, tile.Z), MoveType.INSTANT, appear);
        Move move = Move ?? Ability.channelMove;
        if (move != null && move.moveDirection != null)
            BattleRules.Face(Ability.parent, move.moveDirection.endTileFacing, appear);
        return true;
    }

    // The living units on the tile take that damage from the caster (negative heals).
    public void Damage(HexCoordinates tile, float amount)
    {
        BattleSerializable bs = Cast("Damage");
        if (float.IsNaN(amount) || float.IsInfinity(amount))
            throw new ScriptRuntimeException("Damage: not a number");
        if (tile == null)
            return;
        MiniEvent miniEvent = Events.Count > 0 ? Events[Events.Count - 1] : AbilityInstance.First(Events);
        foreach (BattleUnitSerializable unit in AbilityInstance.UnitsOn(bs, tile))
            BattleRules.Damage(bs, unit, amount, Ability.parent.unitId, miniEvent);
    }
}
