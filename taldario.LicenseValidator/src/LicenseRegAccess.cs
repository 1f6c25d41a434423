using Microsoft.Win32;

namespace taldario.LicenseValidator
{
    /// <summary>
    /// Reads and writes the license values under the configured hive and registry path.
    /// </summary>
    internal class LicenseRegAccess : ILicenseRegAccess
    {
        private const string LicenseKeyName = "LicenseKey";
        private const string ActivationName = "Activation";
        private const string LicenseServerUrlName = "LicenseServerUrl";
        private readonly Configuration _configuration;

        public LicenseRegAccess(Configuration configuration)
        {
            _configuration = configuration;
        }

        public string GetLicenseKey()
        {
            return ReadValue(LicenseKeyName);
        }

        public string GetEncodedActivation()
        {
            return ReadValue(ActivationName);
        }

        /// <summary>
        /// Null when no server URL is set, so the configured default stays.
        /// </summary>
        public string GetLicenseServerUrl()
        {
            return ReadValue(LicenseServerUrlName);
        }

        public void SaveActivation(string activationMessage, string key)
        {
            using (var regKey = BaseKey().CreateSubKey(_configuration.RegistryPath))
            {
                regKey.SetValue(ActivationName, activationMessage);
                if (key != null)
                    regKey.SetValue(LicenseKeyName, key);
            }
        }

        private string ReadValue(string name)
        {
            using (var regKey = BaseKey().OpenSubKey(_configuration.RegistryPath))
            {
                var value = regKey?.GetValue(name) as string;
                return string.IsNullOrEmpty(value) ? null : value;
            }
        }

        private RegistryKey BaseKey()
        {
            return _configuration.RegistryHive == RegistryHive.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }
}
