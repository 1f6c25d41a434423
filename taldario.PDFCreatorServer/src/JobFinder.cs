/*
 * Finds print jobs left in a spool folder and hands each one to a callback set by the caller. The
 * spool folder is the "Spool" subfolder of the temp folder from the injected provider. It is
 * searched recursively for .inf files, and each full path goes to HandleJobAction in the order the
 * directory listing returns them.
 */
using System;
using System.IO;
using NLog;
using taldario.PDFCreator.Core.Jobs;
using SystemInterface.IO;
using SystemWrapper.IO;

namespace taldario.PDFCreator.Server
{

    public class JobFinder : IJobFinder
    {
        private Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IDirectory _directory;
        private readonly ITempFolderProvider _tempPathWrapper;

        /// <summary>
        /// The temp folder and the directory access both arrive as interfaces, so the scan can run
        /// against substituted implementations.
        /// </summary>
        public JobFinder(ITempFolderProvider tempPathWrapper, IDirectory directory)
        {
            _tempPathWrapper = tempPathWrapper;
            _directory = directory;
        }

        public JobFinder() : this(new TempPathWrapper(), new DirectoryWrap())
        { }

        /// <summary>
        /// Must be set before FindSpooledJobs; while it is null the scan returns without listing
        /// any files.
        /// </summary>
        public Action<string> HandleJobAction { get; set; }

        public virtual void FindSpooledJobs()
        {
            var spoolFolder = GetSpoolFolder();
            if (!_directory.Exists(spoolFolder))
                return;
            if (HandleJobAction == null)
                return;

            var foundFiles = _directory.GetFiles(spoolFolder, "*.inf", SearchOption.AllDirectories);
            _logger.Info("Looking for existing print jobs in spool. {0} jobs found.", foundFiles.Length);

            foreach (var file in foundFiles)
            {
                _logger.Trace("Found job in spool: {0}", file);
                HandleJobAction(file);
            }
        }

        private string GetSpoolFolder()
        {
            return Path.Combine(_tempPathWrapper.TempFolder, "Spool");
        }
    }
}
