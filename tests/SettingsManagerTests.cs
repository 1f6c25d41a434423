/*
 * Tests of loading, saving and validating server settings in the registry. An empty registry must
 * give default values plus a queue-less mapping for each printer on the pdfcmon port. Saved
 * settings must load back unchanged and support queue lookup and mapping cleanup, and the error
 * check must report problems in a fixed order.
 */
using System.Linq;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Core.Settings.Enums;
using taldario.PDFCreator.Server.Settings;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class SettingsManagerTests : ServerEnvironment
    {
        [Fact]
        public void LoadSettings_OnAnEmptyRegistry_GivesDefaultsAndUnmappedPdfcmonPrinters()
        {
            RegisterPrinter("PDF One", "pdfcmon");
            RegisterPrinter("PDF Two", "pdfcmon");
            // Laser uses another port and must not get a mapping.
            RegisterPrinter("Laser", "LPT1:");
            var settingsManager = new SettingsManager();

            settingsManager.LoadSettings();

            var generalSettings = settingsManager.Settings.GeneralSettings;
            Assert.Equal(4, generalSettings.NumberOfThreads);
            Assert.Equal(17, generalSettings.TitleReplacement.Count);
            Assert.Equal(new[] { "PDF One", "PDF Two" }, generalSettings.PrinterMappings.Select(m => m.PrinterName).OrderBy(n => n));
            // A QueueId of -1 marks a mapping with no queue, which the error check then reports.
            Assert.All(generalSettings.PrinterMappings, m => Assert.Equal(-1, m.QueueId));
            Assert.Equal(new[] { "The printer PDF One has no queue to print to.", "The printer PDF Two has no queue to print to." },
                settingsManager.CheckSettingsForErrors().OrderBy(e => e));
        }

        [Fact]
        public void SavedSettings_LoadTheSame_AndQueuesAreFoundByIdAndName()
        {
            var settingsManager = SaveQueueSettings(TargetFolder);
            var queue = settingsManager.Settings.Queues.Single();
            // A backslash, a tab and CR LF check that special characters survive the registry
            // round trip.
            settingsManager.Settings.GeneralSettings.TitleReplacement.Add(new TitleReplacement(ReplacementType.Simple, "C:\\new\\tab\t", "\r\n"));
            settingsManager.SaveSettings(settingsManager.Settings);
            // Copy keeps a snapshot that is independent of the manager's live settings.
            var saved = settingsManager.Settings.Copy();

            var loaded = new SettingsManager();
            loaded.LoadSettings();

            Assert.Equal(saved, loaded.Settings);
            Assert.True(loaded.Settings.LoadData(""));
            Assert.Equal(saved, loaded.Settings);
            Assert.Empty(loaded.CheckSettingsForErrors());
            Assert.Equal(queue, loaded.GetQueueById(queue.Id));
            // An unknown id yields the shared DummyQueue instance, whereas an unknown name yields
            // null.
            Assert.Same(loaded.DummyQueue, loaded.GetQueueById(queue.Id + 5));
            Assert.Equal(queue, loaded.GetQueueByName("Documents"));
            Assert.Null(loaded.GetQueueByName("Unknown"));
            // With one queue, the next id is that queue's id plus one.
            Assert.Equal(queue.Id + 1, loaded.GetNewQueueId());

            var mappingsChanged = false;
            loaded.PrinterMappingsChangedAction = () => mappingsChanged = true;
            Assert.Single(loaded.GetMappingsForQueue(queue));
            // Deleting the queue points its mapping back to -1 and raises
            // PrinterMappingsChangedAction.
            loaded.UpdatePrinterMappingsAfterDeletingQueue(queue);
            Assert.True(mappingsChanged);
            Assert.Empty(loaded.GetMappingsForQueue(queue));
            Assert.Equal(-1, loaded.Settings.GeneralSettings.PrinterMappings.Single().QueueId);
        }

        [Fact]
        public void CheckSettingsForErrors_ReportsQueueAndMappingErrors()
        {
            // Saved without a target folder, so the Documents queue has no save location.
            var settingsManager = SaveQueueSettings("");
            var settings = settingsManager.Settings;
            var invalidQueue = new Queue { Id = settingsManager.GetNewQueueId(), Name = "Secret" };
            invalidQueue.ConversionProfile.AutoSave.TargetDirectory = TargetFolder;
            // The user password and the empty template give the Secret queue its errors; the
            // mapping to queue 42 and nine threads add the rest.
            invalidQueue.ConversionProfile.PdfSettings.Security.UserPassword = "user";
            invalidQueue.ConversionProfile.FileNameTemplate = "";
            settings.Queues.Add(invalidQueue);
            settings.GeneralSettings.PrinterMappings.Add(new PrinterMapping { PrinterName = "Gone", QueueId = 42 });
            settings.GeneralSettings.NumberOfThreads = 9;

            // The expected order is mapping errors, then the thread count, then each queue in
            // turn.
            Assert.Equal(new[]
            {
                "The queue assigned to the printer Gone does not exist.",
                "Invalid number of threads.",
                "The queue Documents has no save location.",
                "The settings for the queue Secret still contain errors.",
                "The queue Secret has no filename template."
            }, settingsManager.CheckSettingsForErrors());
        }
    }
}
