using System;

/// <summary>A map object that travels: the line it has covered so far and the way it moves.</summary>
[Serializable]
public class AbilityProjectileSerializable : AbilityObjectSerializable
{
	public MoveDirection lineTraversed = new MoveDirection();
	public MoveDirection moveDirection = new MoveDirection();
}
