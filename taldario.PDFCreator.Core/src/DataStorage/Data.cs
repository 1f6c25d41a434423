using System;
using System.Collections.Generic;
using System.Text;

namespace taldario.DataStorage
{
    /// <summary>
    /// Settings as flat key/value pairs; keys are paths joined with a backslash, e.g.
    /// "GeneralSettings\PrinterMappings\0\QueueId". Keys ignore case, as the registry does.
    /// </summary>
    public class Data
    {
        private readonly SortedDictionary<string, string> _values = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private Data()
        {
        }

        public IDictionary<string, string> Values
        {
            get { return _values; }
        }

        public static Data CreateDataStorage()
        {
            return new Data();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key, so the callers fall back to defaults.
        /// </summary>
        public string GetValue(string key)
        {
            return _values[key];
        }

        public void SetValue(string key, string value)
        {
            _values[key] = value;
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// Makes a value fit on one line: backslashes, line breaks and tabs become escapes.
        /// </summary>
        public static string EscapeString(string value)
        {
            if (value == null)
                return "";
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        public static string UnescapeString(string value)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i == value.Length - 1)
                {
                    sb.Append(value[i]);
                    continue;
                }
                var next = value[++i];
                sb.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : next == 't' ? '\t' : next);
            }
            return sb.ToString();
        }
    }
}
