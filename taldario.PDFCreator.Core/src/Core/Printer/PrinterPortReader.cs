using Microsoft.Win32;

namespace taldario.PDFCreator.Core.Printer
{
    /// <summary>
    /// Reads a port of the pdfcmon print monitor from
    /// HKLM\SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\Ports\&lt;port name&gt;.
    /// </summary>
    public class PrinterPortReader
    {
        private const string PortsKey = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\pdfcmon\Ports\";

        /// <summary>
        /// Null when the port is not there.
        /// </summary>
        public PrinterPort ReadPrinterPort(string portName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(PortsKey + portName))
            {
                if (key == null)
                    return null;
                return new PrinterPort { TempFolderName = key.GetValue("TempFolderName", portName) as string };
            }
        }
    }

    public class PrinterPort
    {
        /// <summary>
        /// The port's folder below the machine's temp folder.
        /// </summary>
        public string TempFolderName { get; set; }
    }
}
