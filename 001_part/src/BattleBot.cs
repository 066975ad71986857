using System;

/// <summary>
/// A bot's mind for one player's units: it reads the simulation and acts through a bot's hands.
/// </summary>
public class BattleBot
{
	public readonly int playerId;
	public readonly BotDifficulty difficulty;
	public readonly Random random;
	/// <summary>Where the bot writes what it thinks.</summary>
	public Action<string> log;

	public BattleBot(int playerId, int seed, BotDifficulty difficulty)
	{
		this.playerId = playerId;
		this.difficulty = difficulty;
		random = new Random(seed);
	}

	/// <summary>
	/// Thinks for at most thinkingBudgetMs and acts through hands; milliseconds is the simulation
	/// step. Returns the milliseconds of thinking used.
	/// </summary>
	public float Play(BattleSimulation sim, IBattleBotHands hands, float milliseconds, float thinkingBudgetMs)
	{
		throw new NotImplementedException("issue 8: the bot's play");
	}

	/// <summary>True when the bot must act soon (it then thinks before the others).</summary>
	public bool Hurried(BattleSimulation sim)
	{
		throw new NotImplementedException("issue 8: whether a bot is hurried");
	}
}
