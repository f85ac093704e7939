/*
 * Base class for a virtual directory tree. Subclasses expose their children by overriding
 * Directories and Files, and every lookup walks those arrays by exact Name, one path segment at a
 * time. Each mutating operation throws NotSupportedException unless a subclass overrides it, and
 * DokanDirectoryOperations turns those exceptions into error codes. By default, Dates reports a
 * creation time one hour ago and access and modify times of now, recomputed on every read, and it
 * ignores assignment.
 */
using System;
using CueMounter.DokanStructure;

namespace CueMounter.DokanStructure
{
    public abstract class DokanDirectory : IDisposable
    {
        public string Name { get; set; }

        public virtual void Dispose() { }
        
        /// <summary>
        /// Null means no subdirectories, and GetDirectory treats it as an empty list.
        /// </summary>
        public virtual DokanDirectory[] Directories { get { return null; } }
        public virtual DokanDirectory GetDirectory(string name)
        {
            var dirs = this.Directories;
            if (dirs == null)
                return null;
            // Names are compared with ordinal, case-sensitive equality, and the first match wins
            // if names repeat.
            for (var i = 0; i < dirs.Length; ++i)
                if (dirs[i].Name == name)
                    return dirs[i];

            return null;
        }
        /// <summary>
        /// An empty path returns this directory itself; for ["a","b"] it finds "a" here, then "b"
        /// inside "a", and stops with null at the first missing segment.
        /// </summary>
        public virtual DokanDirectory GetDirectory(string[] path)
        {
            var dir = this;
            foreach (var name in path)
            {
                dir = dir.GetDirectory(name);
                if (dir == null)
                    return null;
            }
            return dir;
        }

        public virtual DokanFile[] Files { get { return null; } }
        public virtual DokanFile GetFile(string name)
        {
            var files = this.Files;
            if (files == null)
                return null;
            for (var i = 0; i < files.Length; ++i)
                if (files[i].Name == name)
                    return files[i];

            return null;
        }
        /// <summary>
        /// Every segment except the last is resolved as a directory, and the last one as a file, so
        /// the path needs at least one segment.
        /// </summary>
        public virtual DokanFile GetFile(string[] path)
        {
            var dir = this;
            for (var i = 0; i < path.Length - 1; ++i)
            {
                dir = dir.GetDirectory(path[i]);
                if (dir == null)
                    return null;
            }
            return dir.GetFile(path[path.Length - 1]);
        }

        public virtual void CreateDirectory(string name)
        {
            throw new NotSupportedException();
        }
        public virtual void DeleteDirectory(string name)
        {
            throw new NotSupportedException();
        }

        public virtual void CreateFile(string name)
        {
            throw new NotSupportedException();
        }
        public virtual void DeleteFile(string name)
        {
            throw new NotSupportedException();
        }

        public virtual DokanFileDates Dates
        {
            get
            {
                var now = DateTime.Now;
                var oneHourAgo = DateTime.Now.Subtract(TimeSpan.FromHours(1));
                return new DokanFileDates(oneHourAgo, now, now);
            }
            // Assigned dates are discarded, so SetFileTime succeeds without any effect unless a
            // subclass overrides this.
            set
            {
            }
        }

        public virtual void MoveFile(string[] oldPath, string[] newPath, bool replace)
        {
            throw new NotSupportedException();
        }
        public virtual void MoveDirectory(string[] oldPath, string[] newPath, bool replace)
        {
            throw new NotSupportedException();
        }
            
    }
}
