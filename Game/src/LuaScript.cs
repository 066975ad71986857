using System;
using MoonSharp.Interpreter;

// One loaded ability or object script: its own global table inside the host's script, reading
// the shared sandboxed globals through __index.
public class LuaScript
{
    public readonly string Name;
    readonly Table table;

    public LuaHost Lua { get; private set; }

    public LuaScript(LuaHost lua, string name, string code)
    {
        Lua = lua;
        Name = name;
        table = lua.NewEnvironment();
        using (lua.Contain())
        {
            lua.Script.DoString(code, table, name);
        }
    }

    // A value the script declares; Nil when it declares none. A raw read: no guest code runs.
    public DynValue Data(string name)
    {
        return table.Get(name);
    }

    public bool Has(string functionName)
    {
        return table.Get(functionName).Type == DataType.Function;
    }

    // Calls the script's function and answers its first result. A script error (a budget fault
    // too, or a failure of a game method it called) is logged and answers Nil, so view code
    // calling every frame goes on.
    public DynValue Call(string functionName, params DynValue[] args)
    {
        DynValue function = table.Get(functionName);
        if (function.Type != DataType.Function)
        {
            Lua.Log.Error(string.Format("[Lua] {0}: no function {1}", Name, functionName));
            return DynValue.Nil;
        }
        DynValue[] arguments = new DynValue[args.Length];
        for (int i = 0; i < args.Length; i++)
            arguments[i] = args[i] ?? DynValue.Nil;
        try
        {
            // Shares the run of an enclosing Contain, or starts one. Inside the try: a run already
            // spent faults here, with the scope open for the finally.
            Lua.Budget.Enter(Name + "." + functionName, false);
            DynValue result = Lua.Script.Call(function, arguments);
            if (result.Type == DataType.Tuple)
                result = result.Tuple.Length > 0 ? result.Tuple[0] : DynValue.Nil;
            return result;
        }
        catch (InterpreterException e)
        {
            Lua.Log.Error(string.Format("[Lua] {0}.{1}: {2}", Name, functionName, e.DecoratedMessage ?? e.Message));
            return DynValue.Nil;
        }
        catch (Exception e)
        {
            // A game method the script called failed on the script's arguments; the script stays usable.
            Lua.Log.Error(string.Format("[Lua] {0}.{1}: {2}", Name, functionName, e.Message));
            return DynValue.Nil;
        }
        finally
        {
            Lua.Budget.Exit();
        }
    }
}
