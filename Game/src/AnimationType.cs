/// <summary>
/// A unit's or object's animation. The names are the animator state names; the *_END poses get
/// "END" added (BattleUnitManager.FreezeAnimationPose), the cast and attack ends likewise.
/// </summary>
public enum AnimationType
{
	STANDING_END = 0,
	WALK,
	STAND_UP,
	DEATH,
	ATTACK1,
	ATTACK2,
	ATTACK3,
	ATTACK4,
	CAST1,
	CAST2,
	CAST3,
	CAST4,
	CHANNELING_END,
	HOVERING_END,
	KNEELING_END,
	MOVING_END,
	POSING_END,
	SLEEPING_END,
	STUNNED_END,
	chryssalize,
	flickStab,
}
