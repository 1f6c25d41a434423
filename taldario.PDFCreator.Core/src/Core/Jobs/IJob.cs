using System.Collections.Generic;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Core.Jobs
{
    /// <summary>
    /// A conversion of one job into a PDF file.
    /// </summary>
    public interface IJob
    {
        ConversionProfile Profile { get; }
        TokenReplacer TokenReplacer { get; }
        JobPasswords Passwords { get; }

        /// <summary>
        /// The full path of the output file, before it is made unique.
        /// </summary>
        string OutputFilenameTemplate { get; set; }

        /// <summary>
        /// With AutoCleanUp the job removes its temporary files and its spool files when it ends.
        /// </summary>
        bool AutoCleanUp { get; set; }

        bool Success { get; }
        string ErrorMessage { get; }
        IList<string> OutputFiles { get; }

        void InitMetadata();
        string ComposeOutputFilename();
        void RunJob();
    }

    public class JobPasswords
    {
        public string SmtpPassword { get; set; }
        public string FtpPassword { get; set; }
        public string PdfOwnerPassword { get; set; }
        public string PdfUserPassword { get; set; }
        public string PdfSignaturePassword { get; set; }
    }

    public class JobTranslations
    {
        public string EmailSignature { get; set; }
    }
}
