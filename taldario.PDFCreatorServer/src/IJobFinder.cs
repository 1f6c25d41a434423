/*
 * Contract to look for spooled jobs, with a settable action that takes a string.
 */
using System;

namespace taldario.PDFCreator.Server
{
    // ReSharper disable once InconsistentNaming
    public interface IJobFinder
    {
        Action<string> HandleJobAction { get; set; }
        void FindSpooledJobs();
    }
}
