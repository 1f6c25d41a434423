using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace taldario.PDFCreator.Utilities.Communication
{
    public class PipeClient
    {
        private readonly string _pipeName;

        private PipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        public static PipeClient CreatePipeClient(string pipeName)
        {
            return new PipeClient(pipeName);
        }

        /// <summary>
        /// True when the server has taken the message.
        /// </summary>
        public bool SendMessage(string message)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    client.Connect(5000);
                    var encoding = new UTF8Encoding(false);
                    var writer = new StreamWriter(client, encoding) { AutoFlush = true };
                    writer.WriteLine(message);
                    return new StreamReader(client, encoding).ReadLine() == PipeServer.Acknowledgement;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
