/*
 * Moves a Data object to and from a registry key tree below a base key in the chosen hive.
 * ReadData walks the tree recursively and turns subkey names into key prefixes, while WriteData
 * creates one subkey for each key prefix and writes each value as a string.
 */
using Microsoft.Win32;

namespace taldario.DataStorage.Storage
{
    /// <summary>
    /// A key "A\B\C" is the value C of the subkey "baseKey\A\B".
    /// </summary>
    public class RegistryStorage : IStorage
    {
        private readonly RegistryHive _hive;
        private readonly string _baseKey;
        private readonly bool _clearOnWrite;
        private Data _data;

        public RegistryStorage(RegistryHive hive, string baseKey, bool clearOnWrite)
        {
            _hive = hive;
            _baseKey = baseKey;
            _clearOnWrite = clearOnWrite;
        }

        public void SetData(Data data)
        {
            _data = data;
        }

        /// <summary>
        /// A missing key gives no values.
        /// </summary>
        public void ReadData(string path)
        {
            using (var root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
            using (var key = root.OpenSubKey(KeyPath(path)))
            {
                if (key != null)
                    ReadKey(key, "");
            }
        }

        private void ReadKey(RegistryKey key, string prefix)
        {
            // Values are read with ToString, so a DWORD comes back as decimal text. Example: a
            // value QueueId in the subkey PrinterMappings\0 below the read key gives the key
            // "PrinterMappings\0\QueueId".
            foreach (var name in key.GetValueNames())
                _data.SetValue(prefix + name, key.GetValue(name).ToString());

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(subKeyName))
                    ReadKey(subKey, prefix + subKeyName + "\\");
            }
        }

        /// <summary>
        /// With clearOnWrite the key is emptied first, so values that are no longer set are gone.
        /// </summary>
        public void WriteData(string path)
        {
            using (var root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
            {
                if (_clearOnWrite)
                    root.DeleteSubKeyTree(KeyPath(path), false);

                foreach (var entry in _data.Values)
                {
                    var separator = entry.Key.LastIndexOf('\\');
                    // A key without a backslash becomes a value of the path's own key. Otherwise
                    // the part before the last backslash names the subkey, which CreateSubKey
                    // opens or creates.
                    var subKeyPath = separator < 0 ? KeyPath(path) : KeyPath(path) + "\\" + entry.Key.Substring(0, separator);
                    using (var key = root.CreateSubKey(subKeyPath))
                        key.SetValue(entry.Key.Substring(separator + 1), entry.Value);
                }
            }
        }

        private string KeyPath(string path)
        {
            // An empty path addresses the base key itself.
            return string.IsNullOrEmpty(path) ? _baseKey : _baseKey + "\\" + path;
        }
    }
}
