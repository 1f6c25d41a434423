/*
 * Holds the server-wide settings and converts them to and from a DataStorage.Data tree of string
 * values under a path prefix. Lists are stored as numbered sub-paths plus a "numClasses" count.
 * ReadValues falls back to a default for any unreadable value, and StoreValues writes the same
 * layout back. Copy, Equals and ToString cover the same fields and handle both lists element by
 * element.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using taldario.DataStorage;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Core.Settings.Enums;

#endregion

namespace taldario.PDFCreator.Server.Settings
{
    public class GeneralSettings
    {
        public IList<PrinterMapping> PrinterMappings { get; set; }

        public string Language { get; set; }

        public LoggingLevel LoggingLevel { get; set; }

        public int NumberOfThreads { get; set; }

        public IList<TitleReplacement> TitleReplacement { get; set; }

        /// <summary>
        /// These defaults match the fallbacks used by ReadValues: English, Warn logging, zero
        /// threads and empty lists.
        /// </summary>
        private void Init()
        {
            PrinterMappings = new List<PrinterMapping>();
            Language = "English";
            LoggingLevel = LoggingLevel.Warn;
            NumberOfThreads = 0;
            TitleReplacement = new List<TitleReplacement>();
        }

        public GeneralSettings()
        {
            Init();
        }

        /// <summary>
        /// Appends to the existing lists rather than replacing them, so reading twice into one
        /// instance duplicates entries. For example, with path "G\", the second mapping is read
        /// from "G\PrinterMappings\1\".
        /// </summary>
        public void ReadValues(DataStorage.Data data, string path)
        {
            try
            {
                // If the count is missing or not an integer, the exception skips the loop and the
                // list keeps what it already held.
                var printerMappingCount = int.Parse(data.GetValue(path + "PrinterMappings\\numClasses"));
                for (var i = 0; i < printerMappingCount; i++)
                {
                    var printerMapping = new PrinterMapping();
                    printerMapping.ReadValues(data, path + "PrinterMappings\\" + i + "\\");
                    PrinterMappings.Add(printerMapping);
                }
            }
            catch
            {
            }

            try
            {
                // Strings are stored escaped: reading unescapes them and StoreValues escapes them
                // again.
                Language = Data.UnescapeString(data.GetValue(path + "Language"));
            }
            catch
            {
                Language = "English";
            }

            try
            {
                // Accepts the names that StoreValues writes with LoggingLevel.ToString(); an
                // unknown name falls back to Warn.
                LoggingLevel = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), data.GetValue(path + "LoggingLevel"));
            }
            catch
            {
                LoggingLevel = LoggingLevel.Warn;
            }

            try
            {
                // The invariant format keeps the number independent of regional settings and
                // matches StoreValues.
                NumberOfThreads = int.Parse(data.GetValue(path + "NumberOfThreads"), NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                NumberOfThreads = 0;
            }

            try
            {
                var titleReplacementCount = int.Parse(data.GetValue(path + "TitleReplacement\\numClasses"));
                for (var i = 0; i < titleReplacementCount; i++)
                {
                    var titleReplacement = new TitleReplacement();
                    titleReplacement.ReadValues(data, path + "TitleReplacement\\" + i + "\\");
                    TitleReplacement.Add(titleReplacement);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Elements are written under their index and then the count. Storing 2 mappings over an
        /// earlier 3 leaves index 2 behind, but numClasses=2 keeps ReadValues from reading it.
        /// </summary>
        public void StoreValues(DataStorage.Data data, string path)
        {
            for (var i = 0; i < PrinterMappings.Count; i++)
            {
                PrinterMappings[i].StoreValues(data, path + "PrinterMappings\\" + i + "\\");
            }

            data.SetValue(path + "PrinterMappings\\numClasses", PrinterMappings.Count.ToString());
            data.SetValue(path + "Language", Data.EscapeString(Language));
            data.SetValue(path + "LoggingLevel", LoggingLevel.ToString());
            data.SetValue(path + "NumberOfThreads", NumberOfThreads.ToString(NumberFormatInfo.InvariantInfo));

            for (var i = 0; i < TitleReplacement.Count; i++)
            {
                TitleReplacement[i].StoreValues(data, path + "TitleReplacement\\" + i + "\\");
            }
            data.SetValue(path + "TitleReplacement\\numClasses", TitleReplacement.Count.ToString());
        }

        /// <summary>
        /// Each list element is copied through its own Copy, so changes to the copy's mappings do
        /// not reach this instance.
        /// </summary>
        public GeneralSettings Copy()
        {
            var copy = new GeneralSettings();

            copy.PrinterMappings = new List<PrinterMapping>();
            for (var i = 0; i < PrinterMappings.Count; i++)
                copy.PrinterMappings.Add(PrinterMappings[i].Copy());

            copy.Language = Language;
            copy.LoggingLevel = LoggingLevel;
            copy.NumberOfThreads = NumberOfThreads;

            copy.TitleReplacement = new List<TitleReplacement>();
            for (var i = 0; i < TitleReplacement.Count; i++)
                copy.TitleReplacement.Add(TitleReplacement[i].Copy());

            return copy;
        }

        /// <summary>
        /// Compares every field, with list elements compared position by position, so the same
        /// mappings in another order are not equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (!(o is GeneralSettings))
                return false;

            var other = o as GeneralSettings;

            if (PrinterMappings.Count != other.PrinterMappings.Count)
                return false;
            for (var i = 0; i < PrinterMappings.Count; i++)
            {
                if (!PrinterMappings[i].Equals(other.PrinterMappings[i]))
                    return false;
            }

            if (!Language.Equals(other.Language)) return false;
            if (!LoggingLevel.Equals(other.LoggingLevel)) return false;
            if (!NumberOfThreads.Equals(other.NumberOfThreads)) return false;

            if (TitleReplacement.Count != other.TitleReplacement.Count)
                return false;
            for (var i = 0; i < TitleReplacement.Count; i++)
            {
                if (!TitleReplacement[i].Equals(other.TitleReplacement[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// One line per setting, plus the lines each mapping and replacement produce themselves.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            for (var i = 0; i < PrinterMappings.Count; i++)
            {
                sb.AppendLine(PrinterMappings[i].ToString());
            }
            sb.AppendLine("Language=" + Language);
            sb.AppendLine("LoggingLevel=" + LoggingLevel);
            sb.AppendLine("NumberOfThreads=" + NumberOfThreads);

            for (var i = 0; i < TitleReplacement.Count; i++)
            {
                sb.AppendLine(TitleReplacement[i].ToString());
            }

            return sb.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
