/// <summary>
/// One unit's activation as the simulation ran it: the move used, its health before, whether it
/// was stunned or a ghost, and a summary of every unit afterwards ("id:health:x:z:facing;...",
/// invariant culture) that the server and the clients compare.
/// </summary>
public class TurnActivation
{
	public int unitId;
	public int turn;
	public Move premove;
	public float healthBefore;
	public bool stunned;
	public bool ghost;
	public string syncSummary;
	/// <summary>Set once compared with the server's activation.</summary>
	public bool verified;
}
