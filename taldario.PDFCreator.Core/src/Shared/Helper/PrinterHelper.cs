/*
 * Lists the printers whose registry entry names the port in PortName, by walking the printer
 * subkeys under the HKLM print key; a machine without that key yields an empty list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace taldario.PDFCreator.Shared.Helper
{
    /// <summary>
    /// Reads the installed printers from HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers.
    /// </summary>
    public class PrinterHelper
    {
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        private const string PortName = "pdfcmon";

        /// <summary>
        /// The printers that print to the pdfcmon port.
        /// </summary>
        public ICollection<string> GetPDFCreatorPrinters()
        {
            var printers = new List<string>();
            using (var printersKey = Registry.LocalMachine.OpenSubKey(PrintersKey))
            {
                // A missing printers key is not an error, so the empty list is returned.
                if (printersKey == null)
                    return printers;

                foreach (var printerName in printersKey.GetSubKeyNames())
                {
                    using (var printerKey = printersKey.OpenSubKey(printerName))
                    {
                        var port = printerKey.GetValue("Port") as string;
                        // The port is compared ignoring case, so "PDFCMON" also matches, and a
                        // printer with no Port value gives null and is skipped. A matching printer
                        // is added under its Name value, or under its subkey name when Name is
                        // absent.
                        if (string.Equals(port, PortName, StringComparison.OrdinalIgnoreCase))
                            printers.Add(printerKey.GetValue("Name", printerName) as string);
                    }
                }
            }
            return printers;
        }
    }
}
