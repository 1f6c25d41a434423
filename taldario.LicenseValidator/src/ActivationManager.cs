using System;
using System.Text;
using taldario.LicenseValidator.LicenseServerContact;

namespace taldario.LicenseValidator
{
    internal class ActivationManager : IActivationManager
    {
        private readonly ILicenseServerConnection _licenseServerConnection;
        private readonly IActivationParser _activationParser;
        private readonly ILicenseRegAccess _licenseRegAccess;

        public ActivationManager(ILicenseServerConnection licenseServerConnection, IActivationParser activationParser,
            ILicenseRegAccess licenseRegAccess)
        {
            _licenseServerConnection = licenseServerConnection;
            _activationParser = activationParser;
            _licenseRegAccess = licenseRegAccess;
        }

        /// <summary>
        /// Without a saved activation the result is NO_ACTIVATION, or NO_LICENSE_KEY when no key is
        /// stored either.
        /// </summary>
        public Activation LoadExistingActivation()
        {
            var encodedActivation = _licenseRegAccess.GetEncodedActivation();
            if (encodedActivation != null && _activationParser.TryParseActivation(Decode(encodedActivation)))
                return _activationParser.ParsedActivation;

            var key = _licenseRegAccess.GetLicenseKey();
            if (key == null)
                return new Activation { Result = Result.NO_LICENSE_KEY, Message = "No license key is stored." };
            return new Activation { Result = Result.NO_ACTIVATION, Key = key, Message = "The license key has not been activated." };
        }

        /// <summary>
        /// The signed request for the key, for the user to take to the license website.
        /// </summary>
        public string BuildOfflineActivationString(string key)
        {
            return Encode(_licenseServerConnection.GenerateRequestUrl(key));
        }

        public ServerResponse TryGetActivationFromServer(string key, bool saveActivation = true)
        {
            var serverResponse = new ServerResponse();
            var responseString = _licenseServerConnection.GetActivationStringFromLicenseServer(key);
            if (responseString == null)
                return serverResponse;

            serverResponse.SuccessfullyContactedServer = true;
            if (!_activationParser.TryParseActivation(responseString))
            {
                serverResponse.Activation = new Activation { Result = Result.AUTH_FAILED, Key = key, Message = "The answer of the license server could not be read." };
                return serverResponse;
            }

            serverResponse.Activation = _activationParser.ParsedActivation;
            if (saveActivation)
                SaveActivation(serverResponse.Activation);
            return serverResponse;
        }

        /// <summary>
        /// Reads the answer the user brought back from the license website and saves it.
        /// </summary>
        public Activation ActivateString(string encodedOfflineActivationString)
        {
            if (!_activationParser.TryParseActivation(Decode(encodedOfflineActivationString)))
                return new Activation { Result = Result.AUTH_FAILED, Message = "The activation string could not be read." };

            SaveActivation(_activationParser.ParsedActivation);
            return _activationParser.ParsedActivation;
        }

        public void SaveActivation(Activation activation)
        {
            _licenseRegAccess.SaveActivation(Encode(ActivationParser.ComposeActivation(activation)), activation.Key);
        }

        private static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Null when the text is no Base64.
        /// </summary>
        private static string Decode(string encoded)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encoded.Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
