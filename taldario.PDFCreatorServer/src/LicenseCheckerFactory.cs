/*
 * Builds a license checker configured with the server's product, its registry path under the local
 * machine hive and a shortened assembly version. It also supplies a callback that returns a
 * randomized wait time, which the configuration receives as CaluclateActionValidatorTimespan.
 */
using System;
using System.Reflection;
using taldario.LicenseValidator;

namespace taldario.PDFCreator.Server
{
    public class LicenseCheckerFactory
    {
        private const Product Product = LicenseValidator.Product.PdfCreatorServer;
        private const string RegistryPath = @"Software\taldario\PDFCreator Server";
        private const RegistryHive Hive = RegistryHive.LocalMachine;

        private readonly string _version;

        public LicenseCheckerFactory()
        {
            _version = GetVersion();
        }

        private string GetVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return version.Remove(5);
        }

        public ILicenseChecker ConfigureLicenseChecker()
        {
            var configuration = new Configuration(Product, _version, RegistryPath)
            {
                RegistryHive = Hive,
                CaluclateActionValidatorTimespan = CaluclateActionValidatorTimespan
            };

            return new LicenseChecker(configuration);
        }

        /// <summary>
        /// Picks a random moment tomorrow and returns its distance from now: midnight tomorrow plus
        /// 0–23 hours, 0–59 minutes and 0–59 seconds. At 22:00 today with draws of 3, 10 and 5, the
        /// target is 03:10:05 tomorrow and the result is 5:10:05.
        /// </summary>
        private TimeSpan CaluclateActionValidatorTimespan()
        {
            var rand = new Random();

            var tomorrow = DateTime.Today;
            tomorrow = tomorrow.AddDays(1);

            tomorrow = tomorrow.AddHours(rand.Next(24));
            tomorrow = tomorrow.AddMinutes(rand.Next(60));

            tomorrow = tomorrow.AddSeconds(rand.Next(60));

            var interval = (tomorrow - DateTime.Now).Duration();

            return interval;
        }
    }
}
