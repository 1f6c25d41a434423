using System;

namespace taldario.LicenseValidator
{
    public class LicenseStatusChangedEventArgs : EventArgs
    {
        public LicenseStatusChangedEventArgs(Activation activation)
        {
            Activation = activation;
        }

        public Activation Activation { get; private set; }
    }
}
