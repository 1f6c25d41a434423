/*
 * Adapts WebClientWithTimeout to IWebClient. Each download creates a new client, copies this
 * wrapper's encoding and timeout onto it, fetches through the certificate-checking download and
 * disposes the client.
 */
using System;
using System.Text;

namespace taldario.LicenseValidator.LicenseServerContact
{
    internal class WebClientWrapper : IWebClient
    {
        public TimeSpan Timeout { get; set; }

        public Encoding Encoding { get; set; }

        public WebClientWrapper()
        {
            // Two minutes by default; LicenseServerConnection overwrites it with the configured
            // request timeout.
            Timeout = TimeSpan.FromMinutes(2);
        }

        public string DownloadString(string url)
        {
            string downloadResult;

            using (var webClient = new WebClientWithTimeout())
            {
                webClient.Encoding = Encoding;
                webClient.Timeout = Timeout;
                downloadResult = webClient.DownloadStringAndValidateCert(url);
            }

            return downloadResult;
        }
    }
}
