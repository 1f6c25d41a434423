/*
 * Turns a text into a hash string; LicenseServerConnection uses it to sign each request URL.
 */
namespace taldario.LicenseValidator.LicenseServerContact
{
    internal interface IHash
    {
        string GetHash(string textToHash);
    }
}
