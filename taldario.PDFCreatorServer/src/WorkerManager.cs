/*
 * Runs conversion jobs on the bounded thread pool and lets the polling thread wait for free
 * capacity. Finished pool threads set WorkerResetEvent, which WaitForAvailableWorker blocks on
 * when no slot is free. On its pool thread, a job is skipped if its inf file no longer exists.
 * Otherwise a job built by PrintJobFactory is run and its outcome is logged with details from the
 * first source file and the first output file.
 */
#region

using System;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Server.Factories;
using taldario.PDFCreator.Server.Threading;
using taldario.PDFCreator.Server.Wrapper;
using SystemInterface.IO;
using SystemWrapper.IO;

#endregion

namespace taldario.PDFCreator.Server
{
    public class WorkerManager
    {

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private AutoResetEventWrapper _workerResetEvent = new AutoResetEventWrapper(false);
        /// <summary>
        /// Used for the inf and output file existence checks; being a public field, it can be
        /// replaced.
        /// </summary>
        public IFile File = new FileWrap();

        public WorkerManager(int numberOfWorkers)
        {
            ThreadPool = new CustomThreadPool(numberOfWorkers);
            // Each finished pool thread sets WorkerResetEvent through WorkerAvailable.
            ThreadPool.ThreadFinishedEventHandler += WorkerAvailable;
            PrintJobFactory = new GhostScriptJobFactory();
        }

        public IThreadPool ThreadPool { get; set; }

        /// <summary>
        /// WorkerAvailable and PrintQueueManager.StopPollingQueues both read the event through this
        /// property, so a replacement is used by both.
        /// </summary>
        public AutoResetEventWrapper WorkerResetEvent
        {
            get { return _workerResetEvent; }
            set
            {
                _workerResetEvent = value;
            }
        }

        public IPrintJobFactory PrintJobFactory { get; set; }

        private void WorkerAvailable(object sender, EventArgs e)
        {
            WorkerResetEvent.Set();
        }

        /// <summary>
        /// Returns true at once when a slot is free, without touching the event.
        /// </summary>
        private bool HasAvailableWorker()
        {
            if (ThreadPool.GetAvailableThreads() > 0)
            {
                return true;
            }

            // Counts again after the Reset, as a worker that finished before it had its signal
            // cleared.
            WorkerResetEvent.Reset();
            return ThreadPool.GetAvailableThreads() > 0;
        }

        public virtual void WaitForAvailableWorker()
        {
            if (!HasAvailableWorker())
            {
                // Woken by the next finishing worker or by StopPollingQueues, which sets this
                // event directly.
                WorkerResetEvent.WaitOne();
            }
        }

        public virtual void MakeWorkerDoWork(IJobInfo jobInfo, ConversionProfile profile)
        {
            // When the pool is full, the pool throws NoWorkerException, which the caller handles
            // by requeuing. The lambda carries the job and profile to the pool thread.
            ThreadPool.StartThread(() => DoWork(jobInfo, profile));
        }

        private void DoWork(IJobInfo jobInfo, ConversionProfile profile)
        {
            // A job whose inf file is gone is dropped without any log entry.
            if (!File.Exists(jobInfo.InfFile))
            {
                return;
            }
            // Used only in log messages; it stays 0 when there is no first source file.
            var jobNumber = 0;
            try
            {
                jobNumber = jobInfo.SourceFiles.First().JobCounter;
            }
            catch (Exception)
            {
            }

            // Declared outside the try so the error log can include output details when the
            // failure came after the job was built; while it is null, only source details are
            // written.
            IJob printJob = null;
            try
            {
                printJob = PrintJobFactory.BuildPrintJob(jobInfo, profile);
                printJob.RunJob();

                var jobInfoMessage = BuildJobInfoString(jobInfo, printJob);

                if (printJob.Success)
                {
                    _logger.Info("Successfully completed print job {0}: \n{1}", jobNumber, jobInfoMessage);
                }
                else
                {
                    _logger.Warn("Print job {0} was not successful: {1}\n{2}", jobNumber, printJob.ErrorMessage, jobInfo.InfFile);
                }
            }
            catch (Exception e)
            {
                _logger.Error("An error occured during print job {0}: {1} \n{2}",
                    jobNumber, e,
                    BuildJobInfoString(jobInfo, printJob));
            }
        }

        /// <summary>
        /// Source details come from the first source file only, and output details from the first
        /// output file.
        /// </summary>
        private string BuildJobInfoString(IJobInfo jobInfo, IJob job)
        {
            var sb = new StringBuilder();
            var firstSourceFile = jobInfo.SourceFiles[0];
            sb.AppendLine(string.Format("InfFile: {0}", jobInfo.InfFile));
            sb.AppendLine(string.Format("DocumentTitle: {0}", firstSourceFile.DocumentTitle));
            sb.AppendLine(string.Format("UserName: {0}", firstSourceFile.Author));
            sb.AppendLine(string.Format("WinStation: {0}", firstSourceFile.WinStation));
            sb.AppendLine(string.Format("ClientComputer: {0}", firstSourceFile.ClientComputer));
            sb.AppendLine(string.Format("PrinterName: {0}", firstSourceFile.PrinterName));

            if (job == null)
                return sb.ToString();

            var outputFileName = job.OutputFiles.FirstOrDefault();
            sb.AppendLine(string.Format("OutputFile: {0}", outputFileName));
            sb.AppendLine(string.Format("OutputFile exists: {0}", File.Exists(outputFileName)));

            return sb.ToString();
        }
    }
}
