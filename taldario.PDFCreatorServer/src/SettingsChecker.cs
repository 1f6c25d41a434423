/*
 * Validates server settings and collects every problem as a message instead of stopping at the
 * first one. General settings are checked first: printer mappings, then the thread count. Then
 * each queue is checked in order for its profile, save location and filename template, so the
 * returned list follows that order. An empty list means no problem was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using taldario.PDFCreator.Server.Settings;

namespace taldario.PDFCreator.Server
{
    public class SettingsChecker
    {
        private readonly IThreadNumberCalculator _threadNumberCalculator;

        public SettingsChecker(IThreadNumberCalculator threadNumberCalculator)
        {
            _threadNumberCalculator = threadNumberCalculator;
        }

        public IList<string> CheckSettings(Settings.Settings settings)
        {
            var allErrors = new List<string>();

            allErrors.AddRange(CheckGeneralSettings(settings));
            allErrors.AddRange(CheckQueues(settings));

            return allErrors;
        }

        private IEnumerable<string> CheckGeneralSettings(Settings.Settings settings)
        {
            var generalSettingsErrors = new List<string>();

            generalSettingsErrors.AddRange(CheckPrinterMappings(settings));

            // The allowed range runs from 1 to twice the calculated optimum. With an optimum of 4,
            // values 1 to 8 pass, while 0 or 9 fail.
            var maxNumberOfThreads = _threadNumberCalculator.CalculateOptimalNumberOfThreads()*2;
            if (settings.GeneralSettings.NumberOfThreads < 1 || settings.GeneralSettings.NumberOfThreads > maxNumberOfThreads)
                generalSettingsErrors.Add("Invalid number of threads.");

            return generalSettingsErrors;
        }

        private IEnumerable<string> CheckPrinterMappings(Settings.Settings settings)
        {
            var printerMappingErrors = new List<string>();

            foreach (var printerMapping in settings.GeneralSettings.PrinterMappings)
            {
                // A QueueId of -1 marks a printer with no queue assigned, which is the value new
                // mappings and mappings of deleted queues get. Any other id must match an existing
                // queue. With no queues at all, All is true and every assigned mapping is
                // reported.
                if (printerMapping.QueueId == -1)
                {
                    var error = String.Format("The printer {0} has no queue to print to.", printerMapping.PrinterName);
                    printerMappingErrors.Add(error);
                }
                else if (settings.Queues.All(x => x.Id != printerMapping.QueueId))
                {
                    var error = String.Format("The queue assigned to the printer {0} does not exist.", printerMapping.PrinterName);
                    printerMappingErrors.Add(error);
                }
            }

            return printerMappingErrors;
        }

        private IEnumerable<string> CheckQueues(Settings.Settings settings)
        {
            var queueErrors = new List<string>();

            foreach (var queue in settings.Queues)
            {
                queueErrors.AddRange(AddConversionProfileErrorToList(queue));
                queueErrors.AddRange(AddQueueSettingsErrors(queue));
            }

            return queueErrors;
        }

        private IEnumerable<string> AddQueueSettingsErrors(Queue queue)
        {
            var queueSettingsErrors = new List<string>();

            // Both checks run on the same queue, so one queue can add two messages here.
            if (string.IsNullOrEmpty(queue.ConversionProfile.AutoSave.TargetDirectory))
            {
                var error = String.Format("The queue {0} has no save location.", queue.Name);
                queueSettingsErrors.Add(error);
            }

            if (string.IsNullOrEmpty(queue.ConversionProfile.FileNameTemplate))
            {
                var error = String.Format("The queue {0} has no filename template.", queue.Name);
                queueSettingsErrors.Add(error);
            }

            return queueSettingsErrors;
        }

        /// <summary>
        /// Adds at most one message per queue, however many errors its profile has.
        /// </summary>
        private IEnumerable<string> AddConversionProfileErrorToList(Queue queue)
        {
            var profileChecker = new QueueProfileChecker();
            var profileErrors = new List<string>();
            if (profileChecker.ProfileContainsErrors(queue.ConversionProfile))
            {
                var error = String.Format("The settings for the queue {0} still contain errors.", queue.Name);
                profileErrors.Add(error);
            }

            return profileErrors;
        }
    }
}
