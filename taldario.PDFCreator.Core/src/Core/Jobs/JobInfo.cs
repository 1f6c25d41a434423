/*
 * Loads a job's source files from an .inf file into SourceFileInfo objects and can write them back
 * out in the same section layout. The constructor checks the .inf file, reads it through
 * IniStorage into a flat Data object, then walks the numbered sections until one lacks a
 * SpoolFileName, checking each spool file on disk as it goes. SaveInf builds a fresh Data object
 * from SourceFiles alone and writes it through IniStorage, so the title replacements are not
 * saved.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using taldario.DataStorage;
using taldario.DataStorage.Storage;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// Reads an .inf file: an INI file with one section per source file, named 0, 1, 2 ..., with
    /// the values SpoolFileName, PrinterName, DocumentTitle, UserName, WinStation, ClientComputer
    /// and JobCounter. A relative SpoolFileName is relative to the folder of the .inf file.
    /// </summary>
    public class JobInfo : IJobInfo
    {
        /// <summary>
        /// Starts with an empty list of title replacements.
        /// </summary>
        public JobInfo(string infFile) : this(infFile, new List<TitleReplacement>())
        {
        }

        /// <summary>
        /// Throws FileNotFoundException when the .inf file or one of its source files is missing.
        /// </summary>
        public JobInfo(string infFile, IList<TitleReplacement> titleReplacements)
        {
            InfFile = infFile;
            TitleReplacements = titleReplacements;
            SourceFiles = new List<SourceFileInfo>();

            // Checked first, so a missing .inf file throws with this message and the file's path
            // before anything is read.
            if (!File.Exists(infFile))
                throw new FileNotFoundException("The .inf file does not exist.", infFile);

            var data = Data.CreateDataStorage();
            var iniStorage = new IniStorage();
            iniStorage.SetData(data);
            iniStorage.ReadData(infFile);

            // Spool file names are joined to this folder, and Path.Combine keeps an absolute name
            // as it is. Example: C:\Spool\job.inf with SpoolFileName=a.ps gives C:\Spool\a.ps.
            var infFolder = Path.GetDirectoryName(Path.GetFullPath(infFile));
            // Sections must be numbered from 0 without gaps: with only sections 0 and 2, just
            // section 0 is read. The key is "0\SpoolFileName" because IniStorage joins section and
            // name with a backslash, and Data keys ignore case.
            for (var i = 0; data.Values.ContainsKey(i + "\\SpoolFileName"); i++)
            {
                var section = i + "\\";
                var sourceFile = new SourceFileInfo
                {
                    Filename = Path.Combine(infFolder, data.GetValue(section + "SpoolFileName")),
                    PrinterName = Value(data, section + "PrinterName"),
                    DocumentTitle = Value(data, section + "DocumentTitle"),
                    Author = Value(data, section + "UserName"),
                    WinStation = Value(data, section + "WinStation"),
                    ClientComputer = Value(data, section + "ClientComputer")
                };
                int jobCounter;
                // A missing or non-numeric counter leaves 0, because TryParse sets its out value
                // to 0 when it fails.
                int.TryParse(Value(data, section + "JobCounter"), NumberStyles.Integer, CultureInfo.InvariantCulture, out jobCounter);
                sourceFile.JobCounter = jobCounter;

                // Checked section by section, so the constructor throws at the first missing spool
                // file and no JobInfo is made.
                if (!File.Exists(sourceFile.Filename))
                    throw new FileNotFoundException("A source file of the job does not exist.", sourceFile.Filename);
                SourceFiles.Add(sourceFile);
            }
        }

        public string InfFile { get; private set; }
        public IList<SourceFileInfo> SourceFiles { get; private set; }
        public IList<TitleReplacement> TitleReplacements { get; private set; }

        public void SaveInf(string infFile)
        {
            var data = Data.CreateDataStorage();
            // Sections are numbered by list position, so removing an entry renumbers the ones
            // after it and the file stays readable by the constructor's gap-free loop.
            for (var i = 0; i < SourceFiles.Count; i++)
            {
                var section = i + "\\";
                // Filename already holds the path joined on reading, so the saved file names the
                // spool files by that path.
                data.SetValue(section + "SpoolFileName", SourceFiles[i].Filename);
                // Null texts are written as empty values, which read back as empty strings.
                data.SetValue(section + "PrinterName", SourceFiles[i].PrinterName ?? "");
                data.SetValue(section + "DocumentTitle", SourceFiles[i].DocumentTitle ?? "");
                data.SetValue(section + "UserName", SourceFiles[i].Author ?? "");
                data.SetValue(section + "WinStation", SourceFiles[i].WinStation ?? "");
                data.SetValue(section + "ClientComputer", SourceFiles[i].ClientComputer ?? "");
                data.SetValue(section + "JobCounter", SourceFiles[i].JobCounter.ToString(CultureInfo.InvariantCulture));
            }

            var iniStorage = new IniStorage();
            iniStorage.SetData(data);
            iniStorage.WriteData(infFile);
        }

        /// <summary>
        /// A missing key gives an empty string instead of the KeyNotFoundException that
        /// Data.GetValue throws.
        /// </summary>
        private static string Value(Data data, string key)
        {
            string value;
            return data.Values.TryGetValue(key, out value) ? value : "";
        }
    }
}
