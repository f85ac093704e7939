// Stand-in for Dokan (namespace Dokan), the Windows user-mode file-system driver that serves a
// DokanOperations implementation as a drive. The driver is not rebuilt here: DokanMain keeps the
// operations under their drive letter until DokanUnmount, and Mounted hands them to whatever
// stands in for Windows' file calls (a test, a check), which calls them with paths like
// "/dst/a.txt".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Dokan
{
    public class DokanOptions
    {
        public char DriveLetter;
        public ushort ThreadCount;
        public string VolumeLabel;
    }

    public class DokanFileInfo
    {
        public bool IsDirectory;
    }

    public class FileInformation
    {
        public FileAttributes Attributes;
        public DateTime CreationTime;
        public DateTime LastAccessTime;
        public DateTime LastWriteTime;
        public string FileName;
        public long Length;
    }

    /// <summary>
    /// The callbacks of a mounted drive. Each returns 0 on success or a negated Win32 error code.
    /// </summary>
    public interface DokanOperations
    {
        int CreateFile(string filename, FileAccess access, FileShare share, FileMode mode, FileOptions options, DokanFileInfo info);
        int OpenDirectory(string filename, DokanFileInfo info);
        int CreateDirectory(string filename, DokanFileInfo info);
        int Cleanup(string filename, DokanFileInfo info);
        int CloseFile(string filename, DokanFileInfo info);
        int ReadFile(string filename, byte[] buffer, ref uint readBytes, long offset, DokanFileInfo info);
        int WriteFile(string filename, byte[] buffer, ref uint writtenBytes, long offset, DokanFileInfo info);
        int FlushFileBuffers(string filename, DokanFileInfo info);
        int GetFileInformation(string filename, FileInformation fileinfo, DokanFileInfo info);
        int FindFiles(string filename, ArrayList files, DokanFileInfo info);
        int SetFileAttributes(string filename, FileAttributes attr, DokanFileInfo info);
        int SetFileTime(string filename, DateTime ctime, DateTime atime, DateTime mtime, DokanFileInfo info);
        int DeleteFile(string filename, DokanFileInfo info);
        int DeleteDirectory(string filename, DokanFileInfo info);
        int MoveFile(string filename, string newname, bool replace, DokanFileInfo info);
        int SetEndOfFile(string filename, long length, DokanFileInfo info);
        int SetAllocationSize(string filename, long length, DokanFileInfo info);
        int LockFile(string filename, long offset, long length, DokanFileInfo info);
        int UnlockFile(string filename, long offset, long length, DokanFileInfo info);
        int GetDiskFreeSpace(ref ulong freeBytesAvailable, ref ulong totalBytes, ref ulong totalFreeBytes, DokanFileInfo info);
        int Unmount(DokanFileInfo info);
    }

    public static class DokanNet
    {
        private const int Success = 0;
        private const int Error = -1;
        private const int MountError = -5;
        private const int Version = 600;

        private static readonly Dictionary<char, DokanOperations> drives = new Dictionary<char, DokanOperations>();

        /// <summary>
        /// Serves the operations on the options' drive letter and blocks until that letter is
        /// unmounted. A letter that is already in use is refused.
        /// </summary>
        public static int DokanMain(DokanOptions options, DokanOperations operations)
        {
            char letter = char.ToUpperInvariant(options.DriveLetter);
            lock (drives)
            {
                if (drives.ContainsKey(letter))
                    return MountError;
                drives[letter] = operations;
                DokanOperations mounted;
                while (drives.TryGetValue(letter, out mounted) && mounted == operations)
                    Monitor.Wait(drives);
            }
            operations.Unmount(new DokanFileInfo());
            return Success;
        }

        public static int DokanUnmount(char driveLetter)
        {
            lock (drives)
            {
                if (!drives.Remove(char.ToUpperInvariant(driveLetter)))
                    return Error;
                Monitor.PulseAll(drives);
                return Success;
            }
        }

        public static int DokanVersion()
        {
            return Version;
        }

        /// <summary>
        /// The operations mounted on a drive letter, or null when nothing is mounted there.
        /// </summary>
        public static DokanOperations Mounted(char driveLetter)
        {
            lock (drives)
            {
                DokanOperations operations;
                return drives.TryGetValue(char.ToUpperInvariant(driveLetter), out operations) ? operations : null;
            }
        }
    }
}
