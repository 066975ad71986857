/*
 * These tests drive LuaHost: scripts found through a resolver, their require of other modules, the
 * sandbox, per-game-type hosts and the instruction budget. ListLog keeps every message the host
 * logs, so assertions can look for warnings and errors in one list. The first test feeds scripts
 * from a dictionary; the others put scripts into a GameTypePackage, register it with
 * GameTypeLibrary, and run them in a battle built by AbilityTests. Script calls run inside
 * host.Contain scopes, and after such a scope the budget depth is back to zero.
 */
using System.Collections.Generic;
using System.Diagnostics;
using GameCommons.Lua;
using MoonSharp.Interpreter;
using Xunit;

/// <summary>The Lua host: scripts and their modules in the sandbox, custom game types' scripts, budgets.</summary>
public class LuaHostTests
{
	/// <summary>
	/// All three levels go into one list, so the tests do not care which level a message was logged
	/// at.
	/// </summary>
	sealed class ListLog : ILuaLog
	{
		public readonly List<string> Lines = new List<string>();
		public void Info(string message) { Lines.Add(message); }
		public void Warning(string message) { Lines.Add(message); }
		public void Error(string message) { Lines.Add(message); }
	}

	/// <summary>
	/// Builds a package holding one script under the given module name.
	/// </summary>
	static GameTypePackage Package(string name, string module, string code)
	{
		var package = new GameTypePackage();
		package.name = name;
		package.scripts.Add(new SerializableEntry<string, string>(module, code));
		return package;
	}

	[Fact]
	public void AScriptRunsInTheSandboxWithTheModulesItRequires()
	{
		// The keys use slashes, yet "Lib.Twice" and "abilities.test" below load them, so module
		// names resolve case-insensitively and with dots as slashes.
		var modules = new Dictionary<string, string>
		{
			{ "abilities/test", "local lib = require('Lib.Twice') view = 'slam' function run(ability, battle) return lib.twice(battle:Distance(battle:Hex(0, 0), battle:Hex(2, -1))) .. tostring(io) .. tostring(os) end" },
			{ "lib/twice", "local m = {} function m.twice(n) return n * 2 end return m" },
			{ "abilities/bad", "require('../x')" },
		};
		var log = new ListLog();
		// The resolver returns null for unknown paths, which makes Load return null and log "no
		// script".
		var host = new LuaHost(new LuaLimits(), log, path => modules.TryGetValue(path, out string code) ? code : null);
		LuaScript script = host.Load("abilities.test");
		// Both spellings give the same cached LuaScript object.
		Assert.Same(script, host.Load("abilities/test"));
		Assert.Equal("slam", script.Data("view").String);
		Assert.Equal(DataType.Nil, script.Data("model").Type);
		Assert.True(script.Has("run"));
		var battle = new BattleLua(host, new BattleSerializable());
		DynValue result;
		using (host.Contain())
		{
			// The hex distance between (0,0) and (2,-1) is 2, and twice it gives 4; io and os
			// print as nil in the sandbox, which gives "4nilnil".
			result = script.Call("run", UserData.Create(new AbilityLua(battle, new AbilityInstance())), UserData.Create(battle));
		}
		Assert.Equal("4nilnil", result.String);
		// '../x' is rejected as "not a module name", so the script that requires it fails to load.
		Assert.Null(host.Load("abilities/bad"));
		Assert.Null(host.Load("abilities/none"));
		Assert.Contains(log.Lines, line => line.Contains("not a module name"));
		Assert.Contains(log.Lines, line => line.Contains("no script abilities/none"));
		// Outside a cast an ability's view changes nothing, and a hex offers no file access.
		script = new LuaScript(host, "probe", "function drop(a, b) a:Drop(b:Hex(0, 0), 'x', 1) end function save(b) b:Hex(0, 0):Save('x') end");
		Assert.Equal(DataType.Nil, script.Call("drop", UserData.Create(new AbilityLua(battle, new AbilityInstance())), UserData.Create(battle)).Type);
		Assert.Equal(DataType.Nil, script.Call("save", UserData.Create(battle)).Type);
		Assert.Contains(log.Lines, line => line.Contains("only while the ability is cast"));
		Assert.Contains(log.Lines, line => line.Contains("Save"));
	}

