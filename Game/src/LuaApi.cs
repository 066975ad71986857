using System.Collections.Generic;
using MoonSharp.Interpreter;

// Conversions of guest values for the game.
public static class LuaApi
{
    // A Lua array of hex userdata as a list.
    public static List<HexCoordinates> HexList(Table t)
    {
        List<HexCoordinates> hexes = new List<HexCoordinates>();
        for (int i = 1; i <= t.Length; i++)
        {
            DynValue v = t.Get(i);
            HexCoordinates hex = Unwrap<HexCoordinates>(v);
            if (hex == null)
                throw new ScriptRuntimeException(string.Format(
                    "a list of hexes has a {0} at {1}", v.Type.ToLuaTypeString(), i));
            hexes.Add(hex);
        }
        return hexes;
    }

    // The hexes as a Lua array of hex userdata.
    public static Table HexTable(Script script, IEnumerable<HexCoordinates> hexes)
    {
        Table t = new Table(script);
        foreach (HexCoordinates hex in hexes)
            t.Append(UserData.Create(new HexCoordinates(hex.X, hex.Z, hex.Height)));
        return t;
    }

    // The object inside a userdata when it is a T; else null.
    public static T Unwrap<T>(DynValue v) where T : class
    {
        if (v == null || v.Type != DataType.UserData || v.UserData == null) return null;
        return v.UserData.Object as T;
    }
}
