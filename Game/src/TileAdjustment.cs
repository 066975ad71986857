/// <summary>
/// How an entity travels in a mini event: actualMovement for its own moves (LINEAR, INSTANT,
/// FALL), force when it is pushed (FORCE); both are offsets from where it stands.
/// </summary>
public class TileAdjustment
{
	public MoveType moveType;
	public MoveDirection actualMovement = new MoveDirection();
	public MoveDirection force = new MoveDirection();
}
