/*
 * Tests of the service class around the converter. Starting the service must fail when the license
 * server refuses the key, and the refusal must reach the event log. The temp folder cleaner must
 * remove only entries more than two days old, and Ghostscript discovery must depend on PATH. The
 * protected service callbacks are reached by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using taldario.LicenseServer;
using taldario.PDFCreator.Server.Wrapper;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class ServiceTests : ServerEnvironment
    {
        [Fact]
        public void ServiceStart_IsRefusedByTheLicenseServer_AndTheRefusalIsLogged()
        {
            var eventLogFolder = Path.Combine(Folder, "EventLog");
            // Mono's event log is redirected to local files under the test folder so the logged
            // message can be read back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLogFolder);
            using (var licenseServer = new RefusingLicenseServer(FreePort()))
            {
                SetServerValue("LicenseServerUrl", licenseServer.BaseUrl);
                SetServerValue("LicenseKey", "KEY-1");
                var service = new PDFCreatorService();

                // Reflection wraps the exception thrown by OnStart in TargetInvocationException,
                // so the message is checked on InnerException.
                var error = Assert.Throws<TargetInvocationException>(() => InvokeServiceMethod(service, "OnStart", new object[] { new string[0] }));
                Assert.Equal("INVALID LICENSE OR ACTIVATION!", error.InnerException.Message);
                InvokeServiceMethod(service, "OnStop", new object[0]);
            }
            // Clearing the NLog configuration closes its targets, so their output is written
            // before the log files are read.
            NLog.LogManager.Configuration = null;

            // All .log files at any depth are joined so the check does not depend on which file
            // holds the entry.
            var eventLog = string.Join("\n", Directory.GetFiles(eventLogFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("Your license is not valid!\nLicense Status: The license server refuses the key KEY-1.", eventLog);
        }

        [Fact]
        public void TempFolderCleaner_DeletesEntriesOlderThanTwoDays()
        {
            var tempFolder = Path.Combine(Path.GetTempPath(), "PDFCreator", "Temp");
            var oldFolder = Path.Combine(tempFolder, "old-" + Guid.NewGuid());
            var oldFile = Path.Combine(tempFolder, "old-" + Guid.NewGuid() + ".ps");
            // newFile sits in a sibling folder, not inside oldFolder, so deleting the old folder
            // cannot take it along.
            var newFile = Path.Combine(oldFolder + "-new", "new.ps");
            Directory.CreateDirectory(Path.Combine(oldFolder, "sub"));
            Directory.CreateDirectory(Path.GetDirectoryName(newFile));
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            // Mono takes the earliest of a file's times as its creation time.
            foreach (var oldEntry in new[] { oldFolder, oldFile })
            {
                File.SetLastWriteTimeUtc(oldEntry, DateTime.UtcNow.AddDays(-3));
                File.SetLastAccessTimeUtc(oldEntry, DateTime.UtcNow.AddDays(-3));
            }

            // Three days back is past the two-day limit, while the new file keeps its current
            // times.
            new TempFolderCleaner().CleanTempFiles();

            Assert.False(Directory.Exists(oldFolder));
            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Directory.Delete(Path.GetDirectoryName(newFile), true);
        }

        [Fact]
        public void GhostscriptMissingFromThePath_IsNotFound()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            Assert.True(new GhostScriptWrapper().HasGhostscriptInstance());
            // With PATH pointing only at the test folder, no Ghostscript instance can be found;
            // finally restores PATH for later tests.
            Environment.SetEnvironmentVariable("PATH", Folder);
            try
            {
                Assert.False(new GhostScriptWrapper().HasGhostscriptInstance());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        private static void InvokeServiceMethod(PDFCreatorService service, string name, object[] arguments)
        {
            // OnStart and OnStop are non-public instance methods, hence the reflection.
            typeof(PDFCreatorService).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, arguments);
        }
    }
}
