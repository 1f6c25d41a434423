/*
 * Loads, adjusts, saves and queries the server settings kept in the registry under the local
 * machine hive. Loading applies fixed steps in order: it disables email and viewer actions, forces
 * autosave on, fills defaults for a fresh configuration, syncs printer mappings with the installed
 * printers and records the highest queue id. Queue ids come from a static counter shared by all
 * instances. Printer mappings use -1 for "no queue", the same id DummyQueue carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using taldario.DataStorage.Storage;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Core.Settings.Enums;
using taldario.PDFCreator.Server.Settings;
using taldario.PDFCreator.Shared.Helper;

namespace taldario.PDFCreator.Server
{
    public class SettingsManager : ISettingsManager
    {
        private const string SettingsRegPath = @"Software\taldario\PDFCreator Server\Settings";

        /// <summary>
        /// This field is static, so every SettingsManager instance hands out ids from the same
        /// sequence, and each LoadSettings call resets it.
        /// </summary>
        private static int _currentHighestQueueId = -1;


        private readonly PrinterHelper _printerHelper;
        private readonly IThreadNumberCalculator _threadCalculator;

        public SettingsManager()
            : this(new RegistryStorage(RegistryHive.LocalMachine, SettingsRegPath, true), new ThreadNumberCalculator(), new PrinterHelper())
        {
        }

        public SettingsManager(IStorage storage, IThreadNumberCalculator threadNumberCalculator, PrinterHelper printerHelper)
        {
            Storage = storage;
            _threadCalculator = threadNumberCalculator;
            _printerHelper = printerHelper;

            // DummyQueue's id of -1 equals the value unassigned printer mappings carry, so looking
            // up such a mapping's queue returns it.
            DummyQueue = new Queue();
            DummyQueue.Id = -1;
            DummyQueue.Name = "please select a queue";
        }

        public IStorage Storage { get; set; }
        public Settings.Settings Settings { get; set; }
        public Queue DummyQueue { get; private set; }
        public Action PrinterMappingsChangedAction { get; set; }

        public void LoadSettings()
        {
            LoadSettings(Storage, "");
        }

        /// <summary>
        /// The new Settings object is built on the Storage property, while its data is read from
        /// the storage and path passed here.
        /// </summary>
        public void LoadSettings(IStorage storage, string path)
        {
            Settings = new Settings.Settings(Storage);
            Settings.LoadData(storage, path);

            RemoveInvalidActions();
            EnableAutosave();

            CreateDefaultsIfNecessary();

            CheckPrinterMappings();

            CalculateCurrentHighestQueueId();
        }


        private void CreateDefaultsIfNecessary()
        {
            // A thread count of 0 is taken to mean a configuration that was never set up. Only in
            // that case are the thread count and the title replacements filled in.
            if (Settings.GeneralSettings.NumberOfThreads == 0)
            {
                SetOptimalNumberOfThreads();

                CreateTitleReplacements();
            }
        }

        private void CreateTitleReplacements()
        {
            // Existing replacements are left untouched; the defaults go in only when the list is
            // empty.
            if (!Settings.GeneralSettings.TitleReplacement.Any())
            {
                var titleReplacementList = new List<TitleReplacement>();

                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, "Microsoft Word - ", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".docx", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".doc", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, "Microsoft Excel - ", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".xlsx", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".xls", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, "Microsoft PowerPoint - ", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".pptx", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".ppt", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".txt - Editor", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, " - Editor", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".jpg", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".jpeg", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".pdf", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".png", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".tiff", ""));
                titleReplacementList.Add(new TitleReplacement(ReplacementType.Simple, ".tif", ""));

                Settings.GeneralSettings.TitleReplacement = titleReplacementList;
            }
        }

        public void SaveSettings(Settings.Settings newSettings)
        {
            // The passed object becomes the current settings and is written with an empty path,
            // the same path the parameterless LoadSettings reads from.
            Settings = newSettings;

            Settings.SaveData("");
        }

        public Queue GetQueueById(int id)
        {
            // An unknown id yields DummyQueue rather than null, and SingleOrDefault throws if two
            // queues share the id.
            return Settings.Queues.SingleOrDefault(x => x.Id == id) ?? DummyQueue;
        }

        public Queue GetQueueByName(string queueName)
        {
            // Unlike GetQueueById, this returns null when no queue has the name.
            return Settings.Queues.SingleOrDefault(x => x.Name == queueName);
        }

        /// <summary>
        /// With queues 0, 3 and 5 loaded, the counter is 5, so this returns 6 and then 7. With no
        /// queues, the first id is 0.
        /// </summary>
        public int GetNewQueueId()
        {
            _currentHighestQueueId++;
            return _currentHighestQueueId;
        }

        public List<PrinterMapping> GetMappingsForQueue(Queue queue)
        {
            return Settings.GeneralSettings.PrinterMappings.Where(printerMapping => printerMapping.QueueId == queue.Id).ToList();
        }

        /// <summary>
        /// Mappings of the deleted queue become unassigned, which SettingsChecker then reports, and
        /// the callback lets listeners refresh.
        /// </summary>
        public void UpdatePrinterMappingsAfterDeletingQueue(Queue queue)
        {
            foreach (var printerMapping in GetMappingsForQueue(queue))
            {
                printerMapping.QueueId = -1;
            }
            if (PrinterMappingsChangedAction != null)
            {
                PrinterMappingsChangedAction();
            }
        }

        public IList<string> CheckSettingsForErrors()
        {
            return new SettingsChecker(_threadCalculator).CheckSettings(Settings);
        }

        private void RemoveInvalidActions()
        {
            // Email and open with settings are not visible, so they need to be disabled here
            foreach (var queue in Settings.Queues)
            {
                queue.ConversionProfile.EmailClient.Enabled = false;
                queue.ConversionProfile.OpenViewer = false;
                queue.ConversionProfile.OpenWithPdfArchitect = false;
            }
        }

        private void EnableAutosave()
        {
            foreach (var queue in Settings.Queues)
            {
                // Every queue saves automatically, whatever value was stored.
                queue.ConversionProfile.AutoSave.Enabled = true;
            }
        }

        private void CalculateCurrentHighestQueueId()
        {
            var maxLocalId = -1;
            foreach (var queue in Settings.Queues)
            {
                if (queue.Id > maxLocalId)
                    maxLocalId = queue.Id;
            }
            _currentHighestQueueId = maxLocalId;
        }

        private void CheckPrinterMappings()
        {
            var printers = _printerHelper.GetPDFCreatorPrinters();

            // New printers are added first, unassigned. Mappings for printers that are no longer
            // installed are then dropped together with their queue assignment.
            AddMappingsForNewPrinters(printers);
            RemoveUninstalledPrintersFromMapping(printers);
        }

        private void AddMappingsForNewPrinters(ICollection<string> printers)
        {
            foreach (var printer in printers)
            {
                if (Settings.GeneralSettings.PrinterMappings.All(p => p.PrinterName != printer))
                {
                    Settings.GeneralSettings.PrinterMappings.Add(new PrinterMapping { PrinterName = printer, QueueId = -1 });
                }
            }
        }

        private void RemoveUninstalledPrintersFromMapping(ICollection<string> printers)
        {
            // Mappings are collected first and removed afterward, so the list is not changed while
            // the foreach is still enumerating it.
            var mappingsToBeDeleted = new List<PrinterMapping>();

            foreach (var mapping in Settings.GeneralSettings.PrinterMappings)
            {
                if (printers.All(p => p != mapping.PrinterName))
                {
                    mappingsToBeDeleted.Add(mapping);
                }
            }

            foreach (var mappingToBeDeleted in mappingsToBeDeleted)
            {
                Settings.GeneralSettings.PrinterMappings.Remove(mappingToBeDeleted);
            }
        }

        private void SetOptimalNumberOfThreads()
        {
            var maxNumberOfThreads = _threadCalculator.CalculateOptimalNumberOfThreads();

            Settings.GeneralSettings.NumberOfThreads = maxNumberOfThreads;
        }
    }
}
