/*
 * Enumerates two activation methods, Online_v2 and Offline, pinned to the values 0 and 1.
 */
namespace taldario.LicenseValidator
{
    public enum ActivationMethod
    {
        Online_v2 = 0,
        Offline = 1
    }
}
