using System;

namespace taldario.PDFCreator.Shared.Helper
{
    public static class MailSignatureHelper
    {
        /// <summary>
        /// The line appended to e-mails that carry a converted file; empty when not wanted.
        /// </summary>
        public static string ComposeMailSignature(bool mailSignature)
        {
            if (!mailSignature)
                return "";
            return Environment.NewLine + Environment.NewLine + "Converted to PDF by the taldario print server.";
        }
    }
}
