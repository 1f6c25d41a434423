/*
 * Runs a delegate on a background thread and reports its end through OnThreadFinished. The finally
 * block raises the event whether the work returned or threw. The event arguments carry the thread
 * object itself, so a handler can tell which one ended.
 */
using System;
using System.Threading;

namespace taldario.PDFCreator.Utilities.Threading
{
    public interface ISynchronizedThread
    {
        event EventHandler<ThreadFinishedEventArgs> OnThreadFinished;
        void Start();
    }

    /// <summary>
    /// A thread that raises OnThreadFinished when its work has ended, also when the work threw.
    /// </summary>
    public class SynchronizedThread : ISynchronizedThread
    {
        private readonly ThreadStart _threadStart;
        private readonly Thread _thread;

        public SynchronizedThread(ThreadStart threadStart)
        {
            _threadStart = threadStart;
            // Background, so running work does not keep the process alive at exit.
            _thread = new Thread(Run) { IsBackground = true };
        }

        public event EventHandler<ThreadFinishedEventArgs> OnThreadFinished;

        /// <summary>
        /// Handlers belong on OnThreadFinished before Start, as the event is raised on the worker
        /// thread as soon as the delegate ends.
        /// </summary>
        public void Start()
        {
            _thread.Start();
        }

        private void Run()
        {
            try
            {
                _threadStart();
            }
            finally
            {
                OnThreadFinished?.Invoke(this, new ThreadFinishedEventArgs(this));
            }
        }
    }

    public class ThreadFinishedEventArgs : EventArgs
    {
        public ThreadFinishedEventArgs(ISynchronizedThread synchronizedThread)
        {
            SynchronizedThread = synchronizedThread;
        }

        public ISynchronizedThread SynchronizedThread { get; private set; }
    }
}
