/*
 * Holds the server's general settings and its list of queues, and persists them through an
 * IStorage using an internal Data buffer. Loading clears the buffer, lets storage read the path
 * into it, resets to defaults and then parses the general settings and each queue. Saving clears
 * the buffer, writes the values into it and hands it to storage to write. Both loading and saving
 * report failure by returning false instead of throwing. Copy, Equals and ToString cover the
 * general settings and every queue in list order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using taldario.DataStorage;
using taldario.DataStorage.Storage;
using taldario.PDFCreator.Core;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Server.Settings
{
    public class Settings
    {
        /// <summary>
        /// The storage used by the path-only LoadData and SaveData overloads.
        /// </summary>
        private IStorage storage;
        public GeneralSettings GeneralSettings { get; set; }
        public IList<Queue> Queues { get; set; }

        private void Init()
        {
            GeneralSettings = new GeneralSettings();
            Queues = new List<Queue>();
        }

        /// <summary>
        /// A scratch key store shared by loading and saving. Each of them starts by clearing it, so
        /// keys from one call do not carry into the next.
        /// </summary>
        private Data data = Data.CreateDataStorage();

        public Settings(IStorage storage)
        {
            Init();
            this.storage = storage;
        }

        public bool LoadData(IStorage storage, string path)
        {
            try
            {
                data.Clear();
                storage.SetData(data);
                storage.ReadData(path);
                // Starts from the defaults, so loading twice into the same instance reads each list
                // item once.
                Init();
                ReadValues(data, "");
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool LoadData(string path)
        {
            return LoadData(storage, path);
        }

        public bool SaveData(IStorage storage, string path)
        {
            try
            {
                data.Clear();
                StoreValues(data, "");
                storage.SetData(data);
                storage.WriteData(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SaveData(string path)
        {
            return SaveData(storage, path);
        }

        public void ReadValues(Data data, string path)
        {
            GeneralSettings.ReadValues(data, path + "GeneralSettings\\");
            try
            {
                // The queue count comes from numClasses, and each queue is keyed by its zero-based
                // index, so a count of 2 reads Queues\0\ and Queues\1\. An exception here or
                // inside a queue ends queue loading silently and keeps the queues already added.
                int queueCount = int.Parse(data.GetValue(path + "Queues\\numClasses"));
                for (int i = 0; i < queueCount; i++)
                {
                    var queue = new Queue();
                    queue.ReadValues(data, path + "Queues\\" + i + "\\");
                    Queues.Add(queue);
                }
            }
            catch { }
        }

        public void StoreValues(Data data, string path)
        {
            GeneralSettings.StoreValues(data, path + "GeneralSettings\\");
            for (int i = 0; i < Queues.Count; i++)
                Queues[i].StoreValues(data, path + "Queues\\" + i + "\\");
            // numClasses is written after the items and gives ReadValues the number of indices to
            // read.
            data.SetValue(path + "Queues\\numClasses", Queues.Count.ToString());
        }

        public Settings Copy()
        {
            // The copy is created with the same storage object as this instance.
            var settings = new Settings(storage);
            settings.GeneralSettings = GeneralSettings.Copy();
            settings.Queues = new List<Queue>();
            for (int i = 0; i < Queues.Count; i++)
                settings.Queues.Add(Queues[i].Copy());
            return settings;
        }

        public override bool Equals(object o)
        {
            if (o is Settings == false)
                return false;

            var settings = o as Settings;

            if (!GeneralSettings.Equals(settings.GeneralSettings))
                return false;
            // Order matters, so the same queues in a different order compare unequal.
            if (Queues.Count != settings.Queues.Count)
                return false;
            for (int i = 0; i < Queues.Count; i++)
                if (!Queues[i].Equals(settings.Queues[i]))
                    return false;

            return true;
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            str.AppendLine("[GeneralSettings]");
            str.AppendLine(GeneralSettings.ToString());
            for (int i = 0; i < Queues.Count; i++)
                str.AppendLine(Queues[i].ToString());

            return str.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
