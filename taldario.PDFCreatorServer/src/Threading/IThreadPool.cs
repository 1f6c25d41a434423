using System;
using System.Threading;

namespace taldario.PDFCreator.Server.Threading
{
    /// <summary>
    /// A fixed set of worker threads; callers can check GetAvailableThreads before starting work.
    /// </summary>
    public interface IThreadPool
    {
        /// <summary>
        /// Returns how many free processing threads there are in the pool.
        /// </summary>
        /// <returns>The number of free (waiting) threads</returns>
        int GetAvailableThreads();

        /// <summary>
        /// Starts a new thread to handle the given ThreadStart, if processing thread are available.
        /// </summary>
        /// <param name="threadStart">The thread to be started</param>
        void StartThread(ThreadStart threadStart);

        /// <summary>
        /// This will be called by the each thread
        /// </summary>
        EventHandler ThreadFinishedEventHandler { get; set; }
    }
}
