/*
 * Turns job information and a conversion profile into a Ghostscript job that is ready to run.
 * BuildPrintJob creates the job with an email signature and fills its metadata. It then composes
 * the output path from the profile's target directory, copies the profile's passwords onto the job
 * and marks the job for automatic cleanup. Every call runs these steps in that order, so the path
 * is composed only after InitMetadata.
 */
using System;
using System.IO;
using NLog;
using taldario.PDFCreator.Core.Jobs;
using taldario.PDFCreator.Core.Settings;
using taldario.PDFCreator.Shared.Helper;
using taldario.PDFCreator.Utilities;

namespace taldario.PDFCreator.Server.Factories
{
    public class GhostScriptJobFactory : IPrintJobFactory
    {
        private readonly ITempFolderProvider _tempFolderProvider;
        private readonly Logger _logger;

        public GhostScriptJobFactory()
        {
            _logger = LogManager.GetCurrentClassLogger();
            _tempFolderProvider = new TempPathWrapper();
        }

        public IJob BuildPrintJob(IJobInfo jobInfo, ConversionProfile profile)
        {
            var jobTranslations = new JobTranslations();
            jobTranslations.EmailSignature = MailSignatureHelper.ComposeMailSignature(true);
            var job = new GhostscriptJob(jobInfo, profile, _tempFolderProvider, jobTranslations);
            job.InitMetadata();
            // Replaces tokens in the target directory and makes the result a valid folder name. It
            // then appends the job's own output filename and shortens the whole path if it is too
            // long.
            job.OutputFilenameTemplate = ComposeTargetFileName(job);
            ApplyPasswords(job);
            job.AutoCleanUp = true;

            return job;
        }

        private string ComposeTargetFileName(IJob job)
        {
            var tokenReplacer = job.TokenReplacer;
            var outputFilePath = Path.Combine(FileUtil.Instance.MakeValidFolderName(tokenReplacer.ReplaceTokens(job.Profile.AutoSave.TargetDirectory)),
                     job.ComposeOutputFilename());

            try
            {
                outputFilePath = FileUtil.Instance.EllipsisForTooLongPath(outputFilePath);
                _logger.Trace("FilePath after ellipsis: " + outputFilePath);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from shortening the path reaches callers as an IOException
                // that carries the path and FileUtil.MaxPathLength.
                throw new IOException("The file path is only a directory or the directory itself is already too long to append a filename under the limits of Windows (max " + FileUtil.MaxPathLength + " characters): " + outputFilePath);
            }
            return outputFilePath;
        }

        private void ApplyPasswords(IJob job)
        {
            // Copies the SMTP, FTP, PDF owner, PDF user and signature passwords from the profile
            // onto the job.
            job.Passwords.SmtpPassword = job.Profile.EmailSmtp.Password;
            job.Passwords.FtpPassword = job.Profile.Ftp.Password;
            job.Passwords.PdfOwnerPassword = job.Profile.PdfSettings.Security.OwnerPassword;
            job.Passwords.PdfUserPassword = job.Profile.PdfSettings.Security.UserPassword;
            job.Passwords.PdfSignaturePassword = job.Profile.PdfSettings.Signature.SignaturePassword;
        }
    }
}
