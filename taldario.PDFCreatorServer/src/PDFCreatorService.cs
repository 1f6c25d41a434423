/*
 * Runs the conversion server as a Windows service. The constructor sets up translation, loads
 * settings, and starts event-log logging at the configured level. It then builds the server from
 * those settings and gets a license checker. The order matters because logging and the server both
 * read the loaded settings. On start, the license is checked, against a saved activation when
 * offline, and a Ghostscript installation is looked for; the server starts only when both pass.
 * While running, license status changes can stop the service; on stop, the server is halted if
 * running and the validator thread is stopped.
 */
#region

using System;
using System.ComponentModel;
using System.ServiceProcess;
using NLog;
using taldario.LicenseValidator;
using taldario.PDFCreator.Server.Wrapper;
using taldario.PDFCreator.Shared.Helper;

#endregion

namespace taldario.PDFCreator.Server
{
    public sealed class PDFCreatorService : ServiceBase
    {
        private readonly ILicenseChecker _licenseChecker;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly PDFCreatorServer _pdfCreatorServer;
        /// <summary>
        /// Set by LicenseValid to the activation obtained at start. Later status changes arrive as
        /// event arguments and do not update this field.
        /// </summary>
        private Activation _activation;
        private IContainer components;

        public PDFCreatorService()
        {
            // Sets the service name before anything else. AutoLog is off, so the base class writes
            // no start or stop entries of its own, and event-log output comes only from the logger
            // set up below.
            InitializeComponent();

            InitializeTranslator();
            // Settings must be loaded before logging is set up, because the logging level is read
            // from them.
            var settingsManager = LoadSettings();
            InitializeLogging(settingsManager);

            _pdfCreatorServer = new PDFCreatorServer(settingsManager);
            // The checker is only configured here; no activation is fetched until OnStart.
            _licenseChecker = ConfigureLicenseChecker();
        }

        private ILicenseChecker ConfigureLicenseChecker()
        {
            var licenceCheckerFactory = new LicenseCheckerFactory();
            return licenceCheckerFactory.ConfigureLicenseChecker();
        }

        private static void InitializeLogging(SettingsManager settingsManager)
        {
            Shared.Helper.Logging.LoggingHelper.InitEventLogLogger("PDFCreatorService", "PDFCreator Server",
                settingsManager.Settings.GeneralSettings.LoggingLevel);
        }

        private SettingsManager LoadSettings()
        {
            var settingsManager = new SettingsManager();
            settingsManager.LoadSettings();

            return settingsManager;
        }

        private static void InitializeTranslator()
        {
            // The service's translator is fixed to English here; the Language setting is not
            // consulted.
            TranslationHelper.Instance.InitTranslator("English", null);
        }

        /// <summary>
        /// A failed license check ends OnStart with the exception raised in LicenseValid. A missing
        /// Ghostscript ends it with a plain return after a fatal log entry.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (!LicenseValid())
                return;

            if (!GhostScriptIsThere())
                return;

            _pdfCreatorServer.Start();
            _logger.Trace("Service started");
        }

        /// <summary>
        /// When offline, gets the locally saved activation; otherwise gets it from GetActivation.
        /// If the activation is valid, subscribes to status changes and starts the matching
        /// validator thread. An invalid activation is logged in detail and then raised as an
        /// exception instead of returning false.
        /// </summary>
        private bool LicenseValid()
        {
            if (OfflineCheck.IsOffline)
            {
                _activation = _licenseChecker.GetSavedActivation();
                _logger.Info(
                    "Offline mode, in case of any license errors please perform the offline activation again");
            }
            else
            {
                _activation = _licenseChecker.GetActivation();
            }

            if (_activation.IsActivationStillValid())
            {
                _logger.Info("License is valid.");
                // Subscribing before the validator thread starts means every status change that
                // thread reports reaches the handler.
                _licenseChecker.LicenseStatusChanged += LicenseCheckerOnLicenseStatusChanged;
                // The same offline flag picks the validator that matches how the activation was
                // obtained.
                if (OfflineCheck.IsOffline)
                    _licenseChecker.StartOfflineActivationValidatorThread();
                else
                    _licenseChecker.StartActivationValidatorThread();
                return true;
            }

            LogInvalidActivationStatus(_activation);

            _logger.Warn("Stopping service.");

            throw new Exception("INVALID LICENSE OR ACTIVATION!");
        }

        /// <summary>
        /// Only LICENSE_EXPIRED gets the detailed message with both the license and activation
        /// expiry dates; every other result logs the checker's own status message.
        /// </summary>
        private void LogInvalidActivationStatus(Activation activation)
        {
            if (activation.Result == Result.LICENSE_EXPIRED)
            {
                _logger.Fatal(
                    "Your activation is not valid! Please renew your activation. \nLicense valid until: {0} \nActivation valid until: {1}",
                    activation.LicenseExpires, activation.ActivatedTill);
            }
            else
            {
                _logger.Fatal("Your license is not valid!\nLicense Status: {0}", activation.Message);
            }
        }


        /// <summary>
        /// Each reported activation is checked again. A valid one is only logged; an invalid one is
        /// logged in detail and the service is stopped through Stop(), which leads into OnStop.
        /// </summary>
        private void LicenseCheckerOnLicenseStatusChanged(object sender,
            LicenseStatusChangedEventArgs licenseStatusChangedEventArgs)
        {
            var newActivation = licenseStatusChangedEventArgs.Activation;

            if (newActivation.IsActivationStillValid())
            {
                _logger.Info("License is valid.");
            }
            else
            {
                LogInvalidActivationStatus(newActivation);
                Stop();
            }
        }

        /// <summary>
        /// Ghostscript does the conversions, so finding no usable instance is logged as fatal and
        /// start is refused.
        /// </summary>
        private bool GhostScriptIsThere()
        {
            var ghostScriptWrapper = new GhostScriptWrapper();
            if (ghostScriptWrapper.HasGhostscriptInstance())
                return true;

            _logger.Fatal("No GhostScript instance found! Can't start the server!");
            return false;
        }

        /// <summary>
        /// The server is stopped only if running, because OnStart can return before starting it.
        /// The validator thread is told to stop regardless of whether it was started.
        /// </summary>
        protected override void OnStop()
        {
            if (_pdfCreatorServer.IsRunning)
                _pdfCreatorServer.Stop();

            _licenseChecker.StopActivationValidatorThread();

            _logger.Trace("Service stopped");
        }

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose and only if they were created.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            AutoLog = false;
            ServiceName = "PDFCreatorService";
        }
    }
}
