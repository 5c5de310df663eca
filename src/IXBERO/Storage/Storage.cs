using System.IO;

namespace IXBERO.Storage
{
    public static class Storage
    {
        // ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL on Windows, ENOSPC on Linux and macOS.
        private const int HandleDiskFull = 39;
        private const int DiskFull = 112;
        private const int NoSpaceLeftOnDevice = 28;

        /// <summary>
        /// Returns true when the error says that the disk is full.
        /// </summary>
        public static bool ExceptionMeansFullDisk(IOException e)
        {
            int code = e.HResult & 0xFFFF;
            return code == HandleDiskFull || code == DiskFull || code == NoSpaceLeftOnDevice;
        }
    }
}
