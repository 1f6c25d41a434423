/*
 * Tests the license signing rules without a server. The parser accepts an OK answer only with a
 * matching hash and marks forged or unsigned ones AUTH_FAILED. The request URL carries its
 * parameters in a fixed order and is signed over the path and the first four parameters, with the
 * key masked in the log.
 */
using System;
using System.Linq;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using taldario.LicenseValidator;
using taldario.LicenseValidator.LicenseServerContact;
using taldario.LicenseValidator.Machine;
using taldario.LicenseValidator.Wrapper;
using Xunit;

namespace taldario.PDFCreator.Server.Tests
{
    public class LicenseRulesTests
    {
        private readonly Hash _hash = new Hash(new LicenseHelper());

        [Fact]
        public void Parser_AcceptsOkOnlyWithAValidSignature_AndRefusalsWithout()
        {
            var parser = new ActivationParser(_hash);
            var answer = "Result=OK\nKey=KEY-1\nMessage=Valid\nActivatedTill=2999-01-01T00:00:00.0000000Z\nLicenseExpires=2999-01-01T00:00:00.0000000Z\n";

            // The signature line holds the hash of all lines before it, each ending in a newline.
            Assert.True(parser.TryParseActivation(answer + "Signature=" + _hash.GetHash(answer)));
            Assert.True(parser.ParsedActivation.IsActivationStillValid());
            // Parsing the composed activation again keeps the result OK, so the composed text
            // carries a valid signature.
            Assert.True(parser.TryParseActivation(ActivationParser.ComposeActivation(parser.ParsedActivation)));
            Assert.Equal(Result.OK, parser.ParsedActivation.Result);

            // A key changed after signing still parses, but the mismatch gives AUTH_FAILED, and a
            // missing signature does the same.
            Assert.True(parser.TryParseActivation(answer.Replace("KEY-1", "KEY-2") + "Signature=" + _hash.GetHash(answer)));
            Assert.Equal(Result.AUTH_FAILED, parser.ParsedActivation.Result);
            Assert.True(parser.TryParseActivation(answer));
            Assert.Equal(Result.AUTH_FAILED, parser.ParsedActivation.Result);

            // A refusal needs no signature, so an empty one is accepted as BLOCKED. An unknown
            // result or text that is not an answer fails to parse.
            Assert.True(parser.TryParseActivation("Result=BLOCKED\nKey=KEY-1\nSignature="));
            Assert.Equal(Result.BLOCKED, parser.ParsedActivation.Result);
            Assert.False(parser.TryParseActivation("Result=GRANTED\nSignature="));
            Assert.False(parser.TryParseActivation("<html>Not found</html>"));
        }

        [Fact]
        public void Request_IsSignedOverSortedParameters_AndLoggedWithTheKeyMasked()
        {
            var configuration = new Configuration(Product.PdfCreatorServer, "1.2.3", "Software\\Test") { BaseUrl = "http://127.0.0.1:1" };
            var webClient = new RecordingWebClient();
            var connection = new LicenseServerConnection(configuration, webClient, new Nonce(), _hash, new MachineId(new Kernel32()));
            var log = new MemoryTarget { Layout = "${message}" };
            var loggingConfiguration = new LoggingConfiguration();
            loggingConfiguration.AddRule(LogLevel.Debug, LogLevel.Fatal, log);
            // Routes Debug and higher messages to memory so that the logged URL can be checked;
            // the configuration is reset right after the call.
            LogManager.Configuration = loggingConfiguration;

            connection.GetActivationStringFromLicenseServer("SECRET-KEY");
            LogManager.Configuration = null;

            var url = new Uri(webClient.Url);
            var parameters = url.Query.TrimStart('?').Split('&');
            // extinfo, nonce, product_name and version come in alphabetical order, followed by pk
            // and h.
            Assert.Equal(new[] { "extinfo", "nonce", "product_name", "version", "pk", "h" }, parameters.Select(p => p.Split('=')[0]));
            Assert.Contains("product_name=pdfcreator_server", parameters);
            Assert.Contains("version=1.2.3", parameters);
            Assert.Equal("/api/licensing/v2/validate/SECRET-KEY/" + new MachineId(new Kernel32()).GetMachineId(), url.AbsolutePath);
            // Hashbase is the path, a bar, and the first four parameters joined by &. pk and h are
            // outside it, and h is its hash.
            Assert.Equal(url.AbsolutePath + "|" + string.Join("&", parameters.Take(4)), connection.Hashbase);
            Assert.Equal("h=" + _hash.GetHash(connection.Hashbase), parameters.Last());

            var logged = string.Join("\n", log.Logs);
            Assert.Contains("/validate/***/", logged);
            Assert.DoesNotContain("SECRET-KEY", logged);
        }

        private class RecordingWebClient : IWebClient
        {
            public string Url;
            public TimeSpan Timeout { get; set; }
            public Encoding Encoding { get; set; }

            public string DownloadString(string url)
            {
                Url = url;
                // The parser accepts a BLOCKED answer with an empty signature, so the request
                // completes without a server.
                return "Result=BLOCKED\nSignature=";
            }
        }
    }
}
