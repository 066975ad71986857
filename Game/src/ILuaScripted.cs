// A game thing driven by a Lua script (scripted abilities).
public interface ILuaScripted
{
    LuaScript Script { get; }
}
