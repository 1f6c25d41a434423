/*
 * Public contract for license checking. It raises LicenseStatusChanged and starts or stops
 * background validation threads for online or offline activation. It also activates with a key or
 * an offline activation string, and reads or saves activations.
 */
using System;

namespace taldario.LicenseValidator
{
    public interface ILicenseChecker
    {
        event EventHandler<LicenseStatusChangedEventArgs> LicenseStatusChanged;
        void StartActivationValidatorThread();

        void StartOfflineActivationValidatorThread();

        void StopActivationValidatorThread();

        Activation GetSavedActivation();

        Activation GetActivation();

        Activation ActivateWithKey(string key);

        Activation ActivateWithoutSavingActivation(string key);

        void SaveActivation(Activation activation);

        string GetOfflineActivationString(string key);

        Activation ActivateOfflineActivationStringFromLicenseServer(string offlineActivationString);
    }
}
