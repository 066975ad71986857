using MoonSharp.Interpreter;

// The script's read-only view of a battle, handed to guest functions as userdata. Only public
// members are seen by scripts; the hexes it answers are copies.
public class BattleLua
{
    internal readonly LuaHost Host;
    internal readonly BattleSerializable Battle;
    // The map the tiles are on: the simulation's while an ability is cast, else the screen's grid.
    internal BattleMap Map;

    public BattleLua(LuaHost host, BattleSerializable bs)
    {
        Host = host;
        Battle = bs;
        Map = AbilityInstance.ViewMap();
    }

    public HexCoordinates Hex(int x, int z)
    {
        return new HexCoordinates(x, z);
    }

    public int Distance(HexCoordinates a, HexCoordinates b)
    {
        if (a == null || b == null)
            throw new ScriptRuntimeException("Distance: two hexes");
        return HexCoordinates.DistanceBetweenTwoCoordinates(a, b);
    }

    public bool OnMap(HexCoordinates tile)
    {
        return AbilityInstance.OnMap(Map, tile);
    }

    // A tile of the map no living unit stands on.
    public bool IsFree(HexCoordinates tile)
    {
        return tile != null && AbilityInstance.Free(Battle, Map, tile);
    }

    // The health of the living unit on the tile; 0 when there is none.
    public float Health(HexCoordinates tile)
    {
        float health = 0f;
        if (tile != null)
            foreach (BattleUnitSerializable unit in AbilityInstance.UnitsOn(Battle, tile))
                health += unit.health;
        return health;
    }

    // The tiles of the map from minRange to maxRange tiles from centre, in row order.
    public Table Tiles(HexCoordinates centre, int minRange, int maxRange)
    {
        System.Collections.Generic.List<HexCoordinates> tiles = new System.Collections.Generic.List<HexCoordinates>();
        if (centre != null)
            foreach (HexCoordinates tile in AbilityUtility.GetAoeCoords(Battle, centre, 360, System.Math.Min(maxRange, 32), DirectionUtility.sideHexagonDirections.northEast, minRange, 99, false))
                if (OnMap(tile))
                    tiles.Add(tile);
        return LuaApi.HexTable(Host.Script, tiles);
    }
}
