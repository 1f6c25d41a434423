/*
 * Holds a named queue with an id and its own conversion profile, and moves it to and from a
 * hierarchical key store. StoreValues writes the profile under a ConversionProfile\ sub-path, then
 * writes Id and the escaped Name. ReadValues reads the same keys back and falls back to defaults
 * when a value fails. Copy builds a new queue through the profile's own Copy, and Equals compares
 * all three members.
 */
using System.Globalization;
using System.Text;
using taldario.DataStorage;
using taldario.PDFCreator.Core.Settings;

namespace taldario.PDFCreator.Server.Settings
{
    public class Queue
    {
        public ConversionProfile ConversionProfile { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        private void Init()
        {
            ConversionProfile = new ConversionProfile();

            Id = 0;
            Name = "";
        }

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public Queue()
        {
            Init();
        }

        public void ReadValues(Data data, string path)
        {
            ConversionProfile.ReadValues(data, path + "ConversionProfile\\");

            // A value that int.Parse rejects, including a missing one, sets Id to 0 instead of
            // failing the load. Id is written and read with the invariant culture, so 12 is stored
            // as "12" on every machine.
            try { Id = int.Parse(data.GetValue(path + "Id"), CultureInfo.InvariantCulture); }
            catch { Id = 0; }
            // Name is unescaped to match the EscapeString call in StoreValues, and any failure
            // leaves it empty.
            try { Name = Data.UnescapeString(data.GetValue(path + "Name")); }
            catch { Name = ""; }
        }

        public void StoreValues(Data data, string path)
        {
            ConversionProfile.StoreValues(data, path + "ConversionProfile\\");
            data.SetValue(path + "Id", Id.ToString(CultureInfo.InvariantCulture));
            data.SetValue(path + "Name", Data.EscapeString(Name));
        }

        public Queue Copy()
        {
            var queue = new Queue();
            queue.ConversionProfile = ConversionProfile.Copy();
            queue.Id = Id;
            queue.Name = Name;
            return queue;
        }

        public override bool Equals(object o)
        {
            if (o is Queue == false)
                return false;

            var queue = o as Queue;

            if (!ConversionProfile.Equals(queue.ConversionProfile))
                return false;
            if (!Id.Equals(queue.Id))
                return false;
            if (!Name.Equals(queue.Name))
                return false;

            return true;
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            str.AppendLine("[ConversionProfile]");
            str.AppendLine(ConversionProfile.ToString());
            str.AppendLine("Id=" + Id);
            str.AppendLine("Name=" + Name);

            return str.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
