/*
 * Outcome codes of license validation: OK is 0, and each value from 1 to 12 names a distinct
 * failure.
 */
namespace taldario.LicenseValidator
{
    public enum Result
    {
        OK = 0,
        BLOCKED = 1,
        UNKNOWN_VERSION = 2,
        LICENSE_EXPIRED = 3,
        LICENSE_LIMIT_REACHED = 4,
        INVALID_LICENSE_KEY = 5,
        AUTH_FAILED = 6,
        NO_LICENSE_KEY = 7,
        NO_SERVER_CONNECTION = 8,
        MACHINE_MISMATCH = 9,
        VERSION_MISMATCH = 10,
        PRODUCT_MISMATCH = 11,
        NO_ACTIVATION = 12,
    };
}
