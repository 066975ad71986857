using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ability and passive names, and the area rules abilities share.
/// </summary>
public static class AbilityUtility
{
	public enum AbilityEnum
	{
		BlinkStrike = 0,
		CinderHandFire,
		CinderHandPinch,
		EtherWarp,
		HeavyShot,
		LuaCasting_Etherwarp,
		PrismRay,
		Slam,
		/// <summary>The ultimate slot of a job without an ultimate.</summary>
		zeeNoUlt,
	}

	public enum PassiveEnum
	{
		Spatulamancer = 0,
	}

	/// <summary>
	/// The tiles of an area around centre: from minRange to radius tiles out, within arc degrees
	/// centred on facing (360 or more: all round; 0: straight ahead), in row order. With
	/// requireLineOfSight, a tile behind a unit or a map object (on the line from centre) is left
	/// out. The battle state carries no ground heights, so maxHeightDifference has nothing to bound.
	/// </summary>
	public static List<HexCoordinates> GetAoeCoords(BattleSerializable bs, HexCoordinates centre, int arc, int radius,
		DirectionUtility.sideHexagonDirections facing, int minRange, int maxHeightDifference, bool requireLineOfSight)
	{
		var tiles = new List<HexCoordinates>();
		Vector3 from = HexCoordinates.ToWorldPosition(new HexCoordinates(centre.X, centre.Z));
		for (int dx = -radius; dx <= radius; dx++)
		{
			for (int dz = Math.Max(-radius, -dx - radius); dz <= Math.Min(radius, -dx + radius); dz++)
			{
				var tile = new HexCoordinates(centre.X + dx, centre.Z + dz);
				int distance = HexCoordinates.DistanceBetweenTwoCoordinates(centre, tile);
				if (distance < minRange)
				{
					continue;
				}
				Vector3 to = HexCoordinates.ToWorldPosition(tile);
				float bearing = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
				if (distance > 0 && arc < 360 && DirectionUtility.AngleDifferenceTwo(bearing, (float)facing) > arc / 2f + 0.5f)
				{
					continue;
				}
				if (requireLineOfSight && Blocked(bs, centre, tile, distance))
				{
					continue;
				}
				tiles.Add(tile);
			}
		}
		return tiles;
	}

	/// <summary>True when a tile strictly between the two (on the hex line) holds a living unit or a map object.</summary>
	static bool Blocked(BattleSerializable bs, HexCoordinates a, HexCoordinates b, int distance)
	{
		for (int i = 1; i < distance; i++)
		{
			float t = (float)i / distance;
			float x = a.X + (b.X - a.X) * t + 1e-4f, z = a.Z + (b.Z - a.Z) * t + 1e-4f, y = -x - z;
			int rx = Mathf.RoundToInt(x), rz = Mathf.RoundToInt(z), ry = Mathf.RoundToInt(y);
			float ex = Math.Abs(rx - x), ez = Math.Abs(rz - z), ey = Math.Abs(ry - y);
			if (ex > ez && ex > ey)
			{
				rx = -ry - rz;
			}
			else if (ez > ey)
			{
				rz = -rx - ry;
			}
			var between = new HexCoordinates(rx, rz);
			if (bs.playerPositions.ContainsKey(between) || bs.objectPositions.ContainsKey(between))
			{
				return true;
			}
		}
		return false;
	}
}
