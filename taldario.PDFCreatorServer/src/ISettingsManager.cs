/*
 * Contract for loading, saving and checking server settings. It looks up queues by id or name,
 * issues new queue ids and lists the printer mappings for a queue. It also updates those mappings
 * after a queue is deleted and exposes a settable callback for mapping changes.
 */
using System.Collections.Generic;
using taldario.DataStorage.Storage;
using taldario.PDFCreator.Server.Settings;

namespace taldario.PDFCreator.Server
{
    public interface ISettingsManager
    {
        IStorage Storage { get; set; }
        Server.Settings.Settings Settings { get; set; }
        Queue DummyQueue { get; }
        System.Action PrinterMappingsChangedAction { get; set; }
        void LoadSettings();
        void LoadSettings(IStorage storage, string path);
        void SaveSettings(Server.Settings.Settings newSettings);
        Queue GetQueueById(int id);
        Queue GetQueueByName(string queueName);
        int GetNewQueueId();
        List<PrinterMapping> GetMappingsForQueue(Queue queue);
        void UpdatePrinterMappingsAfterDeletingQueue(Queue queue);
        IList<string> CheckSettingsForErrors();
    }
}
