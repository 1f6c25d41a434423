using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// Replaces tokens such as &lt;Title&gt; by their values; the names ignore case, and unknown
    /// tokens stay as they are.
    /// </summary>
    public class TokenReplacer
    {
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddToken(string name, string value)
        {
            _tokens[name] = value ?? "";
        }

        public string ReplaceTokens(string text)
        {
            if (text == null)
                return "";
            return Regex.Replace(text, "<([^<>]+)>", match =>
            {
                string value;
                return _tokens.TryGetValue(match.Groups[1].Value, out value) ? value : match.Value;
            });
        }
    }
}
