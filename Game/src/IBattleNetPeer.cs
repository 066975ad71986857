/// <summary>
/// What a networked client's simulation asks of the network side (SaltGameClientPeer).
/// </summary>
public interface IBattleNetPeer
{
	/// <summary>The turn of the latest server message; -1 before any.</summary>
	int LatestServerTurn { get; }

	/// <summary>Applies the cached server messages of turns fromTurn to toTurn, at the start of toTurn.</summary>
	void ReplayServerMessages(int fromTurn, int toTurn);

	/// <summary>Takes over the server's activation of the turn for the unit; false when there is none for it.</summary>
	bool ApplyServerActivation(int turn, BattleUnitSerializable bus);

	/// <summary>True when the unit's turn must wait for the server's activation.</summary>
	bool ShouldAwaitServer(int turn, BattleUnitSerializable bus);

	void OnLocalActivation(TurnActivation activation);

	void OnRoundStarted(int firstTurn);

	void OnRolledBack();
}
