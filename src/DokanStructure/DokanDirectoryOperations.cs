/*
 * Implements the Dokan filesystem callbacks over one or more DokanDirectory trees. It turns
 * Windows paths into arrays of segments and searches the roots in array order. Callbacks return 0
 * on success and mostly a negated Win32 error code on failure; exceptions from the trees, such as
 * NotSupportedException, are caught and mapped to codes like access denied. For most operations,
 * the first root that has the target or its parent decides the result, while FindFiles merges the
 * listings of every root holding the directory. CreateFile dispatches on FileMode to one helper
 * per mode, and callbacks for cleanup, closing, locking and attributes simply report success.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using CueMounter.DokanStructure;
using Dokan;

namespace CueMounter.DokanStructure
{
    internal class DokanDirectoryOperations : DokanOperations
    {
        /// <summary>
        /// Win32 error numbers; the callbacks return them negated.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_PATH_NOT_FOUND = 3;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Searched in array order, so where paths overlap an earlier root takes precedence.
        /// </summary>
        public DokanDirectory[] RootDirectories;

        /// <summary>
        /// Attributes are either Normal or ReadOnly, depending only on CanWrite. Dates is read
        /// three times, so with the default getter each timestamp is computed separately.
        /// </summary>
        private void FillFileInformation(DokanFile file, FileInformation fileInfo)
        {
            if (file.CanWrite)
                fileInfo.Attributes = FileAttributes.Normal;
            else
                fileInfo.Attributes = FileAttributes.ReadOnly;
            fileInfo.CreationTime = file.Dates.CreateTime;
            fileInfo.LastAccessTime = file.Dates.AccessTime;
            fileInfo.LastWriteTime = file.Dates.ModifyTime;
            fileInfo.FileName = file.Name;
            fileInfo.Length = file.Length;
        }

        /// <summary>
        /// Used for the "." and ".." entries, which get the current time because no directory
        /// object backs them.
        /// </summary>
        private void FillDirectoryFileInformation(string name, FileInformation fileInfo)
        {
            fileInfo.FileName = name;
            fileInfo.Attributes = FileAttributes.Directory;
            fileInfo.LastWriteTime = fileInfo.LastAccessTime = fileInfo.CreationTime = DateTime.Now;
            fileInfo.Length = 0;
        }

        private void FillDirectoryFileInformation(DokanDirectory dir, FileInformation fileInfo)
        {
            fileInfo.FileName = dir.Name;
            fileInfo.Attributes = FileAttributes.Directory;
            fileInfo.CreationTime = dir.Dates.CreateTime;
            fileInfo.LastAccessTime = dir.Dates.AccessTime;
            fileInfo.LastWriteTime = dir.Dates.ModifyTime;
            fileInfo.Length = 0;
        }

        private FileInformation CreateDirectoryFileInformation(string name)
        {
            var fileInfo = new FileInformation();
            FillDirectoryFileInformation(name, fileInfo);
            return fileInfo;
        }

        private FileInformation CreateDirectoryFileInformation(DokanDirectory dir)
        {
            var fileInfo = new FileInformation();
            FillDirectoryFileInformation(dir, fileInfo);
            return fileInfo;
        }

        private FileInformation CreateFileInformation(DokanFile file)
        {
            var fileInfo = new FileInformation();
            FillFileInformation(file, fileInfo);
            return fileInfo;
        }

        /// <summary>
        /// Both kinds of separator are normalised and empty segments are dropped; for example
        /// "\Album\Track.wav" becomes ["Album","Track.wav"], and "\" becomes an empty array, which
        /// GetDirectory resolves to the root itself.
        /// </summary>
        private string[] GetPath(string filename)
        {
            return filename.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
                .Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        }

        public DokanDirectoryOperations(params DokanDirectory[] rootDirectories)
        {
            this.RootDirectories = rootDirectories;
        }

        #region DokanOperations Members

        public int Cleanup(string filename, DokanFileInfo info)
        {
            return 0;
        }

        public int CloseFile(string filename, DokanFileInfo info)
        {
            return 0;
        }

        public int CreateDirectory(string filename, DokanFileInfo info)
        {
            // Only the parent path is resolved here; the last segment is the name handed to the
            // parent's CreateDirectory.
            string[] path = GetPath(Path.GetDirectoryName(filename));
            foreach (var root in RootDirectories)
            {
                // A root that lacks the parent fails with an exception when its null result is
                // called, and is skipped just like a root whose directory refuses creation. Path
                // not found is returned only if no root accepts the new directory.
                try
                {
                    var dir = root.GetDirectory(path);
                    dir.CreateDirectory(Path.GetFileName(filename));
                    return 0;
                }
                catch
                {
                    continue;
                }
            }
            return -ERROR_PATH_NOT_FOUND;
        }

        public int DeleteDirectory(string filename, DokanFileInfo info)
        {
            string[] path = GetPath(Path.GetDirectoryName(filename));
            string name = Path.GetFileName(filename);
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(path);
                // The first root that has the parent decides the outcome: success or access
                // denied. Later roots are not tried.
                if (dir != null)
                {
                    try
                    {
                        dir.DeleteDirectory(name);
                        return 0;
                    }
                    catch
                    {
                        return -ERROR_ACCESS_DENIED;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int DeleteFile(string filename, DokanFileInfo info)
        {
            string[] path = GetPath(Path.GetDirectoryName(filename));
            string name = Path.GetFileName(filename);
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(path);
                if (dir != null)
                {
                    try
                    {
                        dir.DeleteFile(name);
                        return 0;
                    }
                    catch
                    {
                        return -ERROR_ACCESS_DENIED;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int FindFiles(string filename, ArrayList files, DokanFileInfo info)
        {
            // "." and ".." are always listed first, even when no root has the directory, and the
            // method still returns 0 in that case.
            files.Add(CreateDirectoryFileInformation("."));
            files.Add(CreateDirectoryFileInformation(".."));

            string[] path = GetPath(filename);
            // Entries from every matching root are appended one after another, so the same name
            // can appear more than once.
            foreach (var root in this.RootDirectories)
            {
                var dir = root.GetDirectory(path);
                if (dir != null)
                {
                    if (dir.Directories != null)
                    {
                        foreach (var subdirectory in dir.Directories)
                        {
                            files.Add(CreateDirectoryFileInformation(subdirectory));
                        }
                    }
                    if (dir.Files != null)
                    {
                        foreach (var file in dir.Files)
                        {
                            files.Add(CreateFileInformation(file));
                        }
                    }
                }
            }

            return 0;
        }

        public int FlushFileBuffers(string filename, DokanFileInfo info)
        {
            return 0;
        }

        public int GetDiskFreeSpace(ref ulong freeBytesAvailable, ref ulong totalBytes, ref ulong totalFreeBytes, DokanFileInfo info)
        {
            // Fixed figures that do not depend on the content: 5 × 2^40 bytes free out of 10 ×
            // 2^40 total.
            freeBytesAvailable = 5497558138880; // 5 TB
            totalFreeBytes = 5497558138880; // 5 TB
            totalBytes = 10995116277760; // 10 TB
            return 0;
        }

        public int GetFileInformation(string filename, FileInformation fileinfo, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            foreach (var root in this.RootDirectories)
            {
                {
                    var dir = root.GetDirectory(path);
                    if (dir != null)
                    {
                        FillDirectoryFileInformation(dir, fileinfo);
                        return 0;
                    }
                }
                {
                    var file = root.GetFile(path);
                    if (file != null)
                    {
                        FillFileInformation(file, fileinfo);
                        return 0;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int LockFile(string filename, long offset, long length, DokanFileInfo info)
        {
            return 0;
        }

        public int MoveFile(string filename, string newname, bool replace, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            string[] newPath = GetPath(newname);
            foreach (var root in this.RootDirectories)
            {
                // Only the root that holds the source, as a file first and then as a directory, is
                // asked to move it, and newPath is interpreted inside that same root.
                if (root.GetFile(path) != null)
                {
                    try
                    {
                        root.MoveFile(path, newPath, replace);
                        return 0;
                    }
                    catch
                    {
                        return -ERROR_ACCESS_DENIED;
                    }
                }
                if (root.GetDirectory(path) != null)
                {
                    try
                    {
                        root.MoveDirectory(path, newPath, replace);
                        // Tells Dokan that the entry it moved is a directory.
                        info.IsDirectory = true;
                        return 0;
                    }
                    catch
                    {
                        return -ERROR_ACCESS_DENIED;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int OpenDirectory(string filename, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            // Success only if some root has the directory; files are not accepted here.
            foreach (var root in RootDirectories)
                if (root.GetDirectory(path) != null)
                    return 0;
            return -ERROR_FILE_NOT_FOUND;
        }

        public int ReadFile(string filename, byte[] buffer, ref uint readBytes, long offset, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            foreach (var root in RootDirectories)
            {
                var file = root.GetFile(path);
                if (file != null)
                {
                    try
                    {
                        // Asks for a full buffer starting at offset, and reports however many
                        // bytes Read returns, which can be fewer near the end. Any exception
                        // returns -1 rather than a Win32 code.
                        readBytes = (uint)file.Read(offset, buffer, 0, buffer.Length);
                        return 0;
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int SetAllocationSize(string filename, long length, DokanFileInfo info)
        {
            return 0;
        }

        public int SetEndOfFile(string filename, long length, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            foreach (var root in RootDirectories)
            {
                var file = root.GetFile(path);
                if (file != null)
                {
                    // Read-only files are refused before any change is attempted. CreateFile also
                    // reaches this method to truncate files to zero.
                    if (!file.CanWrite)
                        return -ERROR_ACCESS_DENIED;

                    try
                    {
                        file.Length = length;
                        return 0;
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int SetFileAttributes(string filename, FileAttributes attr, DokanFileInfo info)
        {
            return 0;
        }

        public int SetFileTime(string filename, DateTime ctime, DateTime atime, DateTime mtime, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            foreach (var root in RootDirectories)
            {
                {
                    var dir = root.GetDirectory(path);
                    if (dir != null)
                    {
                        try
                        {
                            dir.Dates = new DokanFileDates(ctime, atime, mtime);
                            // Lets Dokan know that the timestamps went to a directory.
                            info.IsDirectory = true;
                            return 0;
                        }
                        catch
                        {
                            return -ERROR_ACCESS_DENIED;
                        }
                    }
                }
                {
                    var file = root.GetFile(path);
                    if (file != null)
                    {
                        try
                        {
                            file.Dates = new DokanFileDates(ctime, atime, mtime);
                            return 0;
                        }
                        catch
                        {
                            return -ERROR_ACCESS_DENIED;
                        }
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int UnlockFile(string filename, long offset, long length, DokanFileInfo info)
        {
            return 0;
        }

        public int Unmount(DokanFileInfo info)
        {
            return 0;
        }

        public int WriteFile(string filename, byte[] buffer, ref uint writtenBytes, long offset, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            foreach (var root in RootDirectories)
            {
                var file = root.GetFile(path);
                if (file != null)
                {
                    // Read-only files are refused before Write is called.
                    if (!file.CanWrite)
                        return -ERROR_ACCESS_DENIED;

                    try
                    {
                        writtenBytes = (uint)file.Write(offset, buffer, 0, buffer.Length);
                        return 0;
                    }
                    catch (IOException)
                    {
                        return -ERROR_ACCESS_DENIED;
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        /// <summary>
        /// Used for both Create and Append. An existing file is opened as it is; for Create the
        /// caller then empties it. An existing directory of that name is refused.
        /// </summary>
        public int CreateFile_Create(string[] path, FileAccess access, FileShare share, FileOptions options, DokanFileInfo info)
        {
            // CreateFile returns early for an empty path, so path has at least one segment here
            // and the last one is the entry's name.
            string[] dirpath = path.Take(path.Length - 1).ToArray();
            string filename = path[path.Length - 1];
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(dirpath);
                if (dir != null)
                {
                    // A same-named directory fails with IsDirectory set, while an existing file
                    // succeeds without being touched.
                    if (dir.GetDirectory(filename) != null)
                    {
                        info.IsDirectory = true;
                        return -ERROR_ALREADY_EXISTS;
                    }
                    if (dir.GetFile(filename) != null)
                    {
                        return 0;
                    }
                    // If creating in one root throws, the next root that has the parent is tried;
                    // access denied means no root accepted it or none had the parent.
                    try
                    {
                        dir.CreateFile(filename);
                        return 0;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return -ERROR_ACCESS_DENIED;
        }

        public int CreateFile_CreateNew(string[] path, FileAccess access, FileShare share, FileOptions options, DokanFileInfo info)
        {
            string[] dirpath = path.Take(path.Length - 1).ToArray();
            string filename = path[path.Length - 1];
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(dirpath);
                if (dir != null)
                {
                    // Unlike Create, an existing file is an error here as well as an existing
                    // directory.
                    if (dir.GetDirectory(filename) != null)
                    {
                        info.IsDirectory = true;
                        return -ERROR_ALREADY_EXISTS;
                    }
                    if (dir.GetFile(filename) != null)
                    {
                        return -ERROR_ALREADY_EXISTS;
                    }
                    try
                    {
                        dir.CreateFile(filename);
                        return 0;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return -ERROR_ACCESS_DENIED;
        }

        public int CreateFile_Open(string[] path, FileAccess access, FileShare share, FileOptions options, DokanFileInfo info)
        {
            string[] dirpath = path.Take(path.Length - 1).ToArray();
            string filename = path[path.Length - 1];
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(dirpath);
                if (dir != null)
                {
                    // A file is looked for first; a directory of that name also succeeds, with
                    // IsDirectory set, so opens of directories go through this path too.
                    if (dir.GetFile(filename) != null)
                    {
                        return 0;
                    }
                    if (dir.GetDirectory(filename) != null)
                    {
                        info.IsDirectory = true;
                        return 0;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int CreateFile_OpenOrCreate(string[] path, FileAccess access, FileShare share, FileOptions options, DokanFileInfo info)
        {
            string[] dirpath = path.Take(path.Length - 1).ToArray();
            string filename = path[path.Length - 1];
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(dirpath);
                if (dir != null)
                {
                    // An existing file is opened as it is; a same-named directory sets IsDirectory
                    // and returns ERROR_ALREADY_EXISTS; otherwise creation is tried root by root.
                    if (dir.GetFile(filename) != null)
                    {
                        return 0;
                    }
                    if (dir.GetDirectory(filename) != null)
                    {
                        info.IsDirectory = true;
                        return ERROR_ALREADY_EXISTS;
                    }
                    try
                    {
                        dir.CreateFile(filename);
                        return 0;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            // Reached when no root has the parent, or every root with the parent refused to create
            // the file.
            return -ERROR_FILE_NOT_FOUND;
        }

        /// <summary>
        /// An existing file is opened and the caller empties it; a missing one is not created.
        /// </summary>
        public int CreateFile_Truncate(string[] path, FileAccess access, FileShare share, FileOptions options, DokanFileInfo info)
        {
            string[] dirpath = path.Take(path.Length - 1).ToArray();
            string filename = path[path.Length - 1];
            foreach (var root in RootDirectories)
            {
                var dir = root.GetDirectory(dirpath);
                if (dir != null)
                {
                    if (dir.GetFile(filename) != null)
                    {
                        return 0;
                    }
                    // A same-named directory sets IsDirectory and returns ERROR_ALREADY_EXISTS
                    // instead of opening.
                    if (dir.GetDirectory(filename) != null)
                    {
                        info.IsDirectory = true;
                        return ERROR_ALREADY_EXISTS;
                    }
                }
            }
            return -ERROR_FILE_NOT_FOUND;
        }

        public int CreateFile(string filename, FileAccess access, FileShare share, FileMode mode, FileOptions options, DokanFileInfo info)
        {
            string[] path = GetPath(filename);
            // An empty path is the volume root, which is always opened successfully.
            if (path.Length == 0)
                return 0;

            switch (mode)
            {
                // Append uses Create's helper but keeps the contents, because no truncation
                // follows.
                case System.IO.FileMode.Append:
                    return CreateFile_Create(path, access, share, options, info);
                case System.IO.FileMode.Create:
                    // The file is emptied only after the open or create succeeded; for example,
                    // Create on an existing read-only file gets 0 here, and SetEndOfFile then
                    // returns access denied.
                    int created = CreateFile_Create(path, access, share, options, info);
                    return created == 0 ? SetEndOfFile(filename, 0, info) : created;
                case System.IO.FileMode.CreateNew:
                    return CreateFile_CreateNew(path, access, share, options, info);
                case System.IO.FileMode.Open:
                    return CreateFile_Open(path, access, share, options, info);
                case System.IO.FileMode.OpenOrCreate:
                    return CreateFile_OpenOrCreate(path, access, share, options, info);
                case System.IO.FileMode.Truncate:
                    int opened = CreateFile_Truncate(path, access, share, options, info);
                    return opened == 0 ? SetEndOfFile(filename, 0, info) : opened;
            }
            // Any other FileMode value ends in an exception instead of an error code.
            throw new NotImplementedException();
        }

        #endregion
    }
}
