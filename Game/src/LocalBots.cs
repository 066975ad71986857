using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bots of an offline battle, played against the local simulation. They share a thinking budget
/// each step as the server's do: hurried bots first, the others in turn. Their hands make the
/// requests straight on the simulation, as the single-player courier does for the player.
/// </summary>
public class LocalBots : IBattleBotHands
{
	public List<BattleBot> bots = new List<BattleBot>();
	/// Thinking budget per simulated step, in milliseconds, shared by all bots.
	public float thinkingMillisecondsPerStep = 4f;
	BattleSimulation sim;
	int firstBot;

	/// <summary>Lets every bot think and act for one simulation step of milliseconds.</summary>
	public void Play(BattleSimulation sim, float milliseconds)
	{
		if (bots.Count == 0) return;
		this.sim = sim;
		firstBot = (firstBot + 1) % bots.Count;
		List<BattleBot> priority = new List<BattleBot>();
		List<BattleBot> others = new List<BattleBot>();
		for (int counter = 0; counter < bots.Count; counter++) {
			BattleBot bot = bots[(firstBot + counter) % bots.Count];
			(bot.Hurried(sim) ? priority : others).Add(bot);
		}
		priority.AddRange(others);

		float remaining = thinkingMillisecondsPerStep;
		foreach (BattleBot bot in priority) {
			// A failing bot is logged and uses no time, so one bot cannot stop the others.
			try {
				if (bot.log == null) bot.log = sim.LogDebug;
				remaining -= bot.Play(sim, this, milliseconds, remaining);
			}
			catch (System.Exception failure) {
				Debug.LogException(failure);
				sim.LogDebug("bot " + bot.playerId + " failed: " + failure);
			}
		}
	}

	public void Deploy(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing)
	{
		sim.DeployUnit(unitId, tile, facing);
	}

	public void Premove(int unitId, Move move)
	{
		sim.AddToMoveQueue(unitId, move, false);
	}

	public void CancelPremove(int unitId)
	{
		sim.CancelPremove(unitId, true);
	}
}
