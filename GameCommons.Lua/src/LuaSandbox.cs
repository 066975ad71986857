using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace GameCommons.Lua
{
    /// <summary>
    /// Where a script run's logging goes.
    /// </summary>
    public interface ILuaLog
    {
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    public enum LuaFaultKind
    {
        Instructions = 0,
        WallTime = 1,
        Allocation = 2,
        Nesting = 3,
        Stack = 4,
        Coroutines = 5,
        TooSlow = 6,
        ErrorFlood = 7,
        EngineError = 8,
    }

    /// <summary>
    /// The Lua side of the script sandbox: the libraries' side channels closed off and the
    /// rest given a bounded form.
    ///
    /// Closed off: the compiler's dump, loading files, the package library and the random
    /// number generators.
    ///
    /// Bounded: functions that build a string or a list from arguments whose size the script
    /// chooses (rep, format, byte, concat, unpack, select, gsub), which the sandbox checks
    /// before the call; the pattern matchers, whose text and pattern are capped; and the calls
    /// that run guest code from C# or create coroutines — sort comparisons, gsub callbacks,
    /// coroutine.create and coroutine.wrap — which the budget hears about.
    /// </summary>
    public static class LuaSandbox
    {
        public const CoreModules Modules = CoreModules.GlobalConsts | CoreModules.TableIterators
            | CoreModules.Metatables | CoreModules.String | CoreModules.Table | CoreModules.Basic
            | CoreModules.ErrorHandling | CoreModules.Math | CoreModules.Coroutine | CoreModules.Bit32;

        /// <summary>
        /// A result larger than this is refused (roughly a megabyte, in UTF-16 characters):
        /// rep, format, gsub and concat answer in single calls whose results the sandbox must
        /// turn away before the work is done.
        /// </summary>
        public const int MaxStringChars = 1_048_576;

        /// <summary>
        /// The most values string.byte, unpack and select will answer.
        /// </summary>
        public const int MaxResults = 256;

        /// <summary>
        /// The most elements table.concat and table.sort will touch.
        /// </summary>
        public const int MaxTableElements = 10_000;

        /// <summary>
        /// The longest text and pattern string.find, string.match, string.gmatch and
        /// string.gsub will work on. Their matchers run their backtracking in C#, so the
        /// subject and the pattern are bounded.
        /// </summary>
        public const int MaxPatternSubject = 65_536;
        public const int MaxPatternLength = 128;

        public static Script NewScript()
        {
            return new Script(Modules)
            {
                // No file exists for a script.
                Options = { ScriptLoader = new NoFileLoader() }
            };
        }

        /// <summary>
        /// Lowercase letters, digits, underscore, slash and hyphen only, 1 to 96 characters. No
        /// dots are allowed, so ".." can't appear.
        /// </summary>
        static readonly Regex ModuleName = new Regex(
            "^[a-z0-9_/-]{1,96}$", RegexOptions.CultureInvariant);

        /// <summary>The guest's module name as the host resolves it, by the sandbox's rules;
        /// null when one won't be.</summary>
        public static string ModulePath(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Dots become slashes, so "a.b" and "a/b" name the same module. Empty segments, and a
            // leading or trailing separator, are refused below.
            var relative = name.ToLowerInvariant().Replace('.', '/');
            if (!ModuleName.IsMatch(relative) || relative.StartsWith("/", StringComparison.Ordinal)
                || relative.EndsWith("/", StringComparison.Ordinal)
                || relative.Contains("//"))
                return null;
            return relative;
        }

        sealed class NoFileLoader : ScriptLoaderBase
        {
            public NoFileLoader()
            {
                // No search paths, and LUA_PATH is ignored, so nothing resolves to a path on disk.
                ModulePaths = new string[0];
                IgnoreLuaPathGlobal = true;
            }

            public override bool ScriptFileExists(string name) { return false; }

            public override object LoadFile(string file, Table globalContext)
            {
                throw new ScriptRuntimeException("scripts can't load files");
            }
        }

        /// <summary>
        /// At most MaxLogLinesPerSecond lines a second (with the number dropped reported once),
        /// and a line repeated within five seconds passes once.
        /// </summary>
        sealed class RateLimitedLog
        {
            readonly ILuaLog log;
            readonly LuaLimits limits;
            readonly Stopwatch clock = Stopwatch.StartNew();
            readonly Dictionary<string, double> lastSeen = new Dictionary<string, double>();
            long window = -1;
            int inWindow;
            int dropped;

            public RateLimitedLog(ILuaLog log, LuaLimits limits)
            {
                this.log = log;
                this.limits = limits;
            }

            public void Line(bool warning, string text)
            {
                // The line is truncated before deduplication, so lines that differ only past
                // MaxLogChars count as the same line.
                if (text.Length > limits.MaxLogChars)
                    text = text.Substring(0, limits.MaxLogChars) + "…";

                var now = clock.Elapsed.TotalSeconds;
                var second = (long)now;
                // Windows are whole seconds of the stopwatch. The drop count is reported only when
                // a later line arrives in a new second, never on a timer.
                if (second != window)
                {
                    window = second;
                    inWindow = 0;
                    if (dropped > 0)
                    {
                        log.Warning(string.Format("[Lua] {0} log lines dropped (over {1} a second)",
                            dropped, limits.MaxLogLinesPerSecond));
                        dropped = 0;
                    }
                }

                double seen;
                // A repeat within five seconds returns before the rate check, so it neither uses
                // up nor counts against the second's allowance.
                if (lastSeen.TryGetValue(text, out seen) && now - seen < 5) return;
                // A dropped line isn't remembered, so it can still pass in a later second.
                if (++inWindow > limits.MaxLogLinesPerSecond) { dropped++; return; }
                // A spammer varying one character per line mustn't grow this without bound,
                // so once MaxDistinctLogLines are remembered a new line passes without being
                // remembered.
                if (lastSeen.Count < limits.MaxDistinctLogLines || lastSeen.ContainsKey(text))
                    lastSeen[text] = now;
                if (warning) log.Warning(text);
                else log.Info(text);
            }
        }

        public static void Apply(Script script,
            LuaBudget budget, ILuaLog log,
            Func<ScriptExecutionContext, CallbackArguments, DynValue> require,
            string noRandom = "scripts have no random numbers here")
        {
            var globals = script.Globals;

            // collectgarbage and _MOONSHARP are out.
            globals.Remove("collectgarbage");
            globals.Remove("_MOONSHARP");

            // The package library is out.
            globals.Remove("package");

            var logger = new RateLimitedLog(log, budget.Limits);

            script.Options.DebugPrint = s => logger.Line(false, "[Lua] " + s);
            globals["print"] = DynValue.NewCallback((c, a) =>
            {
                // Stops once the line is past the log's length, so that many or giant
                // arguments aren't all turned into text first.
                var sb = new StringBuilder();
                for (var i = 0; i < a.Count; i++)
                {
                    if (i > 0) sb.Append('\t');
                    sb.Append(a[i].ToPrintString());
                    // The check runs after each append, so one long argument can still go past
                    // MaxLogChars. Line truncates it later.
                    if (sb.Length > budget.Limits.MaxLogChars) break;
                }
                logger.Line(false, "[Lua] " + sb);
                return DynValue.Nil;
            }, "print");
            globals["log"] = DynValue.NewCallback((c, a) =>
            {
                logger.Line(false, "[Lua] " + Text(a, 0));
                return DynValue.Nil;
            }, "log");
            globals["warn"] = DynValue.NewCallback((c, a) =>
            {
                logger.Line(true, "[Lua] " + Text(a, 0));
                return DynValue.Nil;
            }, "warn");

            // A guest calling the random number functions is told it can't.
            var math = globals.Get("math").Table;
            math["random"] = DynValue.NewCallback(
                (c, a) => { throw new ScriptRuntimeException("math.random: " + noRandom); }, "random");
            math["randomseed"] = DynValue.NewCallback(
                (c, a) => { throw new ScriptRuntimeException("math.randomseed: " + noRandom); },
                "randomseed");

            var str = globals.Get("string").Table;
            // The compiler's dump and the unicode, contains, startsWith and endsWith extensions
            // stay out.
            foreach (var name in new[] { "dump", "unicode", "contains", "startsWith", "endsWith" })
                str.Remove(name);

            // string.rep and string.format under their sizes: an argument can ask for a result
            // far beyond the cap, so the size is checked before the call.
            Wrap(str, "rep", (c, a, original) =>
            {
                var text = StringArg(a, 0, "rep");
                var times = a.AsType(1, "rep", DataType.Number).Number;
                var sep = a.Count > 2 && !a[2].IsNil() ? StringArg(a, 2, "rep") : "";
                // Computed in double: times is a Lua number, so a huge count can't overflow before
                // the compare. With text "ab", sep "," and times 4, the result is 2*4 + 1*3 = 11
                // characters. A count of zero or less skips the check.
                if (times > 0 && text.Length * times + sep.Length * (times - 1) > MaxStringChars)
                    throw new ScriptRuntimeException(string.Format(
                        "string.rep: the result would be longer than {0} characters", MaxStringChars));
                return original(c, a);
            });
            Wrap(str, "format", (c, a, original) =>
            {
                // A lower-bound estimate rather than the exact result: the format string's own
                // length, plus each string argument's length, plus 32 for any other argument.
                // Widths and precisions written into the format string itself aren't counted.
                long needed = StringArg(a, 0, "format").Length;
                for (var i = 1; i < a.Count; i++)
                    needed += a[i].Type == DataType.String ? a[i].String.Length : 32;
                if (needed > MaxStringChars)
                    throw new ScriptRuntimeException(string.Format(
                        "string.format: the result would be longer than {0} characters", MaxStringChars));
                return original(c, a);
            });
            // string.byte(s, i, j) answers j - i + 1 values, and i may be negative (a position
            // from the end), which the check must count from the end too.
            Wrap(str, "byte", (c, a, original) =>
            {
                var length = StringArg(a, 0, "byte").Length;
                // The double is truncated to int before any checks. A default end of from keeps
                // string.byte(s, i) to a single value.
                var from = a.Count > 1 && !a[1].IsNil() ? (int)a.AsType(1, "byte", DataType.Number).Number : 1;
                var to = a.Count > 2 && !a[2].IsNil() ? (int)a.AsType(2, "byte", DataType.Number).Number : from;
                // A negative position counts from the end. With a 10-character text, -3 becomes 10
                // - 3 + 1 = 8.
                if (from < 0) from = length + from + 1;
                if (to < 0) to = length + to + 1;
                from = Math.Max(from, 1);
                // The end is clamped to the text's length, so an end far past the text doesn't
                // count against the cap. With from 1 and to 1000 on a 10-character text, the check
                // sees 10 results.
                if (Math.Min(to, length) - from + 1 > MaxResults)
                    throw new ScriptRuntimeException(
                        string.Format("string.byte: at most {0} results", MaxResults));
                return original(c, a);
            });
            // string.find, string.match and string.gmatch run their matchers in C#, where a
            // long text or a long pattern can backtrack for a long time: both are capped.
            foreach (var name in new[] { "find", "match", "gmatch" })
            {
                Wrap(str, name, (c, a, original) =>
                {
                    CheckPattern(a, name);
                    return original(c, a);
                });
            }
            // string.gsub's pattern is capped like the others, and its result is checked
            // against the string cap.
            Wrap(str, "gsub", (c, a, original) =>
            {
                return Gsub(c, a, original, budget);
            });

            var table = globals.Get("table").Table;
            Wrap(table, "concat", (c, a, original) =>
            {
                var list = a.AsType(0, "concat", DataType.Table).Table;
                var sep = a.Count > 1 && !a[1].IsNil() ? StringArg(a, 1, "concat") : "";
                var from = a.Count > 2 && !a[2].IsNil() ? (int)a.AsType(2, "concat", DataType.Number).Number : 1;
                var to = a.Count > 3 && !a[3].IsNil() ? (int)a.AsType(3, "concat", DataType.Number).Number : list.Length;
                // Done in long, so a range near int.MaxValue can't wrap to a small or negative
                // count.
                if ((long)to - from + 1 > MaxTableElements)
                    throw new ScriptRuntimeException(string.Format(
                        "table.concat: at most {0} elements", MaxTableElements));

                long size = 0;
                // Runs only after the element cap has passed, so it visits at most
                // MaxTableElements entries.
                for (var i = from; i <= to; i++)
                {
                    var v = list.Get(i);
                    // Strings count at their length; any other element is estimated at 24
                    // characters. The loop stops at the first overflow, so it reads at most
                    // MaxTableElements entries.
                    size += (v.Type == DataType.String ? v.String.Length : 24) + sep.Length;
                    if (size > MaxStringChars)
                        throw new ScriptRuntimeException(string.Format(
                            "table.concat: the result would be longer than {0} characters", MaxStringChars));
                }
                return original(c, a);
            });
            Wrap(table, "sort", (c, a, original) =>
            {
                // It calls the comparison as often as it likes: its work is bounded by the
                // elements it has.
                if (a.AsType(0, "sort", DataType.Table).Table.Length > MaxTableElements)
                    throw new ScriptRuntimeException(string.Format(
                        "table.sort: at most {0} elements", MaxTableElements));

                // And the comparison may be a Lua function run from C#: the budget is told for
                // the call's length.
                try
                {
                    // Entered after the size check, so a refused sort never enters the budget. The
                    // finally pairs every Enter with an Exit, even when the comparison throws.
                    budget.Enter("table.sort", false);
                    return original(c, a);
                }
                finally
                {
                    budget.Exit();
                }
            });
            // unpack and select build their whole result in C#: they answer at most
            // MaxResults values.
            CallbackGuard unpack = (c, a, original) =>
            {
                var list = a.AsType(0, "unpack", DataType.Table).Table;
                var from = a.Count > 1 && !a[1].IsNil() ? a.AsType(1, "unpack", DataType.Number).Number : 1;
                var to = a.Count > 2 && !a[2].IsNil() ? a.AsType(2, "unpack", DataType.Number).Number : list.Length;
                // Computed in double, so a huge end such as 2^40 is caught before the call and
                // never cast to int.
                if (to - from + 1 > MaxResults)
                    throw new ScriptRuntimeException(string.Format("unpack: at most {0} results", MaxResults));
                return original(c, a);
            };
            Wrap(table, "unpack", unpack);
            // MoonSharp's Lua 5.1 global; Wrap skips it if it's absent.
            Wrap(globals, "unpack", unpack); // Lua 5.1's global

            Wrap(globals, "select", (c, a, original) =>
            {
                // 'select(5e9, ...)' and a negative 'select(-2^31, ...)' both ask for more
                // results than the cap.
                if (a.Count > 0 && a[0].Type == DataType.Number)
                {
                    var n = a[0].Number;
                    // A positive n answers the arguments after the n-th one. A negative n answers
                    // the last -n arguments, so -n is what gets counted. Non-number selectors such
                    // as '#' pass through unchecked.
                    var results = n >= 0 ? a.Count - n : -n;
                    if (results > MaxResults)
                        throw new ScriptRuntimeException(
                            string.Format("select: at most {0} results", MaxResults));
                }
                return original(c, a);
            });

            // Every coroutine created is counted by the budget.
            var coroutine = globals.Get("coroutine").Table;
            foreach (var name in new[] { "create", "wrap" })
            {
                Wrap(coroutine, name, (c, a, original) =>
                {
                    budget.CountCoroutine("coroutine." + name);
                    return original(c, a);
                });
            }

            // Without a host resolver, require is still defined but throws, so a script gets a Lua
            // error rather than an undefined global.
            globals["require"] = require != null
                ? DynValue.NewCallback(require, "require")
                : DynValue.NewCallback((c, a) =>
                    { throw new ScriptRuntimeException("require: scripts here have no modules"); }, "require");
        }

        /// <summary>
        /// A check run before a library function, which then calls the original.
        /// </summary>
        delegate DynValue CallbackGuard(ScriptExecutionContext c, CallbackArguments a,
            Func<ScriptExecutionContext, CallbackArguments, DynValue> original);

        static void Wrap(Table table, string name, CallbackGuard guard)
        {
            var original = table.Get(name);
            // If the entry is missing or isn't a C# function, it's left alone and nothing wraps
            // it, so Apply doesn't fail on a module without that function.
            if (original.Type != DataType.ClrFunction) return;
            var call = original.Callback.ClrCallback;
            // The wrapper keeps the name it replaces, so error messages still show the library
            // function's name.
            table[name] = DynValue.NewCallback((c, a) => guard(c, a, call), name);
        }

        static string StringArg(CallbackArguments a, int i, string fn)
        {
            var v = a.Count > i ? a[i] : DynValue.Nil;
            if (v.Type == DataType.String) return v.String;
            // Numbers are turned into strings the way Lua coerces them, using invariant culture so
            // the length doesn't depend on the host's locale.
            if (v.Type == DataType.Number) return v.Number.ToString(CultureInfo.InvariantCulture);
            throw new ScriptRuntimeException(string.Format(
                "bad argument #{0} to '{1}' (string expected, got {2})", i + 1, fn, v.Type.ToLuaTypeString()));
        }

        static string Text(CallbackArguments a, int i)
        {
            return a.Count > i ? a[i].ToPrintString() : "";
        }

        // The patterns' matchers run in C#, so the text and the pattern are both capped.
        static void CheckPattern(CallbackArguments a, string fn)
        {
            if (StringArg(a, 0, fn).Length > MaxPatternSubject)
                throw new ScriptRuntimeException(string.Format(
                    "string.{0}: the text is longer than {1} characters", fn, MaxPatternSubject));
            // A pattern that isn't a string isn't checked here; the original reports that type
            // error itself.
            if (a.Count > 1 && a[1].Type == DataType.String && a[1].String.Length > MaxPatternLength)
                throw new ScriptRuntimeException(string.Format(
                    "string.{0}: the pattern is longer than {1} characters", fn, MaxPatternLength));
        }

        static DynValue Gsub(ScriptExecutionContext c, CallbackArguments a,
            Func<ScriptExecutionContext, CallbackArguments, DynValue> original, LuaBudget budget)
        {
            CheckPattern(a, "gsub");
            var text = StringArg(a, 0, "gsub");
            var replacement = a.Count > 2 ? a[2] : DynValue.Nil;
            if (replacement.Type == DataType.String || replacement.Type == DataType.Number)
            {
                // At most one match per character and one at the end, each inserting the
                // replacement.
                var replacementText = StringArg(a, 2, "gsub");
                // Worst case: an empty match at every position, including the end, each inserting
                // the replacement. With a 10-character text and a 3-character replacement, that's
                // 10 + 11*3 = 43. Computed in double so it can't overflow.
                if (text.Length + (text.Length + 1.0) * replacementText.Length > MaxStringChars)
                    throw new ScriptRuntimeException(string.Format(
                        "string.gsub: the result could be longer than {0} characters", MaxStringChars));
                return original(c, a);
            }
            // Any other replacement type goes straight to the original, so its error messages stay
            // as they were.
            if (replacement.Type != DataType.Function && replacement.Type != DataType.ClrFunction
                && replacement.Type != DataType.Table)
                return original(c, a); // arity and type errors, unchanged

            // The result's total is counted from the subject's length, adding every
            // replacement string as it is produced.
            var produced = (long)text.Length;
            // The table and the function are captured once, outside the callback, so each match
            // does its own lookup or call against them.
            var table = replacement.Type == DataType.Table ? replacement.Table : null;
            var counted = DynValue.NewCallback((cc, ca) =>
            {
                DynValue result;
                if (table != null)
                {
                    // A table replacement is looked up by the first capture (or the whole match)
                    // with a plain Get, which never runs guest code. So there's no Enter/Exit on
                    // this path.
                    result = table.Get(ca.Count > 0 ? ca[0] : DynValue.Nil);
                }
                else
                {
                    // The function is called from inside a C# callback: the budget is told
                    // for the call's length.
                    try
                    {
                        budget.Enter("string.gsub", false);
                        result = cc.Call(replacement, ca.GetArray(0));
                    }
                    finally
                    {
                        budget.Exit();
                    }
                }
                // The callback may return several values; only the first counts.
                if (result.Type == DataType.Tuple)
                    result = result.Tuple.Length > 0 ? result.Tuple[0] : DynValue.Nil;
                // Only string results add to the total. Other results, such as false or nil
                // keeping the match, are passed back unchanged and aren't counted.
                if (result.Type == DataType.String && (produced += result.String.Length) > MaxStringChars)
                    throw new ScriptRuntimeException(string.Format(
                        "string.gsub: the result would be longer than {0} characters", MaxStringChars));
                return result;
            }, "gsub_replacement");
            // The arguments are copied so the caller's array stays unchanged. Only the replacement
            // slot is swapped for the counting callback.
            var args = a.GetArray(0);
            args[2] = counted;
            return original(c, new CallbackArguments(args, false));
        }
    }
}
