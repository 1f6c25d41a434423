/*
 * Reads an INI file into the Data object given to SetData and writes that object back as an INI
 * file, so SetData must be called before ReadData or WriteData.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace taldario.DataStorage.Storage
{
    /// <summary>
    /// An INI file: the key "Section\Name" is the line "Name=Value" under "[Section]".
    /// </summary>
    public class IniStorage : IStorage
    {
        private Data _data;

        public void SetData(Data data)
        {
            _data = data;
        }

        public void ReadData(string path)
        {
            // Lines before the first section header get keys that start with a backslash, such as
            // "\Name". Lines starting with ";" are skipped, and only the first "=" splits a line,
            // so values may contain "=". Values are stored trimmed but not unescaped.
            var section = "";
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    var separator = line.IndexOf('=');
                    _data.SetValue(section + "\\" + line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
                }
            }
        }

        public void WriteData(string path)
        {
            var sb = new StringBuilder();
            // The section is the key up to its last backslash: "0\SpoolFileName" goes under "[0]"
            // as "SpoolFileName=...", and "A\B\C" goes under "[A\B]".
            foreach (var section in _data.Values.GroupBy(v => v.Key.Substring(0, v.Key.LastIndexOf('\\') + 1)))
            {
                sb.AppendLine("[" + section.Key.TrimEnd('\\') + "]");
                foreach (var entry in section)
                    sb.AppendLine(entry.Key.Substring(section.Key.Length) + "=" + entry.Value);
                sb.AppendLine();
            }
            // UTF-16 with a byte order mark, which File.ReadAllLines detects when the file is read
            // back.
            File.WriteAllText(path, sb.ToString(), Encoding.Unicode);
        }
    }
}
