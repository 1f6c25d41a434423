// Stand-in for the vendor's license server, which can't be had here. It listens on 127.0.0.1 and
// answers every validation request with an unsigned refusal for the requested key, in the format
// of the validator's ActivationParser. It always refuses: it signs nothing and grants nothing.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace taldario.LicenseServer
{
    public class RefusingLicenseServer : IDisposable
    {
        private const string ValidatePath = "/api/licensing/v2/validate/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public RefusingLicenseServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "RefusingLicenseServer" };
            _thread.Start();
        }

        public string BaseUrl { get; private set; }

        public static string Refusal(string key)
        {
            return "Result=" + "INVALID_LICENSE_KEY" + "\nKey=" + key +
                   "\nMessage=The license server refuses the key " + key + "." +
                   "\nActivatedTill=0001-01-01T00:00:00.0000000\nLicenseExpires=0001-01-01T00:00:00.0000000\nSignature=";
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var path = context.Request.Url.AbsolutePath;
                var segments = path.StartsWith(ValidatePath) ? path.Substring(ValidatePath.Length).Split('/') : new string[0];
                if (segments.Length == 2)
                    Answer(context, 200, Refusal(Uri.UnescapeDataString(segments[0])));
                else
                    Answer(context, 404, "Not found");
            }
        }

        private static void Answer(HttpListenerContext context, int statusCode, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            using (var server = new RefusingLicenseServer(port))
            {
                Console.WriteLine("Refusing license server listening on {0}", server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
