using System;

namespace taldario.LicenseValidator
{
    public class Activation
    {
        public Result Result { get; set; }
        public string Message { get; set; }
        public DateTime ActivatedTill { get; set; }
        public DateTime LicenseExpires { get; set; }
        public bool Exists { get; set; }

        /// <summary>
        /// The license key the activation was made for.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The signature that came with the server's answer; it is saved with the activation.
        /// </summary>
        internal string Signature { get; set; }

        public bool IsActivationStillValid()
        {
            return Result == Result.OK && ActivatedTill > DateTime.Now;
        }
    }
}
