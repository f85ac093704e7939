/*
 * Keeps an in-memory directory tree in which each directory holds lists of child directories and
 * files, and Directories and Files return array copies of those lists. Creation and deletion check
 * names through GetDirectory and GetFile. A move looks up the item and both parent directories
 * from path arrays relative to this directory. It then detaches the object from the old parent,
 * renames it and attaches it to the new one, so the same object moves along with its contents.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CueMounter.DokanStructure.RamDisk
{
    public class DokanRamDiskDirectory : DokanDirectory
    {
        // Store the names as lists to make adding and deleting names much easier
        private List<DokanRamDiskDirectory> directories = new List<DokanRamDiskDirectory>();
        private List<DokanRamDiskFile> files = new List<DokanRamDiskFile>();

        /// <summary>
        /// Initializes a new empty directory
        /// </summary>
        /// <param name="name"></param>
        public DokanRamDiskDirectory(string name)
        {
            this.Name = name;
        }

        public override DokanDirectory[] Directories
        {
            get { return directories.ToArray(); }
        }

        public override DokanFile[] Files
        {
            get { return files.ToArray(); }
        }

        #region CREATE DELETE DIRECTORY

        /// <summary>
        /// A duplicate name is ignored silently here, unlike CreateFile, which throws IOException.
        /// </summary>
        public void CreateDirectory(DokanRamDiskDirectory directory)
        {
            if (GetDirectory(directory.Name) == null)
                this.directories.Add(directory);
        }

        public override void CreateDirectory(string name)
        {
            if (GetDirectory(name) == null)
                this.directories.Add(new DokanRamDiskDirectory(name));
        }

        public void DeleteDirectory(DokanRamDiskDirectory directory)
        {
            if (directories.Remove(directory) == false)
            {
                throw new DirectoryNotFoundException();
            }
        }

        public override void DeleteDirectory(string name)
        {
            // When the name lookup finds no member of the list, Remove returns false and this
            // throws DirectoryNotFoundException.
            if (directories.Remove((DokanRamDiskDirectory)GetDirectory(name)) == false)
            {
                throw new DirectoryNotFoundException();
            }
        }

        #endregion

        #region CREATE DELETE FILE

        public void CreateFile(DokanRamDiskFile file)
        {
            if (GetFile(file.Name) == null)
                files.Add(file);
            else
                throw new IOException();
        }

        public override void CreateFile(string name)
        {
            if (GetFile(name) == null)
                files.Add(new DokanRamDiskFile(name));
            else
                throw new IOException();
        }

        public void DeleteFile(DokanRamDiskFile file)
        {
            if (files.Remove(file) == false)
            {
                throw new FileNotFoundException();
            }
        }

        public override void DeleteFile(string name)
        {
            if (files.Remove((DokanRamDiskFile)GetFile(name)) == false)
            {
                throw new FileNotFoundException();
            }
        }

        #endregion

        /// <summary>
        /// Moves a directory from one <see cref="DokanDirectory"/> to another
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        /// <param name="replace"></param>
        public override void MoveDirectory(string[] oldPath, string[] newPath, bool replace)
        {
            // Get the parent directory names
            string[] oldDirectoryNames = oldPath.Take<string>(oldPath.Length - 1).ToArray<string>();
            // Dropping the last element gives the parent path. For old ["a","b"] and new
            // ["c","b2"], oldDir is a, newDir is c and the new name is b2.
            string[] newDirectoryNames = newPath.Take<string>(newPath.Length - 1).ToArray<string>();

            // Get the actual directories
            DokanRamDiskDirectory dir = (DokanRamDiskDirectory)this.GetDirectory(oldPath);
            DokanRamDiskDirectory oldDir = (DokanRamDiskDirectory)this.GetDirectory(oldDirectoryNames);
            DokanRamDiskDirectory newDir = (DokanRamDiskDirectory)this.GetDirectory(newDirectoryNames);

            if (dir == null || oldDir == null || newDir == null)
                throw new IOException();
            // A directory already under the new name is not replaced.
            var existing = newDir.GetDirectory(newPath[newPath.Length - 1]);
            // If existing is dir itself, the name is unchanged within the same parent, and the
            // move goes ahead.
            if (existing != null && existing != dir)
                throw new IOException();

            // Do the move
            oldDir.DeleteDirectory(dir);
            // Detaching before renaming and re-adding means that, when oldDir and newDir are the
            // same, CreateDirectory's name check cannot find dir itself.
            dir.Name = newPath[newPath.Length - 1];
            newDir.CreateDirectory(dir);
        }

        public override void MoveFile(string[] oldPath, string[] newPath, bool replace)
        {
            // Get the parent directory names
            string[] oldDirectoryNames = oldPath.Take<string>(oldPath.Length - 1).ToArray<string>();
            string[] newDirectoryNames = newPath.Take<string>(newPath.Length - 1).ToArray<string>();

            // Get the actual directories
            DokanRamDiskFile file = (DokanRamDiskFile)this.GetFile(oldPath);
            DokanRamDiskDirectory oldDir = (DokanRamDiskDirectory)this.GetDirectory(oldDirectoryNames);
            DokanRamDiskDirectory newDir = (DokanRamDiskDirectory)this.GetDirectory(newDirectoryNames);

            if (file == null || oldDir == null || newDir == null)
                throw new IOException();
            // A file already under the new name goes only when replace is asked for.
            var existing = (DokanRamDiskFile)newDir.GetFile(newPath[newPath.Length - 1]);
            if (existing != null && existing != file)
            {
                if (!replace)
                    throw new IOException();
                // With replace set, the old occupant is removed from newDir before the moved file
                // is added, so the duplicate check in CreateFile passes.
                newDir.DeleteFile(existing);
            }

            // Do the move
            oldDir.DeleteFile(file);
            // The file leaves oldDir before it is renamed and added. A rename within one
            // directory, or a move onto its own name, therefore does not trip CreateFile's
            // duplicate check and throw IOException.
            file.Name = newPath[newPath.Length - 1];
            newDir.CreateFile(file);
        }
    }
}
