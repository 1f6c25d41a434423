/*
 * Describes one search-and-replace rule for document titles, applies it, and stores or loads it in
 * a Data object under a path prefix. On reading, each value falls back to its default on its own
 * when it is missing or unreadable, and Equals and Copy work on the three values.
 */
using System;
using System.Text;
using taldario.DataStorage;
using taldario.PDFCreator.Core.Settings.Enums;

namespace taldario.PDFCreator.Core.Settings
{
    /// <summary>
    /// Replaces a text in document titles, e.g. "Microsoft Word - " by "".
    /// </summary>
    public class TitleReplacement
    {
        public TitleReplacement()
        {
            ReplacementType = ReplacementType.Simple;
            Search = "";
            Replace = "";
        }

        public TitleReplacement(ReplacementType replacementType, string search, string replace)
        {
            ReplacementType = replacementType;
            Search = search;
            Replace = replace;
        }

        public ReplacementType ReplacementType { get; set; }
        public string Search { get; set; }
        public string Replace { get; set; }

        public string ReplaceTitle(string title)
        {
            // An empty or null Search returns the title unchanged, since string.Replace throws for
            // an empty search text. Example: Search "Microsoft Word - " with Replace "" turns
            // "Microsoft Word - Report" into "Report".
            return string.IsNullOrEmpty(Search) ? title : title.Replace(Search, Replace);
        }

        public void ReadValues(Data data, string path)
        {
            // Enum.Parse matches names case-sensitively here, so an unknown or differently cased
            // name falls back to Simple. Unlike ConversionProfile, a missing value resets to its
            // default instead of keeping the current one.
            try { ReplacementType = (ReplacementType)Enum.Parse(typeof(ReplacementType), data.GetValue(path + "ReplacementType")); }
            catch { ReplacementType = ReplacementType.Simple; }
            try { Search = Data.UnescapeString(data.GetValue(path + "Search")); }
            catch { Search = ""; }
            try { Replace = Data.UnescapeString(data.GetValue(path + "Replace")); }
            catch { Replace = ""; }
        }

        public void StoreValues(Data data, string path)
        {
            data.SetValue(path + "ReplacementType", ReplacementType.ToString());
            data.SetValue(path + "Search", Data.EscapeString(Search));
            data.SetValue(path + "Replace", Data.EscapeString(Replace));
        }

        public TitleReplacement Copy()
        {
            // A new instance with the same three values, so later changes to either object do not
            // reach the other.
            return new TitleReplacement(ReplacementType, Search, Replace);
        }

        public override bool Equals(object o)
        {
            var other = o as TitleReplacement;
            // Value equality over all three properties, comparing strings ordinally and
            // case-sensitively.
            return other != null && ReplacementType == other.ReplacementType && Search == other.Search && Replace == other.Replace;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("ReplacementType=" + ReplacementType);
            sb.AppendLine("Search=" + Search);
            sb.AppendLine("Replace=" + Replace);
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
