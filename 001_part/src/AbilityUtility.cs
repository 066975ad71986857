using System.Collections.Generic;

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
	/// centred on facing.
	/// </summary>
	public static List<HexCoordinates> GetAoeCoords(BattleSerializable bs, HexCoordinates centre, int arc, int radius,
		DirectionUtility.sideHexagonDirections facing, int minRange, int maxHeightDifference, bool requireLineOfSight)
	{
		throw new System.NotImplementedException("issue 6: area of effect tiles");
	}
}
