/*
 * Deletes old entries from a temp working folder under the user's temp path, once at Start and
 * again about once a day after that. The timer fires once; each callback calls Start, which cleans
 * and arms a new timer for another day. Stop and the callback share _timerLock, so a callback that
 * runs after Stop finds a null timer and schedules nothing more.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;

namespace taldario.PDFCreator.Server
{
    public class TempFolderCleaner
    {
        private Timer _timer;
        private readonly object _timerLock = new object();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public void Start()
        {
            CleanTempFiles();
            SetTimer(TimerCallback, TimeSpan.FromDays(1));
        }

        public void Stop()
        {
            lock (_timerLock)
                DisposeTimer();
        }

        private void TimerCallback(object state)
        {
            CleanTempFiles();
            // Start cleans again, so each timer tick cleans twice and replaces _timer without
            // disposing the old one. After Stop the timer is null and no run is scheduled.
            lock (_timerLock)
                if (_timer != null)
                    Start();
        }

        public void CleanTempFiles()
        {
            var appTempPath = Path.Combine(Path.GetTempPath(), @"PDFCreator");
            var pdfCreatorTempPath = Path.Combine(appTempPath, "Temp");
            // Entries older than two days, judged by creation time, are removed.
            CleanFolder(pdfCreatorTempPath, TimeSpan.FromDays(2));
        }

        public void CleanFolder(string folder, TimeSpan minAge)
        {
            if (!Directory.Exists(folder))
                return;

            // Any exception ends the pass at that entry and is only logged at Debug level instead
            // of being passed on.
            try
            {
                DeleteFileSystemEntries(folder, minAge);
            }
            catch (Exception e)
            {
                _logger.Debug("Exception while cleaning up old files: " + e);
            }
        }

        private void DeleteFileSystemEntries(string folder, TimeSpan minAge)
        {
            var directoryInfo = new DirectoryInfo(folder);

            foreach (var subDirInfo in directoryInfo.GetDirectories())
            {
                // A subdirectory is deleted with all its content if it is older than minAge or
                // empty. Files in the folder itself are judged by age only. Files inside
                // subdirectories that are kept are not examined.
                if (DateTime.UtcNow - subDirInfo.CreationTimeUtc > minAge || DirectoryIsEmpty(subDirInfo.FullName))
                {
                    Directory.Delete(subDirInfo.FullName, true);
                    _logger.Trace("Cleaned up old directory: {0}", subDirInfo.FullName);
                }
            }

            foreach (var fileInfo in directoryInfo.GetFiles())
            {
                if (DateTime.UtcNow - fileInfo.CreationTimeUtc > minAge)
                {
                    File.Delete(fileInfo.FullName);
                    _logger.Trace("Cleaned up old file: {0}", fileInfo.FullName);
                }
            }
        }

        private bool DirectoryIsEmpty(string path)
        {
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        private void SetTimer(TimerCallback timerCallback, TimeSpan timeSpan)
        {
            // A period of -1 ms turns off repetition, so the timer fires only once.
            _timer = new Timer(timerCallback, null, timeSpan, TimeSpan.FromMilliseconds(-1));
        }

        private void DisposeTimer()
        {
            if (_timer == null)
                return;

            // Stops any further firing before the timer is disposed.
            _timer.Change(-1, -1);
            _timer.Dispose();
            _timer = null;
        }
    }
}
