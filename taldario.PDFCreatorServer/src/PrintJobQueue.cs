/*
 * Holds the pending jobs of one named queue, together with the conversion profile its jobs use.
 * The queue manager adds jobs and its polling thread removes them in arrival order; the concurrent
 * queue lets those threads share it without extra locking.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Linq;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;

#endregion

namespace taldario.PDFCreator.Server
{
    public class PrintJobQueue
    {
        private readonly ConcurrentQueue<IJobInfo> _printJobInfos;

        /// <summary>
        /// Printer mappings refer to this Id through their QueueId.
        /// </summary>
        public PrintJobQueue(string name, int id, ConversionProfile profile)
        {
            Name = name;
            Id = id;
            ConversionProfile = profile;
            _printJobInfos = new ConcurrentQueue<IJobInfo>();
        }

        public string Name { get; private set; }

        public int Id { get; private set; }

        public ConversionProfile ConversionProfile { get; private set; }

        public void Enqueue(IJobInfo jobInfo)
        {
            _printJobInfos.Enqueue(jobInfo);
        }

        public bool TryDequeue(out IJobInfo jobInfo)
        {
            return _printJobInfos.TryDequeue(out jobInfo);
        }

        /// <summary>
        /// Two jobs count as the same when their inf file paths match, ignoring case. It enumerates
        /// a snapshot of the queue, so other threads can keep enqueuing meanwhile.
        /// </summary>
        public bool Contains(IJobInfo jobInfo)
        {
            return _printJobInfos.Any(x => string.Equals(x.InfFile, jobInfo.InfFile, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
