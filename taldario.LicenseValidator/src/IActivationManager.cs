/*
 * Declares the activation steps: loading a saved activation, asking the server with a key,
 * building and redeeming offline activation strings, and saving an activation. saveActivation
 * defaults to true, so a caller has to pass false to query the server without that save.
 */
using taldario.LicenseValidator.LicenseServerContact;

namespace taldario.LicenseValidator
{
    internal interface IActivationManager
    {
        Activation LoadExistingActivation();
        string BuildOfflineActivationString(string key);
        ServerResponse TryGetActivationFromServer(string key, bool saveActivation = true);

        Activation ActivateString(string encodedOfflineActivationString);

        void SaveActivation(Activation activation);
    }
}
