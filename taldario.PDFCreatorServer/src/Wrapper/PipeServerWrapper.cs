// ReSharper disable once CheckNamespace

using System;
using NLog;
using taldario.PDFCreator.Utilities.Communication;

namespace taldario.PDFCreator.Server.Wrapper
{
    /// <summary>
    /// Forwards calls to the PipeServer made by CreatePipeServer, which must run first because
    /// every other method uses that instance.
    /// </summary>
    public class PipeServerWrapper
    {
        private PipeServer _pipeServer;
        private Logger _logger = LogManager.GetCurrentClassLogger();
        public virtual void CreatePipeServer(string pipeName, string serverName)
        {
            _pipeServer = PipeServer.CreatePipeServer(pipeName, serverName);
        }

        public virtual void Start()
        {
            _pipeServer.Start();
        }

        public virtual void PrepareShutdown()
        {
            _pipeServer.PrepareShutdown();
        }

        /// <summary>
        /// An ApplicationException while stopping is logged as a warning and swallowed, so shutdown
        /// carries on; other exceptions propagate.
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                _pipeServer.Stop();
            }
            catch (ApplicationException ex)
            {
                _logger.WarnException("Exception during Shutdown: " + ex, ex);
            }
        }

        public virtual void AddPipeMessageHandler(EventHandler<MessageEventArgs> handleNewPipeMessage)
        {
            // Handlers are attached to the current instance and are not removed here.
            _pipeServer.OnNewMessage += handleNewPipeMessage;
        }
    }
}
