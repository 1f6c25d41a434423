/*
 * Tests the license checker against a local server that refuses the key, an unreachable port and a
 * missing registry configuration. Refusals must be returned and saved, and activations made
 * without saving must leave the saved one alone. Offline requests must be signed, and forged
 * offline answers rejected. The validator thread must report a changed result and fall silent once
 * stopped.
 */
using System;
using System.Text;
using System.Threading;
using taldario.LicenseServer;
using taldario.LicenseValidator;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class LicenseCheckerTests : TestEnvironment
    {
        /// <summary>
        /// Listens on a free port, and every test here expects its answer to be
        /// INVALID_LICENSE_KEY.
        /// </summary>
        private readonly RefusingLicenseServer _licenseServer = new RefusingLicenseServer(FreePort());

        public override void Dispose()
        {
            _licenseServer.Dispose();
            base.Dispose();
        }

        private static ILicenseChecker ConfigureLicenseChecker(string licenseServerUrl, string key)
        {
            // The factory reads its URL and key from the server's registry values, so they must be
            // written before it is called. A null key leaves LicenseKey unset.
            SetServerValue("LicenseServerUrl", licenseServerUrl);
            if (key != null)
                SetServerValue("LicenseKey", key);
            return new LicenseCheckerFactory().ConfigureLicenseChecker();
        }

        [Fact]
        public void GetActivation_ReturnsAndSavesTheServersRefusal()
        {
            var checker = ConfigureLicenseChecker(_licenseServer.BaseUrl, "KEY-1");

            var activation = checker.GetActivation();

            Assert.Equal(Result.INVALID_LICENSE_KEY, activation.Result);
            Assert.Equal("KEY-1", activation.Key);
            // A refusal is not still valid, yet GetActivation saves it.
            Assert.False(activation.IsActivationStillValid());
            var saved = checker.GetSavedActivation();
            Assert.Equal(Result.INVALID_LICENSE_KEY, saved.Result);
            Assert.Equal(activation.Message, saved.Message);

            // The returned activation carries the new key, while the saved one keeps KEY-1.
            Assert.Equal("KEY-2", checker.ActivateWithoutSavingActivation("KEY-2").Key);
            Assert.Equal("KEY-1", checker.GetSavedActivation().Key);
        }

        [Fact]
        public void GetActivation_WithoutServerOrKey_Refuses()
        {
            // Nothing answers on this port, so the request fails with NO_SERVER_CONNECTION, and a
            // fresh checker then finds no saved activation.
            var unreachable = "http://127.0.0.1:" + FreePort();
            Assert.Equal(Result.NO_SERVER_CONNECTION, ConfigureLicenseChecker(unreachable, "KEY-1").GetActivation().Result);
            Assert.Equal(Result.NO_ACTIVATION, ConfigureLicenseChecker(unreachable, "KEY-1").GetSavedActivation().Result);

            // Deleting the whole server key removes both URL and key, so the checker refuses with
            // NO_LICENSE_KEY.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(ServerRegistryPath);
            Assert.Equal(Result.NO_LICENSE_KEY, ConfigureLicenseChecker(_licenseServer.BaseUrl, null).GetActivation().Result);
        }

        [Fact]
        public void OfflineActivation_CarriesTheSignedRequest_AndAHandMadeAnswerFails()
        {
            var checker = ConfigureLicenseChecker(_licenseServer.BaseUrl, "KEY-1");

            // The offline string is the Base64 of the UTF-8 request path and query, ending in pk=0
            // and a 128-digit hex hash.
            var request = Encoding.UTF8.GetString(Convert.FromBase64String(checker.GetOfflineActivationString("KEY-1")));
            Assert.StartsWith("/api/licensing/v2/validate/KEY-1/", request);
            Assert.Contains("product_name=pdfcreator_server", request);
            Assert.Matches("&pk=0&h=[0-9a-f]{128}$", request);

            var handMade = "Result=OK\nKey=KEY-1\nActivatedTill=2999-01-01T00:00:00.0000000\nSignature=abc";
            // The answer claims OK, but its signature does not match, so it becomes AUTH_FAILED,
            // and that result is saved too.
            var activation = checker.ActivateOfflineActivationStringFromLicenseServer(Convert.ToBase64String(Encoding.UTF8.GetBytes(handMade)));
            Assert.Equal(Result.AUTH_FAILED, activation.Result);
            Assert.Equal(Result.AUTH_FAILED, checker.GetSavedActivation().Result);
        }

        [Fact]
        public void ActivationValidatorThread_RaisesLicenseStatusChanged_WhenTheResultChanges()
        {
            SetServerValue("LicenseServerUrl", _licenseServer.BaseUrl);
            SetServerValue("LicenseKey", "KEY-1");
            // Built directly so that the validator's interval is 50 ms.
            var configuration = new Configuration(Product.PdfCreatorServer, "1.0.0", ServerRegistryPath)
            {
                RegistryHive = RegistryHive.LocalMachine,
                CaluclateActionValidatorTimespan = () => TimeSpan.FromMilliseconds(50)
            };
            var checker = new LicenseChecker(configuration);
            var changed = new ManualResetEventSlim();
            Activation newActivation = null;
            checker.LicenseStatusChanged += (sender, args) => { newActivation = args.Activation; changed.Set(); };

            checker.StartActivationValidatorThread();

            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(Result.INVALID_LICENSE_KEY, newActivation.Result);
            checker.StopActivationValidatorThread();
            changed.Reset();
            // After stopping, no further event may arrive within 300 ms.
            Assert.False(changed.Wait(TimeSpan.FromMilliseconds(300)));
        }
    }
}
