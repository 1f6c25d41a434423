/*
 * Builds a signed validation request for a license key and sends it to the license server.
 * GenerateRequestUrl builds the path from the key and machine id and adds sorted query parameters
 * that include a fresh nonce. It hashes path and parameters together and appends that hash.
 * GetActivationStringFromLicenseServer prefixes the configured base URL and downloads the
 * response. The constructor sets the injected web client's encoding to UTF-8 and its timeout from
 * the configuration. Hashbase and Hash hold the values from the most recently built URL and are
 * overwritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;

namespace taldario.LicenseValidator.LicenseServerContact
{
    internal class LicenseServerConnection : ILicenseServerConnection
    {
        /// <summary>
        /// Sent unchanged as the pk query parameter of every request.
        /// </summary>
        private const int PublicKey = 0;
        private const string Location = "/api/licensing/v2/validate/";
        private readonly Configuration _configuration;
        private readonly IHash _hash;
        private readonly Machine.IMachineId _machineId;
        private readonly INonce _nonce;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IWebClient _webClient;

        public LicenseServerConnection(Configuration configuration, IWebClient webClient, INonce nonce, IHash hash,
            Machine.IMachineId machineId)
        {
            _configuration = configuration;
            _webClient = webClient;
            _webClient.Encoding = Encoding.UTF8;
            _webClient.Timeout = configuration.WebRequestTimeout;

            _nonce = nonce;
            _hash = hash;
            _machineId = machineId;
        }

        /// <summary>
        /// Set by GenerateRequestUrl to the hash of Hashbase from the latest call.
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// The exact string that was hashed: the request path and the sorted parameters joined by a
        /// vertical bar.
        /// </summary>
        public string Hashbase { get; set; }

        public string GetActivationStringFromLicenseServer(string key)
        {
            //Generate url for querying the server
            var requestUrl = _configuration.BaseUrl + GenerateRequestUrl(key);
            // Masks the key in the logged URL; the empty check matters because string.Replace
            // throws on a null or empty search string.
            _logger.Debug("Sending request: {0}", string.IsNullOrEmpty(key) ? requestUrl : requestUrl.Replace(key, "***"));

            string responseString;
            try
            {
                //Query the server and wait for an response
                responseString = _webClient.DownloadString(requestUrl);

                _logger.Debug("Recieved response: {0}", responseString);
            }
            catch (System.Net.WebException e)
            {
                // Only WebException is caught and turned into a null result, so callers must read
                // null as no server contact; any other exception propagates.
                _logger.Info("Could not contact license server: {0}", e);
                responseString = null;
            }

            return responseString;
        }

        public string GenerateRequestUrl(string licenseKey)
        {
            // A new nonce is drawn on each call, so two URLs for the same key differ, and so do
            // their hashes.
            var parameters = new Dictionary<string, string>
            {
                {"extinfo", "1"},
                {"product_name", _configuration.GetProductAsString()},
                {"version", _configuration.Version},
                {"nonce", _nonce.GenerateRandomString()}
            };


            var sbUrl = new StringBuilder();
            sbUrl.Append(Location);
            sbUrl.Append(licenseKey);
            sbUrl.Append("/");
            sbUrl.Append(_machineId.GetMachineId());

            var requestUrlPath = sbUrl.ToString();

            var parameterKeys = parameters.Keys.ToList();
            // Sorting fixes the parameter order so the hashed string is repeatable: extinfo,
            // nonce, product_name, version.
            parameterKeys.Sort();

            var sortedParameters = new List<string>();
            foreach (var key in parameterKeys)
            {
                sortedParameters.Add(key.ToLower() + "=" + parameters[key]);
            }

            var requestUrlGetParameters = string.Join("&", sortedParameters);

            // For key K and machine M this reads
            // /api/licensing/v2/validate/K/M|extinfo=1&nonce=...&product_name=...&version=...; pk
            // and h are not part of it.
            Hashbase = requestUrlPath + "|" + requestUrlGetParameters;
            Hash = _hash.GetHash(Hashbase);

            // pk and h are appended after the signed parameters, so they stay outside Hashbase and
            // the hash does not cover itself.
            var url = requestUrlPath + "?" + requestUrlGetParameters + "&pk=" + PublicKey + "&h=" + Hash;
            return url;
        }
    }
}
