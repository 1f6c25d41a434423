/*
 * Signals that the thread pool had no free slot for a new job.
 */
#region

using System;

#endregion

namespace taldario.PDFCreator.Server.Threading
{
    public class NoWorkerException : Exception
    {
        public NoWorkerException()
        {
        }
    }
}
