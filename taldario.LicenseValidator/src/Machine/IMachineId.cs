/*
 * Supplies the machine identifier that LicenseServerConnection places in the request path after
 * the license key.
 */
namespace taldario.LicenseValidator.Machine
{
    internal interface IMachineId
    {
        string GetMachineId();
    }
}
