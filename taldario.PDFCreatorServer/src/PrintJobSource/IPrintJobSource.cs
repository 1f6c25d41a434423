using System;

namespace taldario.PDFCreator.Server.PrintJobSource
{
    /// <summary>
    /// A print job source provides new print jobs. Can be extended to provide new print sources
    /// </summary>
    public interface IPrintJobSource
    {
        /// <summary>
        /// A new print job has arrived, queue it for printing
        /// </summary>
        event EventHandler<JobInfoEventArgs> NewJob;

        /// <summary>
        /// Creates a new print job from an .inf file
        /// </summary>
        /// <param name="infFilePath">Path to the inf file</param>
        void CreateNewPrintJob(string infFilePath);

        /// <summary>
        /// Prepares the source before it raises NewJob.
        /// </summary>
        void Init();
        /// <summary>
        /// Stops the source from providing further jobs.
        /// </summary>
        void Shutdown();
    }
}
