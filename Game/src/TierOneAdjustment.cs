using System;
using System.Collections.Generic;

/// <summary>A move, a turn or a map object change: the part of a mini event that is animated first.</summary>
public class TierOneAdjustment : Adjustment
{
	/// <summary>Map objects made, with the tile each appears on.</summary>
	public List<Tuple<HexCoordinates, AbilityObjectSerializable>> newObjects = new List<Tuple<HexCoordinates, AbilityObjectSerializable>>();
	public TileAdjustment tileAdjustment = new TileAdjustment();
	/// <summary>The facing the entity ends with; null when it keeps its own.</summary>
	public DirectionUtility.sideHexagonDirections? tileFacing;
}
