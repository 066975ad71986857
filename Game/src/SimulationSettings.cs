/// <summary>
/// The settings a battle simulation runs with besides the game's rules (MasterSettings gives them).
/// </summary>
public class SimulationSettings
{
	/// <summary>The shortest time a turn takes, in milliseconds at game speed 5.</summary>
	public float minimumTurnLength = 900f;
	/// <summary>The countdowns before deployment and before the fight, in milliseconds.</summary>
	public float countdownLength = 4000f;
	/// <summary>How long the players deploy, in milliseconds.</summary>
	public float deploymentLength = 15000f;
	/// <summary>The end screen after the final turn, in milliseconds.</summary>
	public float endScreenLength = 5000f;
	/// <summary>Time damage per second a waiting unit starts with, and how much it grows each second
	/// (both scaled by the game settings' multipliers).</summary>
	public float healthDrainPerSecond = 2f;
	public float healthDrainIncreasePerSecond = 2f;
}
