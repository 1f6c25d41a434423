using System;
using System.IO;
using System.Linq;

namespace taldario.PDFCreator.Utilities
{
    public class FileUtil
    {
        /// <summary>
        /// The longest path Windows allows, without the closing zero.
        /// </summary>
        public const int MaxPathLength = 259;

        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();
        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars().Concat(new[] { '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

        public static FileUtil Instance { get; } = new FileUtil();

        /// <summary>
        /// Replaces the characters a file name can't hold by "_".
        /// </summary>
        public string MakeValidFileName(string fileName)
        {
            return new string(fileName.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Replaces the characters a folder path can't hold by "_"; separators and a drive colon stay.
        /// </summary>
        public string MakeValidFolderName(string folderName)
        {
            return new string(folderName.Select(c => InvalidPathChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Shortens the file name of a too long path to fit MaxPathLength, ending it with "(...)".
        /// Throws ArgumentException when the path has no file name, or its folder alone is too long.
        /// </summary>
        public string EllipsisForTooLongPath(string filePath)
        {
            if (filePath.Length <= MaxPathLength)
                return filePath;

            const string ellipsis = "(...)";
            var folder = Path.GetDirectoryName(filePath) ?? "";
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);
            var room = MaxPathLength - folder.Length - 1 - extension.Length - ellipsis.Length;
            if (fileName == "" || room < 1)
                throw new ArgumentException("The folder is too long to hold a file name: " + folder);

            return Path.Combine(folder, fileName.Substring(0, Math.Min(room, fileName.Length)) + ellipsis + extension);
        }
    }
}
