using System;
using System.Collections.Generic;

namespace ModuleManagement
{
    /// <summary>
    /// The batch module's command line: "-name value" options ("-name" alone, or followed by another
    /// option, reads as "true"), short names joined to long ones by SetAlias, and the remaining
    /// arguments as positions "$0", "$1", ... A missing option or position reads as null.
    /// </summary>
    public class CommandLineArguments
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> positions = new List<string>();
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length > 1 && arg[0] == '-')
                {
                    string name = arg.TrimStart('-');
                    bool hasValue = i + 1 < args.Length && !(args[i + 1].Length > 1 && args[i + 1][0] == '-');
                    options[name] = hasValue ? args[++i] : "true";
                }
                else
                    positions.Add(arg);
            }
        }

        /// <summary>Each short name in shortNames[i] reads the same value as longNames[i].</summary>
        public void SetAlias(string[] longNames, string[] shortNames)
        {
            for (int i = 0; i < Math.Min(longNames.Length, shortNames.Length); i++)
                if (!string.Equals(longNames[i], shortNames[i], StringComparison.OrdinalIgnoreCase))
                    aliases[longNames[i]] = shortNames[i];
        }

        public string this[string name]
        {
            get
            {
                string value, alias;
                if (options.TryGetValue(name, out value))
                    return value;
                if (aliases.TryGetValue(name, out alias) && options.TryGetValue(alias, out value))
                    return value;
                return null;
            }
        }

        /// <summary>True when an option given is none of validOptions (long names; short names count as their long name).</summary>
        public bool ContainsInvalidOptions(string[] validOptions)
        {
            foreach (string given in options.Keys)
            {
                string name = given;
                foreach (KeyValuePair<string, string> alias in aliases)
                    if (string.Equals(alias.Value, given, StringComparison.OrdinalIgnoreCase))
                        name = alias.Key;
                if (Array.FindIndex(validOptions, v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase)) < 0)
                    return true;
            }
            return false;
        }

        public bool HasPositionArguments { get { return positions.Count > 0; } }

        public int NumberOfPositionArguments { get { return positions.Count; } }

        /// <summary>The position named "$n".</summary>
        public string PositionArguments(string name)
        {
            int index;
            if (name == null || !name.StartsWith("$") || !int.TryParse(name.Substring(1), out index) || index < 0 || index >= positions.Count)
                return null;
            return positions[index];
        }
    }
}
