/// <summary>
/// The settings a battle simulation runs with besides the game's rules (MasterSettings gives them).
/// </summary>
public class SimulationSettings
{
	/// <summary>The shortest time a turn takes, in milliseconds at game speed 5.</summary>
	public float minimumTurnLength = 900f;
}