	[Fact]
	public void ACustomGameTypesScriptsRunInPlaceOfTheBaseOnes()
	{
		// The package overrides the base etherwarp script, keyed here with a dot; its cast still
		// requires the base module lib.aim.
		GameTypePackage package = Package("Slow warp", "abilities.luacasting_etherwarp",
			"view = 'slam' function cast(ability, battle, target) return battle:Health(target) == 0 and require('lib.aim') ~= nil end");
		string hash = GameTypeLibrary.Add(package, false);
		Assert.Equal("slam", LuaHost.For(hash).Load("abilities/luacasting_etherwarp").Data("view").String);
		// The empty hash gives the base host, whose script keeps the view "etherWarp".
		Assert.Equal("etherWarp", LuaHost.For("").Load("abilities/luacasting_etherwarp").Data("view").String);

		var battle = new AbilityTests();
		battle.Fight(hash);
		battle.Put(battle.spatula, 0, 0, DirectionUtility.sideHexagonDirections.east);
		var scripted = (LuaAbility)battle.spatula.abilityFour;
		Assert.NotEmpty(battle.Act(battle.spatula, AbilityTests.Aim(BattleUnitSerializable.UnitAction.abilityFour, battle.spatula, 0, 2)));
		Assert.Equal(hash, scripted.gameType);
		// The presenter is chosen from the script's view, and 'slam' gives SlamPresenter.
		Assert.IsType<SlamPresenter>(AbilityPresenter.For(scripted));
		Assert.NotNull(scripted.channel);
	}

	[Fact]
	public void ARunawayScriptIsStoppedByItsBudgetAndTheBattleGoesOn()
	{
		const string runaway = "function cast(ability, battle, target) local n = 0 while true do n = n + 1 print('flood ' .. n) end end";
		var log = new ListLog();
		var limits = new LuaLimits();
		// The time limit is set far above what the test needs, so the instruction limit is what
		// stops the loop.
		limits.MaxInstructions = 200000;
		limits.MaxMilliseconds = 60000;
		var host = new LuaHost(limits, log, path => runaway);
		LuaScript script = host.Load("abilities/runaway");
		using (host.Contain())
		{
			Assert.Equal(DataType.Nil, script.Call("cast").Type);
		}
		Assert.Contains(log.Lines, line => line.Contains("more than 200000 instructions"));
		// print is rate-limited, so the endless flood leaves at most MaxLogLinesPerSecond × 3 + 3
		// lines.
		Assert.True(log.Lines.Count <= limits.MaxLogLinesPerSecond * 3 + 3, log.Lines.Count + " lines");
		Assert.Equal(0, host.Budget.Depth);

		var battle = new AbilityTests();
		battle.Fight(GameTypeLibrary.Add(Package("Runaway", "abilities/luacasting_etherwarp", runaway), false));
		battle.Put(battle.spatula, 0, 0, DirectionUtility.sideHexagonDirections.east);
		battle.Put(battle.brawler, 0, 1, DirectionUtility.sideHexagonDirections.east);
		battle.Put(battle.enemyBrawler, 1, 1, DirectionUtility.sideHexagonDirections.west);
		var clock = Stopwatch.StartNew();
		// The stopped cast produces no events and returns within five seconds.
		Assert.Empty(battle.Act(battle.spatula, AbilityTests.Aim(BattleUnitSerializable.UnitAction.abilityFour, battle.spatula, 0, 2)));
		Assert.True(clock.ElapsedMilliseconds < 5000);
		Assert.Null(battle.spatula.abilityFour.channel);
		// A cast that failed leaves no channel and no cooldown.
		Assert.Equal(0, battle.spatula.abilityFour.remainingCooldown);
		Assert.NotEmpty(battle.Act(battle.brawler, AbilityTests.Aim(BattleUnitSerializable.UnitAction.abilityOne, battle.brawler, 1, 1)));
		// The battle goes on: the brawler's ability hits the enemy at (1,1), leaving it at 80
		// health.
		Assert.Equal(80f, battle.enemyBrawler.health);
	}
}
