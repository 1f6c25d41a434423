/*
 * Reads the stored license key and encoded activation, and saves an activation message together
 * with its key.
 */
namespace taldario.LicenseValidator
{
    internal interface ILicenseRegAccess
    {
        string GetLicenseKey();
        string GetEncodedActivation();
        void SaveActivation(string activationMessage, string key);
    }
}
