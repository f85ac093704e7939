using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CueMounter.DokanStructure
{
    /// <summary>
    /// Mirrors the specified real directory.
    /// </summary>
    /// <remarks>
    /// This serves no purpose unless more than 1 directory are to be mirrored at
    /// once or this is serialized.
    /// </remarks>
    class DokanMirrorDirectory : DokanDirectory
    {
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string TargetPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CueMounter.DokanStructure.DokanMirrorDirectory"/> class.
        /// </summary>
        /// <param name="targetPath">Target path.</param>
        /// <param name="name">
        /// Name of the directory.
        /// Defaults to the name of the target path
        /// </param>
        public DokanMirrorDirectory(string targetPath, string name = null)
        {
            // When no name is given, the last segment of the target path is used. For example,
            // "C:\Music\Album" shows up as "Album".
            if (name == null)
                Name = Path.GetFileName(targetPath);
            else
                Name = name;
            this.TargetPath = targetPath;
        }

        #region FILES

        /// <summary>
        /// Each read enumerates the real folder again and creates new wrappers. The listing is
        /// never cached, so changes on disk show up at once.
        /// </summary>
        public override DokanFile[] Files
        {
            get
            {
                // Read Files
                List<DokanMirrorFile> files = new List<DokanMirrorFile>();
                foreach (string file in Directory.GetFiles(this.TargetPath))
                {
                    files.Add(new DokanMirrorFile(file));
                }
                return files.ToArray();
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing, so callers must check for
        /// null.
        /// </summary>
        public override DokanFile GetFile(string name)
        {
            string path = Path.Combine(this.TargetPath, name);
            if (File.Exists(path))
                return new DokanMirrorFile(path);
            else
                return null;
        }

        public override void CreateFile(string name)
        {
            // File.Create returns an open stream. Disposing it straight away leaves an empty file
            // without holding a handle open.
            using (File.Create(Path.Combine(this.TargetPath, name)))
            { }
        }

        public override void DeleteFile(string name)
        {
            File.Delete(Path.Combine(this.TargetPath, name));
        }

        #endregion

        public override DokanDirectory[] Directories
        {
            get
            {
                // Read directories
                List<DokanMirrorDirectory> directories = new List<DokanMirrorDirectory>();
                foreach (string directory in Directory.GetDirectories(this.TargetPath))
                {
                    directories.Add(new DokanMirrorDirectory(directory));
                }
                return directories.ToArray();
            }
        }

        public override DokanDirectory GetDirectory(string name)
        {
            string path = Path.Combine(this.TargetPath, name);
            if (Directory.Exists(path))
                return new DokanMirrorDirectory(path);
            else
                return null;
        }

        public override void CreateDirectory(string name)
        {
            Directory.CreateDirectory(Path.Combine(this.TargetPath, name));
        }

        public override void DeleteDirectory(string name)
        {
            // The recursive flag deletes non-empty directories together with everything inside
            // them.
            Directory.Delete(Path.Combine(this.TargetPath, name), true);
        }

        #region Dates

        public override DokanFileDates Dates
        {
            get
            {
                // The times are read fresh from disk on every access.
                return new DokanFileDates(this.TargetPath);
            }
            set
            {
                Directory.SetCreationTime(this.TargetPath, value.CreateTime);
                Directory.SetLastAccessTime(this.TargetPath, value.AccessTime);
                Directory.SetLastWriteTime(this.TargetPath, value.ModifyTime);
            }
        }

        #endregion

        #region Move

        /// <summary>
        /// Moves the file.
        /// </summary>
        /// <param name="oldPath">Old path relative to this directory.</param>
        /// <param name="newPath">New path relative to this directory.</param>
        /// <param name="replace">
        /// Non-true result in the move being denied if the file exists.
        /// </param>
        /// <exception cref="FileNotFoundException">
        /// The old file doesn't exist.
        /// </exception>
        /// <exception cref="IOException">
        /// The new file already exists
        /// </exception>
        public override void MoveFile(string[] oldPath, string[] newPath, bool replace)
        {
            // The path segments are joined with the platform separator under the target folder.
            // For example, {"a","b.txt"} becomes TargetPath\a\b.txt.
            string oldFilePath = Path.Combine(this.TargetPath, String.Join(Path.DirectorySeparatorChar.ToString(), oldPath));
            string newFilePath = Path.Combine(this.TargetPath, String.Join(Path.DirectorySeparatorChar.ToString(), newPath));
            // The existing target is deleted only when replace is true. Without replace, File.Move
            // throws IOException if the target exists.
            if (replace && File.Exists(newFilePath))
                File.Delete(newFilePath);
            File.Move(oldFilePath, newFilePath);
        }

        public override void MoveDirectory(string[] oldPath, string[] newPath, bool replace)
        {
            string oldDirectoryPath = Path.Combine(this.TargetPath, String.Join(Path.DirectorySeparatorChar.ToString(), oldPath));
            string newDirectoryPath = Path.Combine(this.TargetPath, String.Join(Path.DirectorySeparatorChar.ToString(), newPath));
            // This Directory.Delete is not recursive, so replacing a non-empty target directory
            // throws.
            if (replace && Directory.Exists(newDirectoryPath))
                Directory.Delete(newDirectoryPath);
            Directory.Move(oldDirectoryPath, newDirectoryPath);
        }

        #endregion
    }

    /// <summary>
    /// A snapshot of a file's or directory's creation, access and write times, all in local time.
    /// </summary>
    public class DokanFileDates
    {
        public DateTime CreateTime { get; private set; }
        public DateTime AccessTime { get; private set; }
        public DateTime ModifyTime { get; private set; }

        public DokanFileDates(string file)
        {
            FileInfo fi = new FileInfo(file);
            this.CreateTime = fi.CreationTime;
            this.AccessTime = fi.LastAccessTime;
            this.ModifyTime = fi.LastWriteTime;
        }

        public DokanFileDates(DateTime createTime, DateTime accessTime, DateTime modifyTime)
        {
            this.CreateTime = createTime;
            this.AccessTime = accessTime;
            this.ModifyTime = modifyTime;
        }
    }
}
