using System;
using taldario.LicenseValidator.Attributes;

namespace taldario.LicenseValidator
{
    public class Configuration
    {
        public Configuration(Product product, string version, string registryPath)
        {
            Product = product;
            Version = version;
            RegistryPath = registryPath;
            RegistryHive = RegistryHive.CurrentUser;
            BaseUrl = "https://license.taldario.com";
            WebRequestTimeout = TimeSpan.FromSeconds(30);
            CaluclateActionValidatorTimespan = () => TimeSpan.FromDays(1);
        }

        public Product Product { get; private set; }
        public string Version { get; private set; }
        public string RegistryPath { get; private set; }
        public RegistryHive RegistryHive { get; set; }

        /// <summary>
        /// Time until the validator thread checks the activation online again.
        /// </summary>
        public Func<TimeSpan> CaluclateActionValidatorTimespan { get; set; }

        /// <summary>
        /// The license server, without a trailing slash; the registry value LicenseServerUrl
        /// replaces it.
        /// </summary>
        public string BaseUrl { get; set; }

        public TimeSpan WebRequestTimeout { get; set; }

        public string GetProductAsString()
        {
            var field = typeof(Product).GetField(Product.ToString());
            var attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : Product.ToString();
        }
    }
}
