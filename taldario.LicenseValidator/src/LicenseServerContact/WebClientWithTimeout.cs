using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace taldario.LicenseValidator.LicenseServerContact
{
    internal class WebClientWithTimeout : WebClient
    {
        private TimeSpan _timeout = TimeSpan.FromMinutes(2);

        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// base.GetWebRequest may return null; the timeout is applied to each request it creates.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest lWebRequest = base.GetWebRequest(uri);
            if (lWebRequest == null)
            {
                return null;
            }
            // TotalMilliseconds is cast to int, so the timeout must stay below about 24.8 days.
            lWebRequest.Timeout = (int)Timeout.TotalMilliseconds;
            return lWebRequest;
        }

        // This object is used to lock validation process to prevent sending certificate hash to other server
        private static readonly object LockObject = new object();

        // Hardcoded certificate hash. If the server has a new certificate, this hash must be updated.
        private static readonly byte[] ApiCertHash = { 0x4C, 0x90, 0xEB, 0xA6, 0x1D, 0xF4, 0xD4, 0xBD, 0x61, 0x91, 0x02, 0xA1, 0x4B, 0xF0, 0x87, 0xA6, 0x08, 0x48, 0x23, 0x51};

        /// <summary>
        /// Open connection to URL and return content as a string
        /// </summary>
        /// <param name="url">URL to read from</param>
        /// <returns>Stream's content</returns>
        public string DownloadStringAndValidateCert(string url)
        {
            // The callback is process-wide, so it is swapped only inside the lock and restored in
            // finally even when the download throws.
            string val;
            //Lock thread from other threads, so we cannot accidentally send our hash to other servers by polling
            //while the global servicepointmanager callback is modified
            lock (LockObject)
            {
                //save old value
                RemoteCertificateValidationCallback oldCB = ServicePointManager.ServerCertificateValidationCallback;

                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertficate;
                try
                {
                    val = DownloadString(url);
                }
                finally
                {
                    //Restore old value
                    ServicePointManager.ServerCertificateValidationCallback = oldCB;
                }
            }
            return val;
        }

        /// <summary>
        /// Accepts a certificate with no policy errors; otherwise it accepts only one whose hash
        /// matches ApiCertHash byte for byte, with equal length required.
        /// </summary>
        private static bool ValidateServerCertficate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            bool isMatch = false;
            byte[] hash = cert.GetCertHash();
            if (hash.Length == ApiCertHash.Length)
            {
                isMatch = true;
                for (int i = 0; i < hash.Length; i++)
                {
                    if (hash[i] != ApiCertHash[i])
                    {
                        isMatch = false;
                        break;
                    }
                }
            }

            return isMatch;
        }
    }
}
