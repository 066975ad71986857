using System;
using System.Collections.Generic;
using System.Diagnostics;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;

namespace GameCommons.Lua
{
    /// <summary>
    /// What a guest script may spend, counted in scopes. The host opens a scope around each call
    /// into the guest, and the sandbox's library code opens one around each call that runs guest
    /// code from C# (sort comparisons, gsub callbacks). A fresh scope, and any outermost one,
    /// starts a run: its instructions, time and coroutines are counted from zero, and when it
    /// closes the enclosing run's counts come back. A nested scope that isn't fresh shares the
    /// enclosing run.
    ///
    /// Past a limit the budget throws a <see cref="LuaFault"/>: Instructions and WallTime from
    /// the instruction hook (see <see cref="Attach"/>), Nesting from Enter, Coroutines from
    /// CountCoroutine. Outside any scope nothing is counted.
    /// </summary>
    public class LuaBudget
    {
        sealed class Scope
        {
            public string What;
            public bool Fresh;
            // The enclosing run's counts, given back when a fresh scope closes.
            public string SavedRun;
            public long SavedInstructions;
            public int SavedCoroutines;
            public long SavedStart;
        }

        readonly LuaLimits limits;
        readonly Stack<Scope> scopes = new Stack<Scope>();
        string run;
        long instructions;
        int coroutines;
        long start;

        public LuaBudget(LuaLimits limits)
        {
            if (limits == null) throw new ArgumentNullException("limits");
            this.limits = limits;
        }

        public LuaLimits Limits { get { return limits; } }

        /// <summary>How many scopes are open.</summary>
        public int Depth { get { return scopes.Count; } }

        /// <summary>The current run's counts.</summary>
        public long Instructions { get { return instructions; } }
        public int Coroutines { get { return coroutines; } }
        public TimeSpan Elapsed
        {
            get
            {
                return scopes.Count == 0 ? TimeSpan.Zero
                    : TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - start) / (double)Stopwatch.Frequency);
            }
        }

        /// <summary>Counts the script's instructions, and checks its time, from now on. Takes the
        /// script's debugger slot.</summary>
        public void Attach(Script script)
        {
            script.AttachDebugger(new InstructionHook(this));
        }

        /// <summary>Opens a scope: `what` names the caller in fault messages. A fresh scope starts
        /// a run of its own; otherwise the scope shares the enclosing run (the outermost scope
        /// always starts one). The scope is open even when Enter faults, so the Exit in the
        /// caller's finally (as in LuaSandbox) still pairs with it.</summary>
        public void Enter(string what, bool fresh)
        {
            var scope = new Scope { What = what, Fresh = fresh || scopes.Count == 0 };
            if (scope.Fresh)
            {
                scope.SavedRun = run;
                scope.SavedInstructions = instructions;
                scope.SavedCoroutines = coroutines;
                scope.SavedStart = start;
                run = what;
                instructions = 0;
                coroutines = 0;
                start = Stopwatch.GetTimestamp();
            }
            scopes.Push(scope);
            if (scopes.Count > limits.MaxNesting)
                throw new LuaFault(LuaFaultKind.Nesting, string.Format(
                    "{0}: nested more than {1} deep", what, limits.MaxNesting));
            // A shared run that is already over its limits isn't entered again.
            CheckInstructions();
            CheckTime();
        }

        public void Exit()
        {
            if (scopes.Count == 0) throw new InvalidOperationException("LuaBudget.Exit without Enter");
            var scope = scopes.Pop();
            if (scope.Fresh)
            {
                run = scope.SavedRun;
                instructions = scope.SavedInstructions;
                coroutines = scope.SavedCoroutines;
                start = scope.SavedStart;
            }
        }

        /// <summary>Counts a coroutine the guest creates (`what` names the call).</summary>
        public void CountCoroutine(string what)
        {
            if (scopes.Count == 0) return;
            CheckTime();
            if (coroutines >= limits.MaxCoroutines)
                throw new LuaFault(LuaFaultKind.Coroutines, string.Format(
                    "{0}: {1} made more than {2} coroutines", what, run, limits.MaxCoroutines));
            coroutines++;
        }

        // Called before each instruction the script runs.
        void Step()
        {
            if (scopes.Count == 0) return;
            instructions++;
            CheckInstructions();
            // Reading the clock costs more than an instruction, so it is read every 64th one.
            if ((instructions & 63) == 0) CheckTime();
        }

        void CheckInstructions()
        {
            // Past the limit every further instruction faults, so a guest that catches the fault
            // with pcall can't go on.
            if (instructions > limits.MaxInstructions)
                throw new LuaFault(LuaFaultKind.Instructions, string.Format(
                    "{0} ran more than {1} instructions", run, limits.MaxInstructions));
        }

        void CheckTime()
        {
            if (scopes.Count == 0) return;
            if (Stopwatch.GetTimestamp() - start > limits.MaxMilliseconds * (Stopwatch.Frequency / 1000.0))
                throw new LuaFault(LuaFaultKind.WallTime, string.Format(
                    "{0} took longer than {1} ms", run, limits.MaxMilliseconds));
        }

        /// <summary>MoonSharp asks its debugger before every instruction whether to pause: that
        /// question is the budget's instruction count. It never pauses or breaks.</summary>
        sealed class InstructionHook : IDebugger
        {
            readonly LuaBudget budget;

            public InstructionHook(LuaBudget budget) { this.budget = budget; }

            public bool IsPauseRequested()
            {
                budget.Step();
                return false;
            }

            public DebuggerAction GetAction(int ip, SourceRef sourceref)
            {
                return new DebuggerAction { Action = DebuggerAction.ActionType.Run };
            }

            public DebuggerCaps GetDebuggerCaps() { return 0; }
            public void SetDebugService(DebugService debugService) { }
            public void SetSourceCode(SourceCode sourceCode) { }
            public void SetByteCode(string[] byteCode) { }
            public bool SignalRuntimeException(ScriptRuntimeException ex) { return false; }
            public void SignalExecutionEnded() { }
            public void Update(WatchType watchType, IEnumerable<WatchItem> items, int stackFrameIndex) { }
            public List<DynamicExpression> GetWatchItems() { return new List<DynamicExpression>(); }
            public void RefreshBreakpoints(IEnumerable<SourceRef> refs) { }
        }
    }
}
