/*
 * Produces random strings; LicenseServerConnection uses the parameterless overload for the nonce
 * query parameter.
 */
namespace taldario.LicenseValidator.LicenseServerContact
{
    internal interface INonce
    {
        string GenerateRandomString();
        string GenerateRandomString(int length);
    }
}
