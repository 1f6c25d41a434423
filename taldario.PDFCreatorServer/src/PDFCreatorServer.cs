/*
 * Runs the server. It sets up queues from the settings, listens for new print jobs from a piped
 * job source, picks up jobs already waiting in the spool, and starts queue polling and periodic
 * temp cleanup. Every job goes through CreateNewJobInfo, whether it arrives as an event or is
 * found in the spool. That method builds a job info from the .inf path and the title replacements,
 * then adds it to a queue. Stop detaches and shuts down what Start set up.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Server.Factories;
using taldario.PDFCreator.Server.PrintJobSource;

namespace taldario.PDFCreator.Server
{
    public class PDFCreatorServer
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly TempFolderCleaner _tempFolderCleaner;

        public PDFCreatorServer(ISettingsManager settingsManager, IJobFinder jobFinder)
        {
            SettingsManager = settingsManager;

            PrintJobSource = new PipedPrintJobSource();
            PrintQueueManager = new PrintQueueManager();
            JobInfoFactory = new JobInfoFactory();
            JobFinder = jobFinder;

            _logger.Info("PDFCreator Server version {0} initialized", Assembly.GetExecutingAssembly().GetName().Version);

            _tempFolderCleaner = new TempFolderCleaner();
        }

        /// <summary>
        /// Uses the default JobFinder, which scans the real temp folder.
        /// </summary>
        public PDFCreatorServer(SettingsManager settingsManager)
            :this(settingsManager, new JobFinder())
        {}

        public IJobFinder JobFinder { get; set; }
        public IPrintJobSource PrintJobSource { get; set; }
        public PrintQueueManager PrintQueueManager { get; set; }
        public JobInfoFactory JobInfoFactory { get; set; }
        public ISettingsManager SettingsManager { get; set; }
        public bool IsRunning { get; set; }

        private void HandleNewPrintEvent(object sender, JobInfoEventArgs jobInfoEventArgs)
        {
            CreateNewJobInfo(jobInfoEventArgs.InfFilePath);
        }

        /// <summary>
        /// Only a missing file is caught here: the job is logged and skipped. Any other exception
        /// propagates to the caller, which is FindExistingJobs during the spool scan.
        /// </summary>
        private void CreateNewJobInfo(string infFilePath)
        {
            IJobInfo jobInfo;
            try
            {
                jobInfo = JobInfoFactory.BuildJobInfo(infFilePath, SettingsManager.Settings.GeneralSettings.TitleReplacement);
            }
            catch (FileNotFoundException)
            {
                _logger.Warn("file {0} in jobInfo does not exist!", infFilePath);
                return;
            }

            _logger.Info("Recieved new job:" + infFilePath);

            PrintQueueManager.AddJobInfoToCorrectQueue(jobInfo);
        }

        public void Start()
        {
            PrintQueueManager.Initialize(SettingsManager.Settings);

            PrintJobSource.Init();
            // The handler is subscribed before the spool scan, so jobs that arrive during the scan
            // are still received.
            PrintJobSource.NewJob += HandleNewPrintEvent;

            FindExistingJobs();

            PrintQueueManager.StartPollingQueues();
            IsRunning = true;

            _tempFolderCleaner.Start();
        }

        private void FindExistingJobs()
        {
            try
            {
                // Any exception, including one from CreateNewJobInfo, ends the scan at that file
                // and is only logged, so Start goes on to start polling.
                JobFinder.HandleJobAction = CreateNewJobInfo;
                JobFinder.FindSpooledJobs();
            }
            catch (Exception ex)
            {
                _logger.Error("ERROR {0}", ex);
            }
        }

        public void Stop()
        {
            // Polling stops before the job source is detached. The handler is removed before
            // Shutdown, so the source no longer calls into this server.
            PrintQueueManager.StopPollingQueues();

            PrintJobSource.NewJob -= HandleNewPrintEvent;
            PrintJobSource.Shutdown();
            IsRunning = false;

            _tempFolderCleaner.Stop();
        }
    }
}
