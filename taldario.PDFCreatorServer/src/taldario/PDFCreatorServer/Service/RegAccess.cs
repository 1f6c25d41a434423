/*
 * Reads a string value under the server's HKEY_LOCAL_MACHINE key and returns the caller's default
 * when the value is missing, empty or unreadable.
 */
using Microsoft.Win32;
using System.IO;

namespace taldario.PDFCreatorServer.Service
{
    internal static class RegAccess
    {
        public static string ReadRegSetting(string subpath, string name, string defaultValue = null)
        {
            try
            {
                // On Windows, Path.Combine joins with a backslash, so a subpath of "Queues" names
                // the Queues subkey.
                var path = Path.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\taldario\PDFCreator Server", subpath);
                var value = Registry.GetValue(path, name, defaultValue)?.ToString();
                // An empty string stored in the registry also falls back to the default.
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch
            {
                // Any exception, such as denied access, yields the default instead of being
                // thrown.
                return defaultValue;
            }
        }
    }
}
