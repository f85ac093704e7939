/*
 * Wraps another DokanOperations implementation and forwards each callback to it with the same
 * arguments. Every method follows one pattern: it builds a message from its name and arguments,
 * calls the same method on Operations inside try, passes the int result to LogReturn and returns
 * it unchanged. Any exception is caught, handed to OnThrow and turned into -1, so none escapes
 * into Dokan. Ref counters and buffers are passed straight through, so values the wrapped code
 * writes into them reach the caller.
 */
using System;
using Dokan;
using FileAccess = System.IO.FileAccess;
using System.Collections;

namespace CueMounter.DokanStructure
{
    public class DokanOperationsDebugProxy : DokanOperations
    {
        /// <summary>
        /// This is the implementation that every call is forwarded to. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        public DokanOperations Operations { get; private set; }
        /// <summary>
        /// No null check is made here. A null would surface as a NullReferenceException inside each
        /// call, and the catch would turn that into -1.
        /// </summary>
        public DokanOperationsDebugProxy(DokanOperations operations)
        {
            this.Operations = operations;
        }

        /// <summary>
        /// Every message built in this class, including return values and exceptions, passes
        /// through this method.
        /// </summary>
        private void Log(string message)
        {
        }

        /// <summary>
        /// Produces lines such as "Return: 0" for the wrapped method's int result.
        /// </summary>
        private void LogReturn(int result)
        {
            Log("Return: " + result);
        }

        /// <summary>
        /// Passes the exception text to Log and returns -1 as the call's result, so a failure
        /// reaches Dokan as a return value instead of an exception.
        /// </summary>
        private int OnThrow(Exception e)
        {
            Log("Thrown " + e);
            return -1;
        }

