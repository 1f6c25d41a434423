using System;
using System.Collections.Generic;

namespace taldario.PDFCreator.Utilities
{
    /// <summary>
    /// Reads arguments given as /Name=value, -Name=value or /Name; names ignore case.
    /// </summary>
    public class CommandLineParser
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineParser(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                    continue;
                var separator = arg.IndexOf('=');
                if (separator < 0)
                    _arguments[arg.Substring(1)] = null;
                else
                    _arguments[arg.Substring(1, separator - 1)] = arg.Substring(separator + 1).Trim('"');
            }
        }

        public bool HasArgument(string name)
        {
            return _arguments.ContainsKey(name);
        }

        /// <summary>
        /// Null when the argument is missing or has no value.
        /// </summary>
        public string GetArgument(string name)
        {
            string value;
            return _arguments.TryGetValue(name, out value) ? value : null;
        }
    }
}
