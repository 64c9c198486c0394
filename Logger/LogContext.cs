// Logger: a named context whose Begin/End scopes are written when the scope name matches one of
// its patterns ("*" and "?" wildcards).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Logger
{
    /// <summary>
    /// Traces nested named scopes. Begin pushes a scope and End pops one, and each push and pop
    /// writes "[Name]" through Owner, indented two spaces per depth, but only when a pattern
    /// matches the scope name. Owner is set by LogManager.AddContext, and a context without an
    /// owner writes nothing.
    /// </summary>
    public class LogContext
    {
        public string Name { get; }
        internal readonly List<string> Patterns = new List<string>();
        internal LogManager Owner;
        private readonly Stack<string> scopes = new Stack<string>();

        public LogContext(string name)
        {
            Name = name;
        }

        public void Add(string pattern)
        {
            Patterns.Add(pattern);
        }

        public void Begin(string scope)
        {
            lock (scopes)
            {
                // The trace is written before the push and End writes after the pop, so a scope's
                // Begin and End lines share an indent: with "A" open, Begin("B") writes at depth
                // 1, and End pops B with one scope left, also depth 1.
                Trace("Begin ", scope, scopes.Count);
                scopes.Push(scope);
            }
        }

        public void End()
        {
            End(1);
        }

        /// <summary>Closes the last <paramref name="count"/> open scopes.</summary>
        public void End(int count)
        {
            lock (scopes)
            {
                // The loop stops at an empty stack, so ending more scopes than are open just
                // closes them all without throwing.
                for (int i = 0; i < count && scopes.Count > 0; i++)
                {
                    string scope = scopes.Pop();
                    Trace("End ", scope, scopes.Count);
                }
            }
        }

        private void Trace(string what, string scope, int depth)
        {
            if (Owner != null && Patterns.Exists(p => Matches(p, scope)))
                Owner.Write(LogEventLevel.Information, null, "[" + Name + "] " + new string(' ', 2 * depth) + what + scope, null);
        }

        internal static bool Matches(string pattern, string text)
        {
            // "Run*" becomes "^Run.*$", which matches "RunChip" but not "ChipRun". Matching is
            // case-sensitive, and null text counts as empty, so "*" still matches it.
            string expression = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text ?? "", expression);
        }
    }
}
