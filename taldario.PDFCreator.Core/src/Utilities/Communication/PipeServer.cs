using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using NLog;

namespace taldario.PDFCreator.Utilities.Communication
{
    /// <summary>
    /// Takes one client after another on a named pipe until stopped. A client sends one line, the
    /// server raises OnNewMessage with it and answers "OK".
    /// </summary>
    public class PipeServer
    {
        public const string Acknowledgement = "OK";
        private static readonly Encoding MessageEncoding = new UTF8Encoding(false);
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _pipeName;
        private readonly string _serverName;
        private Thread _thread;
        private volatile bool _running;

        private PipeServer(string pipeName, string serverName)
        {
            _pipeName = pipeName;
            _serverName = serverName;
        }

        public event EventHandler<MessageEventArgs> OnNewMessage;

        public static PipeServer CreatePipeServer(string pipeName, string serverName)
        {
            return new PipeServer(pipeName, serverName);
        }

        /// <summary>
        /// True when a server answers on the pipe.
        /// </summary>
        public static bool ServerInstanceRunning(string pipeName)
        {
            try
            {
                using (PipeClient.Connect(pipeName, TimeSpan.FromMilliseconds(500)))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Start()
        {
            _running = true;
            _thread = new Thread(Listen) { IsBackground = true, Name = _serverName };
            _thread.Start();
        }

        /// <summary>
        /// Messages that arrive from now on are no longer handled.
        /// </summary>
        public void PrepareShutdown()
        {
            _running = false;
        }

        /// <summary>
        /// Wakes the waiting server with an empty connection and waits until it has ended.
        /// </summary>
        public void Stop()
        {
            _running = false;
            if (_thread == null)
                return;
            ServerInstanceRunning(_pipeName);
            if (!_thread.Join(TimeSpan.FromSeconds(10)))
                throw new ApplicationException("The pipe server " + _serverName + " did not stop.");
        }

        /// <summary>
        /// The next instance is opened before a connected client is served, so the pipe keeps
        /// listening and a client that connects meanwhile waits for it.
        /// </summary>
        private void Listen()
        {
            var server = CreateServerStream();
            while (_running)
            {
                try
                {
                    server.WaitForConnection();
                    var connectedServer = server;
                    server = CreateServerStream();
                    using (connectedServer)
                    {
                        if (_running)
                            HandleClient(connectedServer);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("Pipe server {0}: {1}", _serverName, ex.Message);
                    Thread.Sleep(100);
                    server.Dispose();
                    server = CreateServerStream();
                }
            }
            server.Dispose();
        }

        private NamedPipeServerStream CreateServerStream()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        private void HandleClient(Stream stream)
        {
            var reader = new StreamReader(stream, MessageEncoding);
            var message = reader.ReadLine();
            if (string.IsNullOrEmpty(message))
                return;

            OnNewMessage?.Invoke(this, new MessageEventArgs(message));

            var writer = new StreamWriter(stream, MessageEncoding) { AutoFlush = true };
            writer.WriteLine(Acknowledgement);
        }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
