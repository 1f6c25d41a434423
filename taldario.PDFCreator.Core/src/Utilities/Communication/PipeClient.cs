/*
 * Sends one line to a named pipe server on this machine and waits for its one-line answer.
 * SendMessage counts only the server's acknowledgement as success. Connect, which the server class
 * also uses to probe for a running instance, retries until a deadline.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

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
                // A failure to connect within five seconds, to write or to read ends in the catch
                // and yields false.
                using (var client = Connect(_pipeName, TimeSpan.FromSeconds(5)))
                {
                    var encoding = new UTF8Encoding(false);
                    var writer = new StreamWriter(client, encoding) { AutoFlush = true };
                    writer.WriteLine(message);
                    // Exactly one line is read back, and a closed pipe gives null, which also
                    // yields false.
                    return new StreamReader(client, encoding).ReadLine() == PipeServer.Acknowledgement;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries again until the timeout, as the server is briefly away between two clients.
        /// </summary>
        internal static NamedPipeClientStream Connect(string pipeName, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                try
                {
                    // Each attempt may wait the full timeout, so the total can exceed it. A
                    // failure before the deadline disposes the stream and retries after 50 ms, and
                    // a failure after it passes out to the caller.
                    client.Connect((int)timeout.TotalMilliseconds);
                    return client;
                }
                catch (Exception) when (DateTime.UtcNow < deadline)
                {
                    client.Dispose();
                    Thread.Sleep(50);
                }
            }
        }
    }
}
