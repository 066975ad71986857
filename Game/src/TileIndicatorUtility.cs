/// <summary>
/// Kinds of tiles an adjustment touches. The adjustments spell movement and damage in capitals,
/// the tile look in lower case; those are aliases of one value.
/// </summary>
public static class TileIndicatorUtility
{
	public enum tileIndicatorType
	{
		MOVEMENT = 0,
		move = MOVEMENT,
		DAMAGE = 1,
		damage = DAMAGE,
		heal = 2,
		wall = 3,
		PROJECTILE = 4,
		TURNING = 5,
		LAUNCH = 6,
	}
}
