/*
 * Runs the print job source program under mono on .inf files and checks where each job ends up. A
 * job is moved into the spool and converted when the server runs, and left in unique spool folders
 * when it does not. It stays in place when its source files can't be moved together.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using taldario.PDFCreator.Core.Jobs;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class PrintJobSourceTests : ServerEnvironment
    {
        private void RunPrintJobSource(string infFile)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taldario.PDFCreatorServer.PrintJobSource.exe");
            // The argument is quoted as a whole, so a path with spaces stays one argument.
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" \"/InfoDataFile=" + infFile + "\"") { UseShellExecute = false };
            // Sends the program's event log writes into the test folder.
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Folder, "EventLog");
            using (var process = Process.Start(startInfo))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void NewJob_IsMovedIntoTheSpool_AndConvertedByTheRunningServer()
        {
            var server = new PDFCreatorServer(SaveQueueSettings(TargetFolder));
            server.Start();
            try
            {
                var infFile = MakeJob(Path.Combine(Folder, "printed"), "letter", "Letter.txt - Editor", MappedPrinter, "Printed page");

                RunPrintJobSource(infFile);

                // The .inf is gone from its printed folder, so the job was moved, not copied.
                Assert.False(File.Exists(infFile));
                Assert.True(WaitFor(() => File.Exists(Path.Combine(TargetFolder, "Letter.pdf")) && !Directory.Exists(Path.Combine(SpoolFolder, "letter"))));
            }
            finally
            {
                server.Stop();
            }
            Assert.Contains("Printed page", ReadPdfText(Path.Combine(TargetFolder, "Letter.pdf")));
        }

        [Fact]
        public void WithoutServer_JobsStayInTheSpool_InUniqueFoldersNamingTheirFilesByBareNames()
        {
            RunPrintJobSource(MakeJob(Path.Combine(Folder, "first"), "letter", "First", MappedPrinter, "page"));
            RunPrintJobSource(MakeJob(Path.Combine(Folder, "second"), "letter", "Second", MappedPrinter, "page"));
            // Both jobs are named letter, so the second lands in letter_2. Running the program on
            // that spooled .inf must not add a third folder.
            var spooledInf = Path.Combine(SpoolFolder, "letter_2", "letter.inf");
            RunPrintJobSource(spooledInf);

            Assert.Equal(new[] { "letter", "letter_2" }, Directory.GetDirectories(SpoolFolder).Select(Path.GetFileName).OrderBy(n => n));
            // The moved .inf names its spool file by its bare name, and JobInfo resolves it
            // against the .inf's own folder.
            Assert.Contains("SpoolFileName=letter.ps", File.ReadAllText(spooledInf));
            var jobInfo = new JobInfo(spooledInf);
            Assert.Equal("Second", jobInfo.SourceFiles.Single().DocumentTitle);
            Assert.Equal(Path.Combine(SpoolFolder, "letter_2", "letter.ps"), jobInfo.SourceFiles.Single().Filename);
            Assert.False(Directory.EnumerateFiles(Path.Combine(Folder, "second")).Any());
        }

        [Fact]
        public void JobThatCannotBeMovedWhole_StaysWhereItWas()
        {
            var infFile = MakeJob(Path.Combine(Folder, "a"), "page", "Two pages", MappedPrinter, "page");
            MakeJob(Path.Combine(Folder, "b"), "page", "Two pages", MappedPrinter, "page");
            // Appends a second source file, also named page.ps, from folder b, in the UTF-16
            // encoding of the .inf.
            File.AppendAllText(infFile, "[1]\nSpoolFileName=../b/page.ps\nPrinterName=" + MappedPrinter + "\n", Encoding.Unicode);

            RunPrintJobSource(infFile);

            // The .inf keeps both entries and no spool folder exists, so nothing was moved.
            Assert.Equal(2, new JobInfo(infFile).SourceFiles.Count);
            Assert.Empty(Directory.GetDirectories(SpoolFolder));
        }
    }
}