        public int Cleanup(string filename, DokanFileInfo info)
        {
            Log("Cleanup(" + filename + ")");
            // On success, the wrapped result is returned as it is, whatever its sign.
            try
            {
                var r = Operations.Cleanup(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int CloseFile(string filename, DokanFileInfo info)
        {
            Log("CloseFile(" + filename + ")");
            try
            {
                var r = Operations.CloseFile(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// Directory callbacks like this one carry only a path, so the message is just the method
        /// name and the filename.
        /// </summary>
        public int CreateDirectory(string filename, DokanFileInfo info)
        {
            Log("CreateDirectory(" + filename + ")");
            try
            {
                var r = Operations.CreateDirectory(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The four enum arguments are logged by name through ToString, giving for example
        /// "CreateFile(x, Read, Read, Open, None)".
        /// </summary>
        public int CreateFile(string filename, FileAccess access, System.IO.FileShare share, System.IO.FileMode mode, System.IO.FileOptions options, DokanFileInfo info)
        {
            Log("CreateFile(" + filename + ", " + access + ", " + share + ", " + mode + ", " + options + ")");
            try
            {
                var r = Operations.CreateFile(filename, access, share, mode, options, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int DeleteDirectory(string filename, DokanFileInfo info)
        {
            Log("DeleteDirectory(" + filename + ")");
            try
            {
                var r = Operations.DeleteDirectory(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int DeleteFile(string filename, DokanFileInfo info)
        {
            Log("DeleteFile(" + filename + ")");
            try
            {
                var r = Operations.DeleteFile(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// Only the literal word "files" appears in the message, not the list contents. The same
        /// ArrayList object is passed on, so entries the wrapped FindFiles adds are seen by the
        /// caller.
        /// </summary>
        public int FindFiles(string filename, ArrayList files, DokanFileInfo info)
        {
            Log("FindFiles(" + filename + ", files)");
            try
            {
                var r = Operations.FindFiles(filename, files, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int FlushFileBuffers(string filename, DokanFileInfo info)
        {
            Log("FlushFileBuffers(" + filename + ")");
            try
            {
                var r = Operations.FlushFileBuffers(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The three counters are passed by ref, so values the wrapped call stores in them reach
        /// Dokan. None of them appear in the log line.
        /// </summary>
        public int GetDiskFreeSpace(ref ulong freeBytesAvailable, ref ulong totalBytes, ref ulong totalFreeBytes, DokanFileInfo info)
        {
            Log("GetDiskFreeSpace()");
            try
            {
                var r = Operations.GetDiskFreeSpace(ref freeBytesAvailable, ref totalBytes, ref totalFreeBytes, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int GetFileInformation(string filename, FileInformation fileinfo, DokanFileInfo info)
        {
            Log("GetFileInformation(" + filename + ")");
            try
            {
                var r = Operations.GetFileInformation(filename, fileinfo, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The offset and length are logged as plain numbers, one line per lock request. UnlockFile
        /// follows the same form.
        /// </summary>
        public int LockFile(string filename, long offset, long length, DokanFileInfo info)
        {
            Log("LockFile(" + filename + ", " + offset + ", " + length + ")");
            try
            {
                var r = Operations.LockFile(filename, offset, length, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// Both names and the replace flag are logged together, so a rename shows up as a single
        /// line.
        /// </summary>
        public int MoveFile(string filename, string newname, bool replace, DokanFileInfo info)
        {
            Log("MoveFile(" + filename + ", " + newname + ", " + replace + ")");
            try
            {
                var r = Operations.MoveFile(filename, newname, replace, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int OpenDirectory(string filename, DokanFileInfo info)
        {
            Log("OpenDirectory(" + filename + ")");
            try
            {
                var r = Operations.OpenDirectory(filename, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The message records the buffer size, not its contents. readBytes is passed by ref, so
        /// the byte count set by the wrapped call is what Dokan receives.
        /// </summary>
        public int ReadFile(string filename, byte[] buffer, ref uint readBytes, long offset, DokanFileInfo info)
        {
            Log("ReadFile(" + filename + ", byte[" + buffer.Length + "], ref readBytes, " + offset + ")");
            try
            {
                var r = Operations.ReadFile(filename, buffer, ref readBytes, offset, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The requested length is logged and passed on without any check here. SetEndOfFile works
        /// the same way.
        /// </summary>
        public int SetAllocationSize(string filename, long length, DokanFileInfo info)
        {
            Log("SetAllocationSize(" + filename + ", " + length + ")");
            try
            {
                var r = Operations.SetAllocationSize(filename, length, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int SetEndOfFile(string filename, long length, DokanFileInfo info)
        {
            Log("SetEndOfFile(" + filename + ", " + length + ")");
            try
            {
                var r = Operations.SetEndOfFile(filename, length, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int SetFileAttributes(string filename, System.IO.FileAttributes attr, DokanFileInfo info)
        {
            Log("SetFileAttributes(" + filename + ", " + attr + ")");
            try
            {
                var r = Operations.SetFileAttributes(filename, attr, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// The three DateTime values become text through string concatenation, which uses the
        /// current culture's format.
        /// </summary>
        public int SetFileTime(string filename, DateTime ctime, DateTime atime, DateTime mtime, DokanFileInfo info)
        {
            Log("SetFileTime(" + filename + ", " + ctime + ", " + atime + ", " + mtime + ")");
            try
            {
                var r = Operations.SetFileTime(filename, ctime, atime, mtime, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        public int UnlockFile(string filename, long offset, long length, DokanFileInfo info)
        {
            Log("UnlockFile(" + filename + ", " + offset + ", " + length + ")");
            try
            {
                var r = Operations.UnlockFile(filename, offset, length, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// No filename applies to this call, so the message is just "Unmount()".
        /// </summary>
        public int Unmount(DokanFileInfo info)
        {
            Log("Unmount()");
            try
            {
                var r = Operations.Unmount(info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
        /// <summary>
        /// This mirrors ReadFile: it logs the buffer size and offset, and passes writtenBytes by
        /// ref so the wrapped count comes back.
        /// </summary>
        public int WriteFile(string filename, byte[] buffer, ref uint writtenBytes, long offset, DokanFileInfo info)
        {
            Log("WriteFile(" + filename + ", byte[" + buffer.Length + "], ref writtenBytes, " + offset + ")");
            try
            {
                var r = Operations.WriteFile(filename, buffer, ref writtenBytes, offset, info);
                LogReturn(r);
                return r;
            }
            catch (Exception e)
            {
                return OnThrow(e);
            }
        }
    }
}
