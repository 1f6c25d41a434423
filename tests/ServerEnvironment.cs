using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using taldario.PDFCreator.Server;
using taldario.PDFCreator.Server.Factories;
using taldario.PDFCreator.Server.Settings;

namespace taldario.PDFCreator.Server.Tests
{
    /// <summary>
    /// A machine for the server: windir points into the test folder, so the spool is
    /// &lt;folder&gt;/Temp/PDFCreator Server/Spool; printers are registered in the registry.
    /// </summary>
    public class ServerEnvironment : TestEnvironment
    {
        public const string MappedPrinter = "PDF Printer";

        public ServerEnvironment()
        {
            Environment.SetEnvironmentVariable("windir", Folder);
            SpoolFolder = Path.Combine(Folder, "Temp", "PDFCreator Server", "Spool");
            TargetFolder = Path.Combine(Folder, "Output");
        }

        public string SpoolFolder { get; private set; }
        public string TargetFolder { get; private set; }

        public static void RegisterPrinter(string name, string port)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + name))
            {
                key.SetValue("Name", name);
                key.SetValue("Port", port);
            }
        }

        /// <summary>
        /// Saves a queue with the target folder and the template &lt;Title&gt;, the mapped printer
        /// pointing at it, and loads the settings as the service does.
        /// </summary>
        public SettingsManager SaveQueueSettings(string targetFolder)
        {
            RegisterPrinter(MappedPrinter, "pdfcmon");
            var settingsManager = new SettingsManager();
            settingsManager.LoadSettings();
            var queue = new Queue { Id = settingsManager.GetNewQueueId(), Name = "Documents" };
            queue.ConversionProfile = ConversionProfileFactory.BuildConversionProfile();
            queue.ConversionProfile.AutoSave.TargetDirectory = targetFolder;
            settingsManager.Settings.Queues.Add(queue);
            settingsManager.Settings.GeneralSettings.PrinterMappings[0].QueueId = queue.Id;
            settingsManager.SaveSettings(settingsManager.Settings);

            var loadedSettingsManager = new SettingsManager();
            loadedSettingsManager.LoadSettings();
            return loadedSettingsManager;
        }

        /// <summary>
        /// Writes a PostScript page with the text and an .inf file naming it; returns the .inf.
        /// </summary>
        public static string MakeJob(string folder, string name, string title, string printer, string text)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".ps"),
                "%!PS\n/Helvetica findfont 24 scalefont setfont 72 700 moveto (" + text + ") show showpage\n");
            var infFile = Path.Combine(folder, name + ".inf");
            File.WriteAllText(infFile, "[0]\nSpoolFileName=" + name + ".ps\nPrinterName=" + printer +
                "\nDocumentTitle=" + title + "\nUserName=tester\nClientComputer=client1\nJobCounter=1\n", Encoding.Unicode);
            return infFile;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(60))
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// The text of a PDF file, read by Ghostscript.
        /// </summary>
        public static string ReadPdfText(string pdfFile)
        {
            var startInfo = new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=txtwrite -sOutputFile=- \"" + pdfFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }
    }
}
