/*
 * Checks that the running server converts both a job already lying in the spool at start and one
 * announced later over its pipe, naming each PDF after its document title.
 */
using System.IO;
using taldario.PDFCreator.Server;
using taldario.PDFCreator.Utilities.Communication;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class ConversionTests : ServerEnvironment
    {
        [Fact]
        public void JobsFromTheSpoolAndThePipe_BecomePdfsNamedAfterTheirTitles()
        {
            var server = new PDFCreatorServer(SaveQueueSettings(TargetFolder));
            // This title carries an application prefix, yet it is expected to name its file
            // Report, as the piped one does.
            MakeJob(Path.Combine(SpoolFolder, "job1"), "job1", "Microsoft Word - Report.docx", MappedPrinter, "Spooled page");

            server.Start();
            try
            {
                var pipedJob = MakeJob(Path.Combine(SpoolFolder, "job2"), "job2", "Report.docx", MappedPrinter, "Piped page");
                Assert.True(PipeClient.CreatePipeClient("PDFCreator-Server").SendMessage("NewJob|" + pipedJob));

                // The second PDF gets _2. Both files are read below, so which job takes which name
                // does not matter. WaitFor gives up after 60 seconds.
                Assert.True(WaitFor(() => File.Exists(Path.Combine(TargetFolder, "Report_2.pdf")) && Directory.GetFileSystemEntries(SpoolFolder).Length == 0));
            }
            finally
            {
                server.Stop();
            }

            var texts = ReadPdfText(Path.Combine(TargetFolder, "Report.pdf")) + ReadPdfText(Path.Combine(TargetFolder, "Report_2.pdf"));
            Assert.Contains("Spooled page", texts);
            Assert.Contains("Piped page", texts);
            Assert.False(server.IsRunning);
        }
    }
}
