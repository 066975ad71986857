using System;

/// <summary>
/// A unit's order: which action, pointed where. Moves travel in GameMessage.contents2 and compare
/// by value.
/// </summary>
[Serializable]
public class Move : TyrantSerializable
{
	public BattleUnitSerializable.UnitAction action;
	public MoveDirection moveDirection = new MoveDirection();

	public Move()
	{
	}

	public Move(BattleUnitSerializable.UnitAction action, MoveDirection moveDirection)
	{
		this.action = action;
		this.moveDirection = moveDirection;
	}

	/// <summary>A ghost's glide from one tile to the next, facing the way it goes.</summary>
	public static Move GhostStep(HexCoordinates from, HexCoordinates to)
	{
		var facing = DirectionUtility.GetDirectionBetweenTwoVectors(HexCoordinates.ToWorldPosition(new HexCoordinates(from.X, from.Z)),
			HexCoordinates.ToWorldPosition(new HexCoordinates(to.X, to.Z)));
		return new Move(BattleUnitSerializable.UnitAction.move, new MoveDirection((sbyte)(to.X - from.X), (sbyte)(to.Z - from.Z), facing));
	}

	/// <summary>True for a ghost's step; false for null.</summary>
	public static bool IsGhostMove(Move move)
	{
		return move != null && move.action == BattleUnitSerializable.UnitAction.move;
	}

	/// <summary>The tile a ghost standing on tile reaches with this step.</summary>
	public HexCoordinates GhostStepFrom(HexCoordinates tile)
	{
		return moveDirection == null ? new HexCoordinates(tile.X, tile.Z) : moveDirection.newHexCoordinates(tile);
	}

	/// <summary>A deep copy; null for null.</summary>
	public static Move CopyOf(Move move)
	{
		if (move == null)
		{
			return null;
		}
		MoveDirection direction = move.moveDirection == null ? null
			: new MoveDirection(move.moveDirection.dx, move.moveDirection.dz, move.moveDirection.endTileFacing);
		return new Move(move.action, direction);
	}

	/// <summary>Equal by value; two nulls are the same.</summary>
	public static bool Same(Move a, Move b)
	{
		if (a == null || b == null)
		{
			return a == null && b == null;
		}
		return a.Equals(b);
	}

	public static string Describe(Move move)
	{
		return move == null ? "none" : move.ToString();
	}

	public override bool Equals(object obj)
	{
		Move other = obj as Move;
		if (other == null || other.action != action)
		{
			return false;
		}
		if (moveDirection == null || other.moveDirection == null)
		{
			return moveDirection == null && other.moveDirection == null;
		}
		return moveDirection.SameAs(other.moveDirection);
	}

	public override int GetHashCode()
	{
		int hash = (int)action;
		if (moveDirection != null)
		{
			hash = hash * 31 + moveDirection.dx;
			hash = hash * 31 + moveDirection.dz;
			hash = hash * 31 + (int)moveDirection.endTileFacing;
		}
		return hash;
	}

	public override string ToString()
	{
		return action + " " + (moveDirection == null ? "nowhere" : moveDirection.ToString());
	}
}
