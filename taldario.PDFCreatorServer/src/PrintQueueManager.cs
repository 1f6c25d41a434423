/*
 * Routes incoming jobs to per-queue FIFOs and feeds them to a bounded pool of workers. Initialize
 * builds the worker manager and one PrintJobQueue for each configured queue that has a target
 * directory. AddJobInfoToCorrectQueue maps a job's printer name to a queue and signals
 * QueueResetEvent. StartPollingQueues runs a thread that visits every queue per pass, takes at
 * most one job from each, and hands it to a worker once one is free; it sleeps on the event after
 * a pass that finds nothing. StopPollingQueues clears IsRunning and wakes both waits.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Server.Factories;
using taldario.PDFCreator.Server.Settings;
using taldario.PDFCreator.Server.Threading;
using taldario.PDFCreator.Server.Wrapper;

#endregion

namespace taldario.PDFCreator.Server
{
    public class PrintQueueManager
    {

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private Thread _thread;

        public PrintQueueManager()
        {
            PrintQueues = new List<PrintJobQueue>();
            // Auto-reset, so each Set releases one wait. A Set made while the poller is busy stays
            // signaled, so the next empty pass falls through to another scan instead of sleeping.
            QueueResetEvent = new AutoResetEventWrapper(false);
        }

        public bool IsRunning { get; private set; }

        public WorkerManager WorkerManager { get; set; }

        public IList<PrintJobQueue> PrintQueues { get; private set; }

        public AutoResetEventWrapper QueueResetEvent { get; set; }

        public IList<PrinterMapping> Printers { get; set; }

        /// <summary>
        /// Must run before StartPollingQueues and before jobs arrive, since both use WorkerManager,
        /// Printers and PrintQueues. Queues with an empty target directory are left out, so
        /// mappings to their ids later find no queue.
        /// </summary>
        public virtual void Initialize(Settings.Settings settings)
        {
            WorkerManager = new WorkerManager(settings.GeneralSettings.NumberOfThreads);
            Printers = settings.GeneralSettings.PrinterMappings;

            foreach (var queue in settings.Queues)
            {
                if (queue.ConversionProfile.AutoSave.TargetDirectory == "")
                {
                    _logger.Warn("the queue {0} has no target directory and will not be used.", queue.Name);
                    continue;
                }

                var printJobQueue = new PrintJobQueue(queue.Name, queue.Id, queue.ConversionProfile);
                PrintQueues.Add(printJobQueue);
            }
        }

        /// <summary>
        /// Routing uses only the first source file's printer name, matched exactly. For example,
        /// printer "Invoices" mapped to QueueId 2 puts the job into the queue whose Id is 2. With
        /// no mapping or no such queue, the job is logged and dropped. SingleOrDefault throws if
        /// two mappings share a printer name or two queues share an id.
        /// </summary>
        public virtual void AddJobInfoToCorrectQueue(IJobInfo jobInfo)
        {
            var printerName = jobInfo.SourceFiles[0].PrinterName;

            var printerMapping =
                Printers.SingleOrDefault(
                    p => p.PrinterName == printerName);

            if (printerMapping == null)
            {
                _logger.Warn("No printer named {0} found", printerName);
                return;
            }

            var queueId = printerMapping.QueueId;

            var printJobQueue = PrintQueues.SingleOrDefault(q => q.Id == queueId);

            if (printJobQueue == null)
            {
                _logger.Warn("No queue with id {0} for printer {1} found", queueId, printerMapping.PrinterName);
                return;
            }

            printJobQueue.Enqueue(jobInfo);
            // Wakes the polling thread if it is sleeping after an empty pass.
            QueueResetEvent.Set();
            _logger.Trace("Job added to queue");
        }

        /// <summary>
        /// Throws InvalidOperationException if already running. IsRunning is set before the thread
        /// starts so the loop condition holds on its first check.
        /// </summary>
        public virtual void StartPollingQueues()
        {
            if (IsRunning)
                throw new System.InvalidOperationException();

            IsRunning = true;
            _thread = new Thread(PollQueues);
            _thread.Name = "PrintQueueManager";
            _thread.Start();
        }

        private void PollQueues()
        {
            while (IsRunning)
                PollEachQueue();
        }

        /// <summary>
        /// Each queue gives up at most one job per pass, so one long queue cannot hold back the
        /// others. IsRunning is checked again after the wait because StopPollingQueues also
        /// releases that wait; a job already taken off its queue at that moment is not started or
        /// requeued.
        /// </summary>
        private void PollEachQueue()
        {
            var printJobStarted = false;
            foreach (var jobQueue in PrintQueues)
            {
                IJobInfo printJob;
                if (jobQueue.TryDequeue(out printJob))
                {
                    printJobStarted = true;

                    WorkerManager.WaitForAvailableWorker();

                    if (!IsRunning)
                        break;

                    TryStartJob(printJob, jobQueue.ConversionProfile);
                }
            }

            // Waits only when the whole pass found no job; after a pass that started something,
            // the next pass begins at once.
            if (!printJobStarted)
                QueueResetEvent.WaitOne();
        }

        /// <summary>
        /// A NoWorkerException sends the job back through routing, which puts it at the end of its
        /// queue and sets QueueResetEvent, so the poller tries again. Any other exception is logged
        /// and the job is dropped.
        /// </summary>
        private void TryStartJob(IJobInfo printJob, ConversionProfile profile)
        {
            try
            {
                WorkerManager.MakeWorkerDoWork(printJob, profile);
            }
            catch (NoWorkerException ex)
            {
                AddJobInfoToCorrectQueue(printJob);
                _logger.Warn(ex);
            }
            catch (System.Exception e)
            {
                _logger.Error("ERROR {0}", e);
            }
        }

        /// <summary>
        /// Setting the worker event releases a poller blocked in WaitForAvailableWorker. The
        /// polling thread is not joined, so it may still be finishing a pass when this returns.
        /// </summary>
        public virtual void StopPollingQueues()
        {
            IsRunning = false;
            QueueResetEvent.Set();
            WorkerManager.WorkerResetEvent.Set();
        }
    }
}
