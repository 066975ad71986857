using System.Collections.Generic;

/// <summary>The bots of an offline battle, played against the local simulation.</summary>
public class LocalBots
{
	public List<BattleBot> bots = new List<BattleBot>();

	/// <summary>Lets every bot think and act for one simulation step of milliseconds.</summary>
	public void Play(BattleSimulation sim, float milliseconds)
	{
		throw new System.NotImplementedException("issue 8: offline bots");
	}
}
