/*
 * Listens on a named pipe for job notifications and raises NewJob for each one. Init starts a
 * dedicated thread that creates the pipe server, registers HandleNewPipeMessage, starts listening,
 * and then blocks on a reset event. Shutdown sets that event and joins the thread, which then
 * shuts the pipe server down. Messages of the form "NewJob|<path>" become JobInfoEventArgs
 * carrying the inf file path; any other message is only traced.
 */
#region

using System;
using System.Threading;
using NLog;
using taldario.PDFCreator.Server.Wrapper;

#endregion

namespace taldario.PDFCreator.Server.PrintJobSource
{
    public class PipedPrintJobSource : IPrintJobSource
    {

        /// <summary>
        /// Used as both the pipe name and the server name passed to CreatePipeServer.
        /// </summary>
        private const string PipeName = "PDFCreator-Server";
        private Thread _pipeServerThread;
        private Logger _logger = LogManager.GetCurrentClassLogger();
        private AutoResetEventWrapper _pipeServerResetEvent = new AutoResetEventWrapper(false);

        public PipedPrintJobSource()
        {
            PipeServer = new PipeServerWrapper();
        }

        /// <summary>
        /// If replaced, it must be replaced before Init, because the pipe thread starts using it
        /// right away.
        /// </summary>
        public PipeServerWrapper PipeServer { get; set; }
        public event EventHandler<JobInfoEventArgs> NewJob;

        public void HandleNewPipeMessage(object sender, Utilities.Communication.MessageEventArgs e)
        {
            _logger.Trace("new PipeMessage: {0}", e.Message);
            const string newJobMessage = "NewJob|";

            // Everything after the prefix is taken as the path. For example,
            // "NewJob|C:\spool\a.inf" yields "C:\spool\a.inf".
            if (e.Message.StartsWith(newJobMessage))
            {
                var infPath = e.Message.Substring(newJobMessage.Length);
                CreateNewPrintJob(infPath);
            }
        }

        public void CreateNewPrintJob(string infFilePath)
        {
            // With no subscriber attached, the job notification is dropped.
            if (NewJob != null)
                NewJob(this, new JobInfoEventArgs
                {
                    InfFilePath = infFilePath
                });
        }

        public void Init()
        {
            _pipeServerThread = new Thread(PipeServerThread);
            _pipeServerThread.Name = "PipedPrintJobSource";
            _pipeServerThread.Start();
        }

        public void Shutdown()
        {
            _pipeServerResetEvent.Set();
            // Join returns only after PipeServer.Stop has finished, so the pipe is closed when
            // Shutdown returns. Init must have run first, since the thread is created there.
            _pipeServerThread.Join();
        }

        private void PipeServerThread()
        {
            _logger.Info("Starting PipeServer");
            PipeServer.CreatePipeServer(PipeName, PipeName);
            PipeServer.AddPipeMessageHandler(HandleNewPipeMessage);
            PipeServer.Start();

            _pipeServerResetEvent.WaitOne();
            PipeServer.PrepareShutdown();
            _logger.Info("Stopping PipeServer");
            PipeServer.Stop();
        }
    }

    public class JobInfoEventArgs : EventArgs
    {
        public string InfFilePath { get; set; }
    }
}
