/*
 * Download abstraction: callers set a timeout and a text encoding, then fetch a URL's content as a
 * string.
 */
using System;
using System.Text;

namespace taldario.LicenseValidator.LicenseServerContact
{
    internal interface IWebClient
    {
        TimeSpan Timeout { get; set; }
        Encoding Encoding { get; set; }

        string DownloadString(string url);
    }
}
