/// <summary>The six neighbours of a hex cell, in HexTerrain's side order.</summary>
public enum HexDirection
{
    NE,
    E,
    SE,
    SW,
    W,
    NW
}
