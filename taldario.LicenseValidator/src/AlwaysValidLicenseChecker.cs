using System;
using System.Threading;

namespace taldario.LicenseValidator
{

    /// <summary>
    ///     A license checker implementation which always returns a valid license.
    /// </summary>
    public class AlwaysValidLicenseChecker : ILicenseChecker
    {
        private readonly Activation _activation;

        private EventHandler<LicenseStatusChangedEventArgs> _licenseStatusChanged;

        public AlwaysValidLicenseChecker()
        {
            _activation = CreateValidActivation();
        }

        public event EventHandler<LicenseStatusChangedEventArgs> LicenseStatusChanged
        {
            add
            {
                // Adds the handler without a lock: the loop retries whenever another thread
                // replaced the delegate between the read and the exchange, so no concurrent
                // subscription is lost.
                EventHandler<LicenseStatusChangedEventArgs> afterExchange, initialValue;
                do
                {
                    initialValue = _licenseStatusChanged;
                    EventHandler<LicenseStatusChangedEventArgs> combinedValue = initialValue + value;
                    afterExchange =
                        Interlocked.CompareExchange(ref _licenseStatusChanged, combinedValue, initialValue);
                } while (afterExchange != initialValue);
            }
            remove
            {
                EventHandler<LicenseStatusChangedEventArgs> afterExchange, initialValue;
                do
                {
                    initialValue = _licenseStatusChanged;
                    // Removing a handler that was never added leaves the list unchanged, and
                    // removing the last one leaves null.
                    EventHandler<LicenseStatusChangedEventArgs> combinedValue = initialValue - value;
                    afterExchange =
                        Interlocked.CompareExchange(ref _licenseStatusChanged, combinedValue, initialValue);
                } while (afterExchange != initialValue);
            }
        }

        /// <summary>
        /// Does nothing, because the status never changes and the event is never raised.
        /// </summary>
        public void StartActivationValidatorThread()
        {
            // NOP
        }

        public void StopActivationValidatorThread()
        {
            // NOP
        }

        public Activation GetSavedActivation()
        {
            return _activation;
        }

        public Activation GetActivation()
        {
            return _activation;
        }

        /// <summary>
        /// Any key, including null or empty, yields the same activation.
        /// </summary>
        public Activation ActivateWithKey(string key)
        {
            return _activation;
        }

        /// <summary>
        /// All callers share this one instance, so a change made through any returned reference is
        /// seen by every caller. DateTime.MaxValue stands for no expiry and no activation deadline.
        /// </summary>
        private Activation CreateValidActivation()
        {
            var activation = new Activation
            {
                Result = Result.OK,
                Message = "Valid License",
                ActivatedTill = DateTime.MaxValue,
                LicenseExpires = DateTime.MaxValue,
                Exists = true
            };
            return activation;
        }
    }
}
