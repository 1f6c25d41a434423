namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// The folder that holds the spool and the jobs' temporary files.
    /// </summary>
    public interface ITempFolderProvider
    {
        string TempFolder { get; }
    }
}
