using System;
using System.Collections.Generic;
using System.IO;
using GameCommons.Lua;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using UnityEngine;

// The game's Lua engine: one sandboxed MoonSharp script that ability and object scripts run in,
// the budget that bounds every call into them, and the log their output goes to. Scripts and the
// modules they require come from the host's module source: the base content's Scripts folder, or
// a custom game type's package first.
public class LuaHost
{
    public readonly Script Script;
    public readonly LuaBudget Budget;
    public readonly ILuaLog Log;

    // Module path (LuaSandbox.ModulePath) to its code; null when there is no such module.
    readonly Func<string, string> modules;
    readonly Dictionary<string, LuaScript> scripts = new Dictionary<string, LuaScript>();
    // What require answered for each module; null while the module is being loaded.
    readonly Dictionary<string, DynValue> required = new Dictionary<string, DynValue>();

    // One host per content (game type hash, "" for the base) and thread: scripts aren't shared
    // between threads.
    [ThreadStatic]
    static Dictionary<string, LuaHost> hosts;

    static LuaHost()
    {
        // UserData.Create answers null for a type that isn't registered. The [MoonSharpUserData]
        // types (SceneMaster) are registered for a script that is handed one; ability scripts are
        // handed only the battle and ability views and the values below, with only the members
        // named (not the file access every TyrantSerializable has).
        UserData.RegisterAssembly(typeof(LuaHost).Assembly);
        UserData.RegisterType<BattleLua>();
        UserData.RegisterType<AbilityLua>();
        Expose<HexCoordinates>("X", "Z", "Height", "x", "z", "height");
        Expose<MoveDirection>("dx", "dz", "endTileFacing");
    }

    static void Expose<T>(params string[] members)
    {
        var descriptor = (StandardUserDataDescriptor)UserData.RegisterType<T>();
        foreach (string name in new List<string>(descriptor.MemberNames))
        {
            if (Array.IndexOf(members, name) < 0)
                descriptor.RemoveMember(name);
        }
    }

    public LuaHost(LuaLimits limits, ILuaLog log)
        : this(limits, log, null)
    {
    }

    public LuaHost(LuaLimits limits, ILuaLog log, Func<string, string> modules)
    {
        Log = log;
        this.modules = modules;
        Budget = new LuaBudget(limits);
        Script = LuaSandbox.NewScript();
        Budget.Attach(Script);
        LuaSandbox.Apply(Script, Budget, log, Require);
    }

    // The host of the content a game uses: its custom game type's package (found in the library)
    // over the base content, or the base content alone.
    public static LuaHost For(string gameTypeHash)
    {
        string key = gameTypeHash ?? "";
        GameTypePackage package = key.Length > 0 ? GameTypeLibrary.Find(key) : null;
        if (package == null)
            key = "";
        if (hosts == null)
            hosts = new Dictionary<string, LuaHost>();
        LuaHost host;
        if (!hosts.TryGetValue(key, out host))
        {
            host = new LuaHost(new LuaLimits(), new DebugLog(), path => PackageModule(package, path) ?? BaseModule(path));
            hosts[key] = host;
        }
        return host;
    }

    // A script of the base content: Scripts/<path>.lua in its folder, which its hash covers.
    public static string BaseModule(string path)
    {
        string file = Path.Combine(ContentSource.Base.folder, "Scripts", path + ".lua");
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    static string PackageModule(GameTypePackage package, string path)
    {
        if (package == null || package.scripts == null)
            return null;
        foreach (SerializableEntry<string, string> entry in package.scripts)
        {
            if (entry != null && LuaSandbox.ModulePath(entry.key) == path)
                return entry.value;
        }
        return null;
    }

    // The loaded script of that module (loaded once); null, with the reason logged, when there is
    // no such module or it fails to load.
    public LuaScript Load(string module)
    {
        string path = LuaSandbox.ModulePath(module);
        if (path == null)
        {
            Log.Error("[Lua] not a module name: " + module);
            return null;
        }
        LuaScript script;
        if (!scripts.TryGetValue(path, out script))
        {
            string code = modules != null ? modules(path) : null;
            if (code == null)
                Log.Error("[Lua] no script " + path);
            else
            {
                try
                {
                    script = new LuaScript(this, path, code);
                }
                catch (Exception e)
                {
                    InterpreterException lua = e as InterpreterException;
                    Log.Error(string.Format("[Lua] {0}: {1}", path, lua != null && lua.DecoratedMessage != null ? lua.DecoratedMessage : e.Message));
                }
            }
            scripts[path] = script;
        }
        return script;
    }

    // A fresh global table for a script or module, reading the shared sandboxed globals.
    internal Table NewEnvironment()
    {
        Table table = new Table(Script);
        Table meta = new Table(Script);
        meta["__index"] = Script.Globals;
        table.MetaTable = meta;
        return table;
    }

    // require(name): the module's result (its globals when it returns nothing), loaded once.
    DynValue Require(ScriptExecutionContext context, CallbackArguments args)
    {
        string name = args.AsType(0, "require", DataType.String).String;
        string path = LuaSandbox.ModulePath(name);
        if (path == null)
            throw new ScriptRuntimeException("require: not a module name: " + name);
        DynValue value;
        if (required.TryGetValue(path, out value))
        {
            if (value == null)
                throw new ScriptRuntimeException("require: " + path + " requires itself");
            return value;
        }
        string code = modules != null ? modules(path) : null;
        if (code == null)
            throw new ScriptRuntimeException("require: no module " + path);
        required[path] = null;
        try
        {
            Table environment = NewEnvironment();
            value = Script.DoString(code, environment, path);
            if (value.Type == DataType.Tuple)
                value = value.Tuple.Length > 0 ? value.Tuple[0] : DynValue.Nil;
            if (value.IsNil())
                value = DynValue.NewTable(environment);
        }
        finally
        {
            required.Remove(path);
        }
        required[path] = value;
        return value;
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

    // The scripts' log in the game's log.
    sealed class DebugLog : ILuaLog
    {
        public void Info(string message) { Debug.Log(message); }
        public void Warning(string message) { Debug.LogWarning(message); }
        public void Error(string message) { Debug.LogError(message); }
    }
}
