using System;
using System.Text;
using taldario.LicenseValidator.Wrapper;

namespace taldario.LicenseValidator.LicenseServerContact
{
    /// <summary>
    /// The HMAC of the text, made by the license helper, as lowercase hex.
    /// </summary>
    internal class Hash : IHash
    {
        private readonly ILicenseHelper _licenseHelper;

        public Hash(ILicenseHelper licenseHelper)
        {
            _licenseHelper = licenseHelper;
        }

        public string GetHash(string textToHash)
        {
            var hmac = _licenseHelper.GetHmac_64(Encoding.UTF8.GetBytes(textToHash));
            return BitConverter.ToString(hmac).Replace("-", "").ToLowerInvariant();
        }
    }
}
