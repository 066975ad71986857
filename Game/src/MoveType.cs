/// <summary>
/// How an entity travels: the adjustments name LINEAR, INSTANT, FORCE (pushed, eased) and FALL,
/// the Translator Linear, Instant and Smooth; each Translator name is an alias of the adjustment
/// value it plays.
/// </summary>
public enum MoveType
{
	LINEAR = 0,
	Linear = LINEAR,
	INSTANT = 1,
	Instant = INSTANT,
	FORCE = 2,
	Smooth = FORCE,
	FALL = 3,
}
