namespace GameCommons.Lua
{
    /// <summary>
    /// The bounds a host sets on a guest script. Held by reference: the budget and the sandbox's
    /// log read them on every check, so a change takes effect at once.
    /// </summary>
    public class LuaLimits
    {
        /// <summary>Lua instructions one run may execute (a run: what a fresh budget scope
        /// allows, see <see cref="LuaBudget.Enter"/>).</summary>
        public long MaxInstructions = 1_000_000;

        /// <summary>Wall-clock milliseconds one run may take.</summary>
        public int MaxMilliseconds = 1000;

        /// <summary>How deep budget scopes may nest: host calls and the library calls that run
        /// guest code from C# (sort comparisons, gsub callbacks) each take one level.</summary>
        public int MaxNesting = 16;

        /// <summary>Coroutines one run may create.</summary>
        public int MaxCoroutines = 64;

        /// <summary>The longest log line kept; a longer one is cut to this.</summary>
        public int MaxLogChars = 1000;

        /// <summary>Log lines a second before the rest are dropped.</summary>
        public int MaxLogLinesPerSecond = 20;

        /// <summary>How many distinct lines the log remembers to drop repeats.</summary>
        public int MaxDistinctLogLines = 256;
    }
}
