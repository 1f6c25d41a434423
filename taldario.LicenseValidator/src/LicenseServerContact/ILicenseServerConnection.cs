/*
 * Fetches an activation string from the license server for a key, and builds the relative request
 * URL that is queried.
 */
namespace taldario.LicenseValidator.LicenseServerContact
{
    internal interface ILicenseServerConnection
    {
        string GetActivationStringFromLicenseServer(string key);
        string GenerateRequestUrl(string licenseKey);
    }
}
