/*
 * Tests the GameCommons.Lua sandbox built on MoonSharp: Run prepares a script and budget, then
 * each test checks removed globals, size caps on library calls, print going to the log, or one
 * LuaBudget limit raising a LuaFault of a given kind. ListLog keeps messages of every level in one
 * list so a test reads what print wrote. Run calls budget.Exit in finally, so a fault still closes
 * the scope it opened.
 */
using System.Collections.Generic;
using GameCommons.Lua;
using MoonSharp.Interpreter;
using Xunit;

public class GameCommonsLuaTests
{
    sealed class ListLog : ILuaLog
    {
        public readonly List<string> Lines = new List<string>();
        public void Info(string message) { Lines.Add(message); }
        public void Warning(string message) { Lines.Add(message); }
        public void Error(string message) { Lines.Add(message); }
    }

    // A guest chunk run the way a host runs one: a sandboxed script, its budget attached, and
    // the call inside a fresh budget scope.
    static DynValue Run(string code, LuaLimits limits = null, ListLog log = null)
    {
        var script = LuaSandbox.NewScript();
        var budget = new LuaBudget(limits ?? new LuaLimits());
        budget.Attach(script);
        LuaSandbox.Apply(script, budget, log ?? new ListLog(), null);
        budget.Enter("test", true);
        try
        {
            return script.DoString(code);
        }
        finally
        {
            budget.Exit();
        }
    }

    static LuaFault Fault(string code, LuaLimits limits)
    {
        // Assert.Throws matches LuaFault exactly, not a subtype, so each fault test also pins the
        // exception type.
        return Assert.Throws<LuaFault>(() => Run(code, limits));
    }

    [Fact]
    public void SideChannelsAreClosed()
    {
        // Each removed global or library function prints as nil through tostring, so the nine join
        // into nine "nil" words.
        Assert.Equal("nil nil nil nil nil nil nil nil nil", Run(
            "return table.concat({tostring(io), tostring(os), tostring(package), tostring(load)," +
            " tostring(loadstring), tostring(dofile), tostring(loadfile), tostring(string.dump)," +
            " tostring(collectgarbage)}, ' ')").String);
        // math.random and require throw a ScriptRuntimeException carrying these words rather than
        // giving a value or loading a module.
        Assert.Contains("no random numbers", Assert.ThrowsAny<ScriptRuntimeException>(
            () => Run("return math.random(6)")).Message);
        Assert.Contains("no modules", Assert.ThrowsAny<ScriptRuntimeException>(
            () => Run("return require('x')")).Message);
    }

    [Fact]
    public void BoundedCallsRefusePastTheirLimits()
    {
        // 'ab' repeated 500 times is 1000 characters and passes; a million repeats would be two
        // million and is refused naming string.rep.
        Assert.Equal(1000, Run("return #string.rep('ab', 500)").Number);
        Assert.Contains("string.rep", Assert.ThrowsAny<ScriptRuntimeException>(
            () => Run("return ('ab'):rep(1e6)")).Message);
        // unpack from 1 to 1e9 would ask for a billion values, and the refusal says "at most".
        Assert.Contains("at most", Assert.ThrowsAny<ScriptRuntimeException>(
            () => Run("return select('#', unpack({}, 1, 1e9))")).Message);
    }

    [Fact]
    public void PrintGoesToTheLogCut()
    {
        var log = new ListLog();
        Run("print(('x'):rep(50))", new LuaLimits { MaxLogChars = 20 }, log);
        // MaxLogChars of 20 covers the six-character "[Lua] " prefix plus 14 of the 50 x's, and
        // "…" marks the cut.
        Assert.Equal("[Lua] " + new string('x', 14) + "…", Assert.Single(log.Lines));
    }

    [Fact]
    public void TooManyCoroutinesFault()
    {
        var limits = new LuaLimits { MaxCoroutines = 3 };
        // Three creations reach the limit of three without a fault; the fourth, through
        // coroutine.wrap, faults, so wrap counts as create does.
        Assert.Equal(3, Run("for i = 1, 3 do coroutine.create(print) end return 3", limits).Number);
        Assert.Equal(LuaFaultKind.Coroutines,
            Fault("for i = 1, 4 do coroutine.wrap(print) end", limits).Kind);
    }

    [Fact]
    public void RunawayLoopFaultsEvenUnderPcall()
    {
        var limits = new LuaLimits { MaxInstructions = 100_000, MaxMilliseconds = 60_000 };
        // Summing 1 to 1000 gives 500500 within 100,000 instructions, and the one-minute wall
        // limit is high enough that only instructions end the loops below.
        Assert.Equal(500500, Run("local s = 0 for i = 1, 1000 do s = s + i end return s", limits).Number);
        Assert.Equal(LuaFaultKind.Instructions, Fault("while true do end", limits).Kind);
        // pcall doesn't absorb the fault, so the outer loop cannot keep going once the inner loop
        // runs out.
        Assert.Equal(LuaFaultKind.Instructions,
            Fault("while true do pcall(function() while true do end end) end", limits).Kind);
        // Code inside a coroutine counts too.
        Assert.Equal(LuaFaultKind.Instructions,
            Fault("coroutine.resume(coroutine.create(function() while true do end end))", limits).Kind);
    }

    [Fact]
    public void SlowLoopFaultsOnWallTime()
    {
        // With instructions unlimited, 50 ms of wall time is the only limit that can stop the
        // loop.
        var limits = new LuaLimits { MaxInstructions = long.MaxValue, MaxMilliseconds = 50 };
        Assert.Equal(LuaFaultKind.WallTime, Fault("while true do end", limits).Kind);
    }

    [Fact]
    public void DeepNestingThroughTheLibraryFaults()
    {
        // Each comparison sorts again from C#: every level enters the budget once more.
        var limits = new LuaLimits { MaxNesting = 5 };
        Assert.Equal(LuaFaultKind.Nesting, Fault(
            "local function deep() table.sort({2, 1}, function(a, b) deep() return a < b end) end deep()",
            limits).Kind);
    }

    [Fact]
    public void AFreshScopeGivesBackTheEnclosingRun()
    {
        // Trace: outer counts 1; inner counts 1 and 2 from its own zero, and a third passes the
        // limit of 2; Exit gives back the outer 1, and a second Exit leaves Depth 0.
        var budget = new LuaBudget(new LuaLimits { MaxCoroutines = 2 });
        budget.Enter("outer", true);
        budget.CountCoroutine("coroutine.create");
        budget.Enter("inner", true);
        budget.CountCoroutine("coroutine.create");
        budget.CountCoroutine("coroutine.create");
        Assert.Equal(LuaFaultKind.Coroutines,
            Assert.Throws<LuaFault>(() => budget.CountCoroutine("coroutine.create")).Kind);
        budget.Exit();
        Assert.Equal(1, budget.Coroutines);
        budget.Exit();
        Assert.Equal(0, budget.Depth);
    }
}
