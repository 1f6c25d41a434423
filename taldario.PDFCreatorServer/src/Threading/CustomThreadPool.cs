/*
 * Limits concurrent work to a fixed number of threads by keeping a list of the threads it started.
 * StartThread throws NoWorkerException when the list is full; otherwise it adds and starts a
 * synchronized thread. When a thread finishes, it is removed from the list and
 * ThreadFinishedEventHandler is raised, which WorkerManager uses to wake its wait for a free
 * worker.
 */
#region

using System.Collections.Generic;
using System.Threading;
using taldario.PDFCreator.Utilities.Threading;

#endregion

namespace taldario.PDFCreator.Server.Threading
{
    public class CustomThreadPool : IThreadPool
    {
        private readonly int _maxThreads;

        public System.EventHandler ThreadFinishedEventHandler { get; set; }
        private readonly object _lockObject = new object();
        private readonly IList<ISynchronizedThread> _threads = new List<ISynchronizedThread>();

        public CustomThreadPool(int maxThreads)
        {
            _maxThreads = maxThreads;
        }

        /// <summary>
        /// With a maximum of 4 and 3 listed threads, this returns 1.
        /// </summary>
        public int GetAvailableThreads()
        {
            return _maxThreads - _threads.Count;
        }

        public void StartThread(ThreadStart threadStart)
        {
            if (GetAvailableThreads() <= 0)
            {
                throw new NoWorkerException();
            }
            var workerThread = new SynchronizedThread(threadStart);
            lock (_lockObject)
            {
                _threads.Add(workerThread);
            }
            // The handler is attached before Start, so the thread's finish is always reported and
            // its entry removed.
            workerThread.OnThreadFinished += OnThreadFinished;
            workerThread.Start();
        }

        private void OnThreadFinished(object sender, ThreadFinishedEventArgs threadFinishedEventArgs)
        {
            lock (_lockObject)
            {
                _threads.Remove(threadFinishedEventArgs.SynchronizedThread);
            }

            if (ThreadFinishedEventHandler != null)
                ThreadFinishedEventHandler.Invoke(this, new System.EventArgs());
        }
    }
}
