/*
 * Computes an HMAC of a byte message in two variants, GetHmac_64 and GetHmac_32, each returning
 * raw bytes.
 */
namespace taldario.LicenseValidator.Wrapper
{
    internal interface ILicenseHelper
    {
        byte[] GetHmac_64(byte[] message);
        byte[] GetHmac_32(byte[] message);
    }
}
