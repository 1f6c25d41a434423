/*
 * Selects a registry hive, current user or local machine, by the fixed values 0 and 1.
 */
namespace taldario.LicenseValidator
{
    public enum RegistryHive
    {
        CurrentUser = 0,
        LocalMachine = 1
    }
}
