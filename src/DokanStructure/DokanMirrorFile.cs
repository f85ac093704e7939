using System.IO;

namespace CueMounter.DokanStructure
{
    /// <summary>
    /// DOKAN mirror file
    /// </summary>
    internal class DokanMirrorFile : DokanFile
    {
        /// <summary>
        /// Gets or sets the target path.
        /// </summary>
        public string TargetPath { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="DokanMirrorFile"/> class.
        /// </summary>
        /// <param name="targetPath">The target path.</param>
        public DokanMirrorFile(string targetPath)
        {
            // Every property below reads or writes the file at TargetPath on each call; nothing is
            // cached.
            TargetPath = targetPath;
            Name = Path.GetFileName(targetPath);
        }
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override long Length { get { return (new FileInfo(TargetPath)).Length; }
            // SetLength truncates or extends the real file on disk.
            set
            {
                // OpenWrite fails when the file is read-only or locked, and the error reaches the
                // caller.
                using(var s=File.OpenWrite(TargetPath))
                    s.SetLength(value);
            }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        public override FileAttributes Attributes
        {
            get { return (new FileInfo(TargetPath)).Attributes; }
        }

        public override DokanFileDates Dates
        {
            get { return new DokanFileDates(TargetPath); }
            set
            {
                File.SetCreationTime(TargetPath, value.CreateTime);
                File.SetLastAccessTime(TargetPath, value.AccessTime);
                File.SetLastWriteTime(TargetPath, value.ModifyTime);
            }
        }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Each read opens and closes the file; a short read is returned as is.
        /// </summary>
        public override long Read(long streamOffset, byte[] buffer, long bufferOffset, long length)
        {
            using (var stream = File.OpenRead(TargetPath))
            {
                stream.Seek(streamOffset, SeekOrigin.Begin);
                return stream.Read(buffer, (int)bufferOffset, (int)length);
            }
        }

        /// <summary>
        /// The requested length is always reported as written, since Stream.Write either writes
        /// everything or throws.
        /// </summary>
        public override long Write(long streamOffset, byte[] buffer, long bufferOffset, long length)
        {
            using (var stream = File.OpenWrite(TargetPath))
            {
                stream.Seek(streamOffset, SeekOrigin.Begin);
                stream.Write(buffer, (int)bufferOffset, (int)length);
                return length;
            }
        }
    }
}
