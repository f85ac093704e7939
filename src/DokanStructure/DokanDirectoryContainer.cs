using System.Linq;

namespace CueMounter.DokanStructure
{
    /// <summary>
    /// Wraps a directory in another directory.
    /// </summary>
    class DokanDirectoryContainer : DokanDirectory
    {
        /// <summary>
        /// Gets the <see cref="DokanDirectory"/> that is being
        /// wrapped in this container
        /// </summary>
        public DokanDirectory Directory { get; private set; }

        /// <summary>
        /// Creates a container for a <see cref="DokanDirectory"/>
        /// </summary>
        /// <param name="directory"><see cref="DokanDirectory"/> to wrap</param>
        /// <param name="name">
        /// Name of the folder that the directory will be available under,
        /// default <see cref="DokanDirectory.Name"/>
        /// </param>
        public DokanDirectoryContainer(DokanDirectory directory, string name = null)
        {
            // When name is null, the wrapped directory's own name is used.
            Directory = directory;
            if (name != null)
                this.Name = name;
            else
                this.Name = directory.Name;
        }

        /// <summary>
        /// Disposes of all current directories and any disposable content in
        /// the <see cref="Directory"/>
        /// </summary>
        public override void Dispose()
        {
            // Disposing the container also disposes the wrapped directory.
            Directory.Dispose();
        }

        /// <summary>
        /// Lists the directories of this directory.
        /// </summary>
        public override DokanDirectory[] Directories
        {
            // The container lists exactly one child, the wrapped directory, under its original
            // name, even if the container was given another name.
            get { return new DokanDirectory[] { Directory }; }
        }

        #region MOVE

        /// <summary>
        /// Moves a file around or directories around on an internal level.
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        /// <param name="replace"></param>
        public override void MoveFile(string[] oldPath, string[] newPath, bool replace)
        {
            // Both paths must share the first segment, the wrapped directory's name. That segment
            // is removed before the paths are handed down, so the wrapped directory sees paths
            // relative to itself. Paths with fewer than one segment cause an index exception.
            if (oldPath[0] == newPath[0])
            {
                // If both paths are relative to this directory then pass grace
                Directory.MoveFile(
                    oldPath.Skip(1).ToArray<string>(),
                    newPath.Skip(1).ToArray<string>(),
                    replace
                );
            }
            else
            {
                // If not then move the 2 files. Or however
                // they will move
                base.MoveFile(oldPath, newPath, replace);
            }
        }

        public override void MoveDirectory(string[] oldPath, string[] newPath, bool replace)
        {
            if (oldPath[0] == newPath[0])
            {
                // If both paths are relative to this directory then pass grace
                Directory.MoveDirectory(
                    oldPath.Skip(1).ToArray<string>(),
                    newPath.Skip(1).ToArray<string>(),
                    replace
                );
            }
            else
            {
                // If not then move the 2 files. Or however
                // they will move
                base.MoveDirectory(oldPath, newPath, replace);
            }
        }

        #endregion
    }
}
