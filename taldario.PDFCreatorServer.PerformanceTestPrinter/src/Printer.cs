/*
 * Prints one RTF document to a named printer a set number of times, taking the printer name, job
 * count, document path and an optional "log" switch from the command line. Main hands control to
 * Run, which calls PrintDocuments; PrintDocuments parses the arguments, checks the file, builds
 * one RtfPrinter and calls its Print once per job. Any exception from parsing, loading or printing
 * is logged as fatal and sets exit code 1.
 */
#region

using System;
using System.IO;
using NLog;
using taldario.PDFCreator.Shared.Helper.Logging;
using taldario.PDFCreator.Utilities;

#endregion

namespace taldario.PDFCreator.Server.PerformanceTest.Printer
{
    public class Printer
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The WPF controls created in RtfPrinter, such as RichTextBox and PrintDialog, can only be
        /// created on an STA thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var printer = new Printer();
            printer.Run(args);
        }

        private void Run(string[] args)
        {
            try
            {
                PrintDocuments(args);
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex);
                // A nonzero exit code tells the calling process that printing failed; "done
                // printing" below is still logged after a failure.
                Environment.ExitCode = 1;
            }

            _logger.Info("done printing");
        }

        private void PrintDocuments(string[] args)
        {
            var commandLine = new CommandLineParser(args);
            var printerName = commandLine.GetArgument("PrinterName");
            // Logging is set up before the first Info call so that the settings message reaches
            // the file.
            if (commandLine.HasArgument("log"))
            {
                InitLogging(printerName);
            }

            // A missing or non-numeric value throws here and ends up in Run's handler; zero or a
            // negative count prints nothing.
            var numberOfJobs = int.Parse(commandLine.GetArgument("NumberOfJobs"));
            var rtfPath = commandLine.GetArgument("Document");

            _logger.Info("Printer initialized with \r\nPrintername: {0} \r\nNumber of Jobs: {1}\r\nDocument: {2}",
                printerName, numberOfJobs, rtfPath);

            if (!File.Exists(rtfPath))
                throw new FileNotFoundException(string.Format("Document to print not found in:  {0}", rtfPath));

            var printer = new RtfPrinter(printerName, rtfPath);

            for (var i = 0; i < numberOfJobs; i++)
            {
                printer.Print();
            }
        }

        private static void InitLogging(string printerName)
        {
            // The path resolves against the current working directory, e.g. printer "Printer1"
            // gives "<cwd>\Printer1.log".
            var logFilePath = Path.GetFullPath(printerName + ".log");
            LoggingHelper.InitFileLogger("PerformanceTestPrinter", LogLevel.Info, logFilePath);
        }
    }
}
