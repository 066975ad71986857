using System.Collections.Generic;

/// <summary>A change to one entity within a mini event, and the tiles it touches by kind.</summary>
public abstract class Adjustment
{
	public EntitySerializable parent;
	public Dictionary<TileIndicatorUtility.tileIndicatorType, List<HexCoordinates>> castTiles = new Dictionary<TileIndicatorUtility.tileIndicatorType, List<HexCoordinates>>();
}
