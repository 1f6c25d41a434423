/*
 * Takes an inf job file named on the command line, moves the job into its own folder under a Spool
 * directory in the temp path unless it is already there, and sends the resulting inf path to a
 * named-pipe server as a NewJob message. Main reads the logging level from the registry first, so
 * logging is set up before any job work. EnsureJobFileIsInSpoolForService sets the shared
 * _spoolFolder field that MoveSpoolFile then reads, so MoveSpoolFile must only run after it. If no
 * server instance is running, the job is only logged, not sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings.Enums;
using taldario.PDFCreator.Shared.Helper.Logging;
using taldario.PDFCreator.Utilities;
using taldario.PDFCreator.Utilities.Communication;
using taldario.PDFCreator.Utilities.IO;
using LogManager = NLog.LogManager;

namespace taldario.PDFCreator.Server.PrintJobSource
{
    internal class Program
    {
        private const string PipeName = "PDFCreator-Server";
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by EnsureJobFileIsInSpoolForService on every call and read by MoveSpoolFile; null
        /// until the first call.
        /// </summary>
        private static string _spoolFolder;

        /// <summary>
        /// Returns whatever SendMessage reports, so a false result becomes a logged warning in
        /// SendNewPrintJob.
        /// </summary>
        private static bool TrySendPipeMessage(string message)
        {
            var pipeClient = PipeClient.CreatePipeClient(PipeName);
            return pipeClient.SendMessage(message);
        }

        private static void SendNewPrintJob(string path)
        {
            // For a path C:\Temp\Spool\job1\job1.inf the message is
            // "NewJob|C:\Temp\Spool\job1\job1.inf".
            var message = string.Format("NewJob|{0}", path);
            if (TrySendPipeMessage(message))
                Logger.Info("PrintJob {0} sent through Pipe.", path);
            else
                Logger.Warn("Print Job {0} could not be sent.", path);
        }

        private static void Main(string[] args)
        {
            LoggingLevel loggingLevel = ReadLogLevel();
            LoggingHelper.InitEventLogLogger("PDFCreatorPrintJobSource", "PDFCreator Server", loggingLevel);

            try
            {
                // Without an InfoDataFile argument, Main does nothing beyond setting up logging.
                var parser = new CommandLineParser(args);
                if (parser.HasArgument("InfoDataFile"))
                {
                    var infFile = parser.GetArgument("InfoDataFile");

                    Logger.Debug("PrintJobSource called with inf file: {0}", infFile);

                    try
                    {
                        // If the move fails, the files already moved go back and the original inf
                        // path is sent on unchanged, so the server still hears about the job.
                        infFile = EnsureJobFileIsInSpoolForService(infFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("The job {0} could not be moved into the spool. {1}", infFile, ex);
                    }

                    // This check comes after the move, so a job is moved into the spool even when
                    // no server is listening.
                    if (PipeServer.ServerInstanceRunning(PipeName))
                    {
                        SendNewPrintJob(infFile);
                    }
                    else
                    {
                        Logger.Debug("Pipe server {0} not found", PipeName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An unexpected error occured. {0}", ex);
            }
        }

        private static LoggingLevel ReadLogLevel()
        {
            // Info is the fallback when the registry value is missing, because ToString on the
            // null result throws, or when it cannot be parsed as a LoggingLevel; the empty catch
            // swallows both.
            var logLevel = LoggingLevel.Info;
            try
            {
                var loggingLevel = Registry
                   .GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\taldario\\PDFCreator Server\\Settings\\GeneralSettings", "LoggingLevel", null)
                   .ToString();

                logLevel = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), loggingLevel);
            }
            catch (Exception)
            {
            }

            return logLevel;
        }

        private static string EnsureJobFileIsInSpoolForService(string path)
        {
            _spoolFolder = GetSpoolFolderPath();
            // The prefix test ignores case and uses the full path, but the caller's path is
            // returned as given.
            if (Path.GetFullPath(path).StartsWith(_spoolFolder, StringComparison.InvariantCultureIgnoreCase))
                return path;
            return MoveSpoolFile(path);
        }

        private static string GetSpoolFolderPath()
        {
            return Path.Combine(new TempPathWrapper().GetTempPath(), "Spool");
        }

        private static string MoveSpoolFile(string infFile)
        {
            if (!Directory.Exists(_spoolFolder))
                Directory.CreateDirectory(_spoolFolder);

            var jobInfo = new JobInfo(infFile);

            var jobName = Path.GetFileNameWithoutExtension(infFile);

            var spoolJobName = Path.Combine(_spoolFolder, jobName);
            spoolJobName = new UniqueDirectory(spoolJobName).MakeUniqueDirectory();
            Directory.CreateDirectory(spoolJobName);

            var spoolInfFile = Path.Combine(spoolJobName, jobName + ".inf");
            var movedFiles = new Dictionary<string, string>();
            try
            {
                foreach (var sourceFile in jobInfo.SourceFiles)
                {
                    // Every source file lands directly in the job folder under its bare file name.
                    var spoolFile = Path.Combine(spoolJobName, Path.GetFileName(sourceFile.Filename));
                    File.Move(sourceFile.Filename, spoolFile);
                    // Maps each new spool path to its original path so the catch block can move
                    // each file back.
                    movedFiles.Add(spoolFile, sourceFile.Filename);
                    // The saved inf then names each source file by bare name only, matching its
                    // new place beside the inf.
                    sourceFile.Filename = Path.GetFileName(sourceFile.Filename);
                }

                jobInfo.SaveInf(spoolInfFile);
            }
            catch (Exception)
            {
                // Files moved before the failure go back, so the original inf names them again.
                foreach (var movedFile in movedFiles)
                    File.Move(movedFile.Key, movedFile.Value);
                // Removes the job folder and anything left in it, such as a partly written inf,
                // before the exception reaches Main.
                Directory.Delete(spoolJobName, true);
                throw;
            }

            // The original inf is deleted only after all source files moved and the new inf was
            // saved.
            File.Delete(infFile);

            Logger.Info("File moved from {0} to {1}", infFile, spoolInfFile);

            // Main sends this new path to the server in place of the original.
            return spoolInfFile;
        }
    }
}
