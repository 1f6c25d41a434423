/*
 * Tests of how the print server routes, schedules and names jobs. A job is expected to reach a
 * queue only through a printer mapping whose profile has an autosave target. The worker pool must
 * refuse work past its limit and give the slot back when a thread ends, and a refused job must be
 * retried by queue polling. Output paths must come from the file name template with its tokens
 * filled in, made valid and shortened. Two nested doubles force a race timing and a refusal that a
 * real pool or event would hit only by chance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Core.Settings.Enums;
using taldario.PDFCreator.Server.Factories;
using taldario.PDFCreator.Server.Settings;
using taldario.PDFCreator.Server.Threading;
using taldario.PDFCreator.Server.Wrapper;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class ServerRulesTests : ServerEnvironment
    {
        [Fact]
        public void Jobs_AreQueuedOnlyForMappedPrintersWhoseQueueHasATargetDirectory()
        {
            var settings = new Settings.Settings(null);
            // Queue 0 gets a profile with a target location and queue 1 one without, so only the
            // first is expected to become a print queue.
            settings.Queues.Add(new Queue { Id = 0, Name = "Saved", ConversionProfile = ConversionProfileFactory.BuildConversionProfileWithDummyTargetLocation() });
            settings.Queues.Add(new Queue { Id = 1, Name = "Nowhere", ConversionProfile = ConversionProfileFactory.BuildConversionProfile() });
            settings.GeneralSettings.PrinterMappings.Add(new PrinterMapping { PrinterName = "Saving", QueueId = 0 });
            settings.GeneralSettings.PrinterMappings.Add(new PrinterMapping { PrinterName = "Not saving", QueueId = 1 });
            settings.GeneralSettings.NumberOfThreads = 1;
            var printQueueManager = new PrintQueueManager();
            printQueueManager.Initialize(settings);

            // One job per mapped printer and one from a printer with no mapping; only the job from
            // Saving should end up queued.
            foreach (var printer in new[] { "Saving", "Not saving", "Unmapped" })
                printQueueManager.AddJobInfoToCorrectQueue(new JobInfo(MakeJob(Path.Combine(Folder, printer), "job", "Title", printer, "page")));

            IJobInfo queued;
            // Single asserts that the Nowhere queue, which has no target, produced no print queue
            // at all.
            Assert.Equal("Saved", printQueueManager.PrintQueues.Single().Name);
            Assert.True(printQueueManager.PrintQueues[0].TryDequeue(out queued));
            Assert.Equal("Saving", queued.SourceFiles[0].PrinterName);
            // A second dequeue fails, showing the jobs from Not saving and Unmapped were dropped
            // rather than queued.
            Assert.False(printQueueManager.PrintQueues[0].TryDequeue(out queued));

            var jobWithoutFile = MakeJob(Path.Combine(Folder, "missing"), "job", "Title", "Saving", "page");
            // With the job's .ps file gone, building its job info is expected to throw
            // FileNotFoundException.
            File.Delete(Path.Combine(Folder, "missing", "job.ps"));
            Assert.Throws<FileNotFoundException>(() => new JobInfoFactory().BuildJobInfo(jobWithoutFile));
        }

        [Fact]
        public void ThreadPool_RefusesWorkBeyondItsLimit_AndFreesTheSlotWhenAThreadEnds()
        {
            // A pool with one thread, so the first StartThread takes the only slot.
            var threadPool = new CustomThreadPool(1);
            var finished = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            threadPool.ThreadFinishedEventHandler += (sender, args) => finished.Set();

            // The thread blocks on release so the slot stays taken while the refusal is checked.
            threadPool.StartThread(() => release.Wait());
            Assert.Equal(0, threadPool.GetAvailableThreads());
            Assert.Throws<NoWorkerException>(() => threadPool.StartThread(() => { }));

            release.Set();
            // The free count is read only after ThreadFinishedEventHandler has fired, and the 10
            // second cap makes a stuck thread fail the test instead of hanging it.
            Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(1, threadPool.GetAvailableThreads());
        }

        [Fact]
        public void WaitForAvailableWorker_Returns_WhenTheLastWorkerFinishesJustBeforeTheEventIsReset()
        {
            // This event reproduces the race where the finishing worker signals just before
            // WaitForAvailableWorker resets the event.
            var resetEvent = new EventResetAfterTheWorkerFinished();
            var workerManager = new WorkerManager(1) { WorkerResetEvent = resetEvent };
            workerManager.ThreadPool.StartThread(() => resetEvent.WorkerMayFinish.Wait());

            // A background thread with a timed Join turns a deadlock into a failed assertion, and
            // the process can still exit.
            var waiter = new Thread(workerManager.WaitForAvailableWorker) { IsBackground = true };
            waiter.Start();
            Assert.True(waiter.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void JobRefusedWithNoWorkerException_IsQueuedAgainAndStartedLater()
        {
            var settings = new Settings.Settings(null);
            settings.Queues.Add(new Queue { Id = 0, Name = "Saved", ConversionProfile = ConversionProfileFactory.BuildConversionProfileWithDummyTargetLocation() });
            settings.GeneralSettings.PrinterMappings.Add(new PrinterMapping { PrinterName = "Saving", QueueId = 0 });
            var printQueueManager = new PrintQueueManager();
            printQueueManager.Initialize(settings);
            // The substitute pool throws NoWorkerException on its first StartThread, so the job
            // has to be put back and tried again.
            var threadPool = new ThreadPoolRefusingFirstJob();
            printQueueManager.WorkerManager.ThreadPool = threadPool;

            printQueueManager.AddJobInfoToCorrectQueue(new JobInfo(MakeJob(Folder, "job", "Title", "Saving", "page")));
            printQueueManager.StartPollingQueues();
            try
            {
                Assert.True(threadPool.Started.Wait(TimeSpan.FromSeconds(10)));
                // Two calls: the refused first attempt and the retry that started.
                Assert.Equal(2, threadPool.Calls);
            }
            finally
            {
                // Polling is stopped in finally so a failed assertion does not leave polling
                // running.
                printQueueManager.StopPollingQueues();
            }
        }

        [Fact]
        public void OutputFileName_IsTheTemplateWithTokensReplaced_ValidAndShortEnough()
        {
            // The simple replacement strips .docx from the title before it enters the template.
            var titleReplacements = new List<TitleReplacement> { new TitleReplacement(ReplacementType.Simple, ".docx", "") };
            var jobInfo = new JobInfo(MakeJob(Folder, "job", "Plan: 2026/27.docx", MappedPrinter, "page"), titleReplacements);
            var profile = ConversionProfileFactory.BuildConversionProfile();
            profile.AutoSave.TargetDirectory = Path.Combine(Folder, "<ClientComputer>");
            profile.FileNameTemplate = "<Title> by <Author> on <PrinterName>";

            var job = new GhostScriptJobFactory().BuildPrintJob(jobInfo, profile);

            // Worked example: the title loses .docx, then ':' and '/' become '_', <ClientComputer>
            // in the directory becomes client1, and .pdf is appended.
            Assert.Equal(Path.Combine(Folder, "client1", "Plan_ 2026_27 by tester on PDF Printer.pdf"), job.OutputFilenameTemplate);
            Assert.True(job.AutoCleanUp);

            jobInfo.SourceFiles[0].DocumentTitle = new string('x', 300);
            profile.FileNameTemplate = "<Title>";
            var shortened = new GhostScriptJobFactory().BuildPrintJob(jobInfo, profile).OutputFilenameTemplate;
            // A 300-character title is cut so the whole path is 259 characters, with (...) marking
            // the cut before the extension.
            Assert.Equal(259, shortened.Length);
            Assert.EndsWith("x(...).pdf", shortened);

            // A 260-character directory name alone is too long, so shortening the file name cannot
            // help and an IOException is expected.
            profile.AutoSave.TargetDirectory = Path.Combine(Folder, new string('d', 260));
            Assert.Throws<IOException>(() => new GhostScriptJobFactory().BuildPrintJob(jobInfo, profile));
        }

        /// <summary>
        /// Reset first releases the blocked worker, then waits until Set has been called, and only
        /// then resets, so the Set from the finishing worker is wiped out by the Reset that follows
        /// it.
        /// </summary>
        private class EventResetAfterTheWorkerFinished : AutoResetEventWrapper
        {
            public readonly ManualResetEventSlim WorkerMayFinish = new ManualResetEventSlim();
            private readonly ManualResetEventSlim _workerFinished = new ManualResetEventSlim();

            public EventResetAfterTheWorkerFinished() : base(false)
            {
            }

            public override void Set()
            {
                base.Set();
                _workerFinished.Set();
            }

            public override void Reset()
            {
                WorkerMayFinish.Set();
                _workerFinished.Wait();
                base.Reset();
            }
        }

        /// <summary>
        /// Pool double that always reports one free thread but refuses the first start and counts
        /// every call.
        /// </summary>
        private class ThreadPoolRefusingFirstJob : IThreadPool
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public int Calls;

            public EventHandler ThreadFinishedEventHandler { get; set; }

            public int GetAvailableThreads()
            {
                return 1;
            }

            public void StartThread(ThreadStart threadStart)
            {
                // Pre-increment makes the first call see 1 and throw; every later call only
                // signals Started.
                if (++Calls == 1)
                    throw new NoWorkerException();
                Started.Set();
            }
        }
    }
}
