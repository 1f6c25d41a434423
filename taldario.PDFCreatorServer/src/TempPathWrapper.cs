/*
 * Finds the server's temp folder once, on construction: the machine-level TMP variable, else the
 * Temp folder under windir or a fixed Windows path, joined with the temp folder name of the
 * "pdfcmon" printer port or a fixed name.
 */
using System;
using System.IO;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Printer;

namespace taldario.PDFCreator.Server
{
    public class TempPathWrapper : ITempFolderProvider
    {
        public TempPathWrapper()
        {
            // Computed once, so TempFolder never changes for this instance.
            TempFolder = GetTempPath();
        }

        public string TempFolder { get; }

        public string GetTempPath()
        {
            //http://msdn.microsoft.com/en-us/library/aa364991(v=vs.85).aspx
            var tmpPath = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine) ?? Path.Combine(Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows", "Temp");

            return Path.Combine(tmpPath, GetTempFolderName());
        }

        private string GetTempFolderName()
        {
            var port = new PrinterPortReader().ReadPrinterPort("pdfcmon");
            // Falls back to a fixed folder name when the port "pdfcmon" cannot be read.
            if (port == null)
                return "PDFCreator Server";
            return port.TempFolderName;
        }
    }
}
