using System.Globalization;

namespace taldario.LicenseValidator.Machine
{
    /// <summary>
    /// Identifies the machine by the serial of its system volume.
    /// </summary>
    internal class MachineId : IMachineId
    {
        private readonly IKernel32 _kernel32;

        public MachineId(IKernel32 kernel32)
        {
            _kernel32 = kernel32;
        }

        public string GetMachineId()
        {
            return _kernel32.GetSystemVolumeSerial().ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
