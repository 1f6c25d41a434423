using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using taldario.LicenseValidator.LicenseServerContact;

namespace taldario.LicenseValidator
{
    /// <summary>
    /// An activation is plain "Name=Value" lines (Result, Key, Message, ActivatedTill,
    /// LicenseExpires) and a last line "Signature=...", the hash of all lines before it. An answer
    /// whose signature does not verify can only refuse: an OK becomes AUTH_FAILED.
    /// </summary>
    internal class ActivationParser : IActivationParser
    {
        private const string SignatureName = "Signature";
        private readonly IHash _hash;

        public ActivationParser(IHash hash)
        {
            _hash = hash;
        }

        public Activation ParsedActivation { get; private set; }

        public bool TryParseActivation(string responseString)
        {
            ParsedActivation = null;
            if (string.IsNullOrEmpty(responseString))
                return false;

            var text = responseString.Replace("\r\n", "\n");
            var signatureStart = text.LastIndexOf("\n" + SignatureName + "=", StringComparison.Ordinal);
            var signedPart = signatureStart < 0 ? text : text.Substring(0, signatureStart + 1);
            var signature = signatureStart < 0 ? "" : text.Substring(signatureStart + SignatureName.Length + 2).Trim();

            var values = new Dictionary<string, string>();
            foreach (var line in signedPart.Split('\n').Where(l => l.Contains("=")))
            {
                var separator = line.IndexOf('=');
                values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }

            Result result;
            if (!values.ContainsKey("Result") || !Enum.TryParse(values["Result"], out result) || !Enum.IsDefined(typeof(Result), result))
                return false;

            var activation = new Activation
            {
                Result = result,
                Key = Value(values, "Key"),
                Message = Value(values, "Message"),
                ActivatedTill = ParseDate(Value(values, "ActivatedTill")),
                LicenseExpires = ParseDate(Value(values, "LicenseExpires")),
                Exists = true,
                Signature = signature
            };

            if (activation.Result == Result.OK && !string.Equals(_hash.GetHash(signedPart), signature, StringComparison.Ordinal))
            {
                activation.Result = Result.AUTH_FAILED;
                activation.Message = "The signature of the activation is not valid.";
            }

            ParsedActivation = activation;
            return true;
        }

        /// <summary>
        /// Writes the activation in the format TryParseActivation reads, with the signature it came
        /// with, so a changed activation no longer verifies.
        /// </summary>
        public static string ComposeActivation(Activation activation)
        {
            var sb = new StringBuilder();
            sb.Append("Result=" + activation.Result + "\n");
            sb.Append("Key=" + activation.Key + "\n");
            sb.Append("Message=" + activation.Message + "\n");
            sb.Append("ActivatedTill=" + activation.ActivatedTill.ToString("o", CultureInfo.InvariantCulture) + "\n");
            sb.Append("LicenseExpires=" + activation.LicenseExpires.ToString("o", CultureInfo.InvariantCulture) + "\n");
            sb.Append(SignatureName + "=" + activation.Signature);
            return sb.ToString();
        }

        private static string Value(IDictionary<string, string> values, string name)
        {
            string value;
            return values.TryGetValue(name, out value) && value != "" ? value : null;
        }

        private static DateTime ParseDate(string value)
        {
            DateTime date;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? date : DateTime.MinValue;
        }
    }
}
