// Stand-in for the native license helper, which holds the vendor's HMAC secret and is not here.
// It makes HMACs under a key drawn at random when the process starts, so nothing it signs
// outlives the process and no license key or activation can be made with it.
using System.Security.Cryptography;

namespace taldario.LicenseValidator.Wrapper
{
    internal class LicenseHelper : ILicenseHelper
    {
        private static readonly byte[] ProcessKey = CreateProcessKey();

        public byte[] GetHmac_64(byte[] message)
        {
            using (var hmac = new HMACSHA512(ProcessKey))
                return hmac.ComputeHash(message);
        }

        public byte[] GetHmac_32(byte[] message)
        {
            using (var hmac = new HMACSHA256(ProcessKey))
                return hmac.ComputeHash(message);
        }

        private static byte[] CreateProcessKey()
        {
            var key = new byte[64];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(key);
            return key;
        }
    }
}
