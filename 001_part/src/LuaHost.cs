using System;
using GameCommons.Lua;
using MoonSharp.Interpreter;

// The game's Lua engine: one sandboxed MoonSharp script that ability and object scripts run in,
// the budget that bounds every call into them, and the log their output goes to.
public class LuaHost
{
    public readonly Script Script;
    public readonly LuaBudget Budget;
    public readonly ILuaLog Log;

    static LuaHost()
    {
        // UserData.Create answers null for a type that isn't registered.
        UserData.RegisterType<BattleLua>();
        UserData.RegisterType<AbilityLua>();
    }

    public LuaHost(LuaLimits limits, ILuaLog log)
    {
        Log = log;
        Budget = new LuaBudget(limits);
        Script = LuaSandbox.NewScript();
        Budget.Attach(Script);
        // No module resolver yet: require refuses.
        LuaSandbox.Apply(Script, Budget, log, null);
    }

    // A fresh budget run for the guest calls made inside it.
    public Containment Contain()
    {
        return new Containment(Budget);
    }

    public sealed class Containment : IDisposable
    {
        LuaBudget budget;

        internal Containment(LuaBudget budget)
        {
            try
            {
                budget.Enter("a script call", true);
            }
            catch
            {
                // Enter leaves its scope open when it faults; nothing would dispose this one.
                budget.Exit();
                throw;
            }
            this.budget = budget;
        }

        public void Dispose()
        {
            if (budget == null) return;
            LuaBudget b = budget;
            budget = null;
            b.Exit();
        }
    }
}
