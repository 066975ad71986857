using System.Collections.Generic;

/// <summary>
/// The ground as the simulation sees it: the top tile of every column, keyed by column (the
/// coordinates' equality ignores height). Built from map data by the same rules HexGrid loads it
/// with, so the simulation and the view stand on one map.
/// </summary>
public class BattleMap
{
    public Dictionary<HexCoordinates, HexCoordinates> tiles = new Dictionary<HexCoordinates, HexCoordinates>();

    /// <summary>
    /// Entries are read in order: one out of bounds (beyond twice the maximum map size on either axis,
    /// or above the maximum height) is skipped, a negative height removes the column, and a later
    /// entry for a column replaces an earlier one.
    /// </summary>
    public static BattleMap FromCellData(HexCellDataList data)
    {
        var map = new BattleMap();
        if (data == null || data.hexCellDataList == null)
        {
            return map;
        }
        foreach (HexCellData cell in data.hexCellDataList)
        {
            if (cell == null || cell.coordinates == null || !HexCellDataList.WithinBounds(cell.coordinates))
            {
                continue;
            }
            HexCoordinates coord = cell.coordinates;
            if (coord.Height < 0)
            {
                map.tiles.Remove(coord);
                continue;
            }
            map.tiles.Remove(coord);
            map.tiles.Add(coord, new HexCoordinates(coord.X, coord.Z, coord.Height));
        }
        return map;
    }
}
