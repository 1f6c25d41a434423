using System;
using System.IO;
using System.Linq;

namespace taldario.PDFCreator.Core.Ghostscript
{
    /// <summary>
    /// Finds Ghostscript's console program on the PATH.
    /// </summary>
    public class GhostscriptDiscovery
    {
        private static readonly string[] ProgramNames = { "gswin64c.exe", "gswin32c.exe", "gs" };

        /// <summary>
        /// The full path of the program, or null when there is none.
        /// </summary>
        public string GetBestGhostscriptInstance()
        {
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator);
            return ProgramNames
                .SelectMany(name => folders.Where(folder => folder != "").Select(folder => Path.Combine(folder, name)))
                .FirstOrDefault(File.Exists);
        }
    }
}
