/*
 * Links one printer name to the id of the queue that receives that printer's jobs, and reads and
 * writes itself under a path prefix in a DataStorage.Data tree. A QueueId of -1 is both the
 * default and the fallback for a missing or non-numeric value.
 */
#region

using System;
using System.Globalization;
using System.Text;
using taldario.DataStorage;

#endregion

namespace taldario.PDFCreator.Server.Settings
{
    public class PrinterMapping
    {
        public string PrinterName { get; set; }
        public int QueueId { get; set; }

        #region

        private void Init()
        {
            PrinterName = "";
            QueueId = -1;
        }

        public PrinterMapping()
        {
            Init();
        }

        #endregion

        /// <summary>
        /// Each value is read on its own, so an unreadable QueueId does not discard a good
        /// PrinterName. With path "P\0\", the name comes from "P\0\PrinterName".
        /// </summary>
        public void ReadValues(DataStorage.Data data, string path)
        {
            try
            {
                PrinterName = Data.UnescapeString(data.GetValue(path + "PrinterName"));
            }
            catch
            {
                PrinterName = "";
            }
            try
            {
                QueueId = int.Parse(data.GetValue(path + "QueueId"), NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                QueueId = -1;
            }
        }

        public void StoreValues(DataStorage.Data data, string path)
        {
            data.SetValue(path + "PrinterName", Data.EscapeString(PrinterName));
            data.SetValue(path + "QueueId", QueueId.ToString(NumberFormatInfo.InvariantInfo));
        }

        public PrinterMapping Copy()
        {
            var copy = new PrinterMapping();
            copy.PrinterName = PrinterName;
            copy.QueueId = QueueId;
            return copy;
        }

        public override bool Equals(object o)
        {
            if (!(o is PrinterMapping))
                return false;

            var other = o as PrinterMapping;

            // The string comparison is ordinal and case-sensitive, the same exact match used when
            // jobs are routed by printer name.
            if (!PrinterName.Equals(other.PrinterName)) return false;
            if (!QueueId.Equals(other.QueueId)) return false;

            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("PrinterName=" + PrinterName);
            sb.AppendLine("QueueId=" + QueueId);

            return sb.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
