// Stand-in for the SystemWrapper package, which is not served here: the interfaces and wrappers
// that JobFinder and WorkerManager use, with only the members they call, handing on to System.IO.
using System.IO;
using SystemInterface.IO;

namespace SystemInterface.IO
{
    public interface IDirectory
    {
        bool Exists(string path);
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
    }

    public interface IFile
    {
        bool Exists(string path);
    }
}

namespace SystemWrapper.IO
{
    public class DirectoryWrap : IDirectory
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }
    }

    public class FileWrap : IFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
