namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// One spooled file of a job, read from a numbered section of the .inf file.
    /// </summary>
    public class SourceFileInfo
    {
        public string Filename { get; set; }
        public string PrinterName { get; set; }
        public string DocumentTitle { get; set; }
        public string Author { get; set; }
        public string WinStation { get; set; }
        public string ClientComputer { get; set; }
        public int JobCounter { get; set; }
    }
}
