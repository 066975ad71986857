/// <summary>How a bot acts on a battle: the requests a player could make.</summary>
public interface IBattleBotHands
{
	void Deploy(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing);

	void Premove(int unitId, Move move);

	void CancelPremove(int unitId);
}
