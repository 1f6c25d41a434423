using System;
using NLog;
using taldario.LicenseValidator.LicenseServerContact;
using taldario.LicenseValidator.Machine;
using taldario.LicenseValidator.Wrapper;

namespace taldario.LicenseValidator
{
    public class LicenseChecker : ILicenseChecker
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly Configuration _configuration;
        private readonly IActivationManager _activationManager;
        private readonly ITimer _timer;
        private readonly object _lockObject = new object();
        private Activation _lastActivation;
        private bool _validatorRunning;

        public LicenseChecker(Configuration configuration)
        {
            _configuration = configuration;
            var licenseRegAccess = new LicenseRegAccess(configuration);
            configuration.BaseUrl = licenseRegAccess.GetLicenseServerUrl() ?? configuration.BaseUrl;

            var hash = new Hash(new LicenseHelper());
            var licenseServerConnection = new LicenseServerConnection(configuration, new WebClientWrapper(), new Nonce(),
                hash, new MachineId(new Kernel32()));
            _activationManager = new ActivationManager(licenseServerConnection, new ActivationParser(hash), licenseRegAccess);
            _timer = new TimerWrapper();
        }

        public event EventHandler<LicenseStatusChangedEventArgs> LicenseStatusChanged;

        /// <summary>
        /// Checks online after the configured time span, an hour later again when the server could
        /// not be reached.
        /// </summary>
        public void StartActivationValidatorThread()
        {
            StartValidator();
            _timer.SetTimer(ValidateOnline, _configuration.CaluclateActionValidatorTimespan());
        }

        /// <summary>
        /// Checks the saved activation at each next midnight.
        /// </summary>
        public void StartOfflineActivationValidatorThread()
        {
            StartValidator();
            _timer.SetTimerForNextMidnight(ValidateOffline);
        }

        public void StopActivationValidatorThread()
        {
            lock (_lockObject)
            {
                _validatorRunning = false;
                _timer.DisposeTimer();
            }
        }

        public Activation GetSavedActivation()
        {
            return _activationManager.LoadExistingActivation();
        }

        /// <summary>
        /// A saved activation that is still valid is used as it is; otherwise the server is asked.
        /// Without a connection the saved activation is kept.
        /// </summary>
        public Activation GetActivation()
        {
            var savedActivation = GetSavedActivation();
            if (savedActivation.IsActivationStillValid() || savedActivation.Key == null)
                return Remember(savedActivation);

            var serverResponse = _activationManager.TryGetActivationFromServer(savedActivation.Key);
            if (!serverResponse.SuccessfullyContactedServer && savedActivation.Exists)
                return Remember(savedActivation);
            return Remember(serverResponse.Activation);
        }

        public Activation ActivateWithKey(string key)
        {
            return _activationManager.TryGetActivationFromServer(key).Activation;
        }

        public Activation ActivateWithoutSavingActivation(string key)
        {
            return _activationManager.TryGetActivationFromServer(key, false).Activation;
        }

        public void SaveActivation(Activation activation)
        {
            _activationManager.SaveActivation(activation);
        }

        public string GetOfflineActivationString(string key)
        {
            return _activationManager.BuildOfflineActivationString(key);
        }

        public Activation ActivateOfflineActivationStringFromLicenseServer(string offlineActivationString)
        {
            return _activationManager.ActivateString(offlineActivationString);
        }

        private Activation Remember(Activation activation)
        {
            _lastActivation = activation;
            return activation;
        }

        private void StartValidator()
        {
            lock (_lockObject)
            {
                _validatorRunning = true;
                if (_lastActivation == null)
                    _lastActivation = GetSavedActivation();
            }
        }

        private void ValidateOnline(object state)
        {
            var key = GetSavedActivation().Key;
            var serverResponse = key == null ? null : _activationManager.TryGetActivationFromServer(key);
            lock (_lockObject)
            {
                if (!_validatorRunning)
                    return;
                if (serverResponse == null || !serverResponse.SuccessfullyContactedServer)
                {
                    _logger.Info("The license server could not be reached; next try in one hour.");
                    _timer.SetTimerForOneHour(ValidateOnline);
                    return;
                }
                _timer.SetTimer(ValidateOnline, _configuration.CaluclateActionValidatorTimespan());
            }
            RaiseIfChanged(serverResponse.Activation);
        }

        private void ValidateOffline(object state)
        {
            var savedActivation = GetSavedActivation();
            lock (_lockObject)
            {
                if (!_validatorRunning)
                    return;
                _timer.SetTimerForNextMidnight(ValidateOffline);
            }
            RaiseIfChanged(savedActivation);
        }

        private void RaiseIfChanged(Activation activation)
        {
            var lastActivation = _lastActivation;
            _lastActivation = activation;
            if (lastActivation != null && lastActivation.Result == activation.Result)
                return;
            LicenseStatusChanged?.Invoke(this, new LicenseStatusChangedEventArgs(activation));
        }
    }
}
