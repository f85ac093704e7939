namespace CueMounter.DokanStructure
{
    /// <summary>
    /// DOKAN options class
    /// </summary>
    public class DokanMountOptions
    {
        /// <summary>
        /// Gets or sets the drive letter.
        /// </summary>
        /// <value>
        /// The drive letter.
        /// </value>
        public char DriveLetter { get; set; }
        /// <summary>
        /// Gets or sets the root directories.
        /// </summary>
        /// <value>
        /// The root directories.
        /// </value>
        public DokanDirectory[] RootDirectories { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DokanMountOptions"/> class.
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <param name="fileProviders">The file providers.</param>
        public DokanMountOptions(char driveLetter, DokanDirectory[] fileProviders)
        {
            // The drive letter and the root directories are only stored; the caller owns the
            // directory array.
            DriveLetter = driveLetter;
            RootDirectories = fileProviders;
        }
    }
}
