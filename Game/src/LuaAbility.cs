using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MoonSharp.Interpreter;

/// <summary>
/// An ability carried out by the Lua script its meta names (LuaCasting_Etherwarp), run by the
/// LuaHost of the game's content. Casting, channelling and cooldown are the base class's; the
/// script's functions, each given (ability, battle, target) as AbilityLua, BattleLua and the target
/// hex, make the changes: cast (a true result takes the cast), channel (each turn the channel goes
/// on), release (true: it takes effect, else it fizzles), fizzle, and recast when its data
/// `recast` is true. A script error, or one stopped by its budget, is logged and counts as false:
/// the battle goes on.
/// </summary>
[Serializable]
public class LuaAbility : AbilityInstance, ILuaScripted
{
	/// <summary>The hash of the game type whose scripts run; empty for the base content.</summary>
	public string gameType;

	LuaScript script;
	string loadedFor;

	[XmlIgnore]
	public LuaScript Script
	{
		get
		{
			string content = gameType ?? "";
			if (loadedFor != content)
			{
				loadedFor = content;
				script = am != null && !string.IsNullOrEmpty(am.script) ? LuaHost.For(content).Load(am.script) : null;
			}
			return script;
		}
	}

	public override List<MiniEvent> Execute(BattleSimulation sim, Move move)
	{
		if (sim.rules != null)
		{
			gameType = sim.rules.gameTypeHash ?? "";
		}
		return base.Execute(sim, move);
	}

	protected override bool Recastable
	{
		get { return Script != null && Script.Data("recast").CastToBool(); }
	}

	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		bool done = Run("cast", sim, move, events);
		if (done || events.Count > 0)
		{
			Animate(First(events));
		}
		return done;
	}

	protected override void Continue(BattleSimulation sim, List<MiniEvent> events)
	{
		Run("channel", sim, channelMove, events);
		Animate(First(events));
	}

	protected override void Recast(BattleSimulation sim, List<MiniEvent> events)
	{
		Run("recast", sim, channelMove, events);
		Animate(First(events));
	}

	protected override bool Release(BattleSimulation sim, List<MiniEvent> events)
	{
		bool done = Run("release", sim, channelMove, events);
		Animate(First(events));
		return done;
	}

	protected override void Fizzle(BattleSimulation sim, List<MiniEvent> events)
	{
		Run("fizzle", sim, channelMove, events);
		base.Fizzle(sim, events);
	}

	/// <summary>Calls the script's function, if it has it, inside the host's containment; its result as a truth.</summary>
	bool Run(string function, BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		LuaScript lua = Script;
		if (lua == null || !lua.Has(function))
		{
			return false;
		}
		var battle = new BattleLua(lua.Lua, sim.battleData);
		battle.Map = sim.map;
		var ability = new AbilityLua(battle, this);
		ability.Sim = sim;
		ability.Events = events;
		ability.Move = move;
		try
		{
			using (lua.Lua.Contain())
			{
				return lua.Call(function, UserData.Create(ability), UserData.Create(battle), UserData.Create(Target(move))).CastToBool();
			}
		}
		catch (Exception e)
		{
			lua.Lua.Log.Error(string.Format("[Lua] {0}.{1}: {2}", lua.Name, function, e.Message));
			return false;
		}
		finally
		{
			ability.Sim = null;
		}
	}
}
