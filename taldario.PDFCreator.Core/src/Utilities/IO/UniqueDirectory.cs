using System.IO;

namespace taldario.PDFCreator.Utilities.IO
{
    /// <summary>
    /// Finds a name for a new folder: the given path, or the path with _2, _3 ... appended.
    /// </summary>
    public class UniqueDirectory
    {
        private readonly string _path;

        public UniqueDirectory(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns the first free name; the folder is not created.
        /// </summary>
        public string MakeUniqueDirectory()
        {
            var uniquePath = _path;
            for (var i = 2; Directory.Exists(uniquePath) || File.Exists(uniquePath); i++)
                uniquePath = _path + "_" + i;
            return uniquePath;
        }
    }
}
