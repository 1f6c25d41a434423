// Stand-in for Windows' kernel32 (the system volume's serial), which is not on this machine:
// it returns the file-system id of the root folder instead, read with statvfs from libc.
using System;
using System.Runtime.InteropServices;

namespace taldario.LicenseValidator.Machine
{
    internal class Kernel32 : IKernel32
    {
        // struct statvfs on 64-bit Linux: eight unsigned longs, then f_fsid.
        private const int FileSystemIdIndex = 8;

        [DllImport("libc", SetLastError = true)]
        private static extern int statvfs(string path, [Out] ulong[] buffer);

        public long GetSystemVolumeSerial()
        {
            var buffer = new ulong[16];
            if (statvfs("/", buffer) != 0)
                throw new InvalidOperationException("statvfs failed: " + Marshal.GetLastWin32Error());
            return (long)(uint)buffer[FileSystemIdIndex];
        }
    }
}
