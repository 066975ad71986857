using MoonSharp.Interpreter;

namespace GameCommons.Lua
{
    /// <summary>
    /// A guest script went past its budget. It is a Lua runtime error, so the interpreter unwinds
    /// its stacks cleanly; a guest that catches it with pcall gains nothing, since the budget
    /// stays exceeded and the next instruction faults again.
    /// </summary>
    public class LuaFault : ScriptRuntimeException
    {
        public readonly LuaFaultKind Kind;

        public LuaFault(LuaFaultKind kind, string message)
            : base(message)
        {
            Kind = kind;
        }
    }
}
