/*
 * Returns the serial number of the system volume as a long.
 */
namespace taldario.LicenseValidator.Machine
{
    public interface IKernel32
    {
        long GetSystemVolumeSerial();
    }
}
