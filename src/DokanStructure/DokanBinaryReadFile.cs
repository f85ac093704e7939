using System.Linq;
using System.IO;

namespace CueMounter.DokanStructure
{
    /// <summary>
    /// Uses a <see cref="IBinaryProvider"/> for file read access
    /// </summary>
    public class DokanBinaryReadFile : DokanFile
    {
        private IBinaryProvider binaryFile;

        /// <summary>
        /// Initializes the file
        /// </summary>
        /// <param name="fileName">File's name</param>
        /// <param name="binaryFile"><see cref="IBinaryProvider"/> interface to use for read/write operations</param>
        public DokanBinaryReadFile(string fileName, IBinaryProvider binaryFile)
        {
            this.Name = fileName;
            this.binaryFile = binaryFile;
        }

        /// <summary>
        /// Disposing this file also disposes the provider, so a provider must not be shared with
        /// another owner.
        /// </summary>
        public override void Dispose()
        {
            binaryFile.Dispose();
        }

        #region Length

        public override long Length
        {
            get
            {
                // Length, access flags, reads and writes all pass straight to the provider, which
                // defines their limits and errors.
                return binaryFile.Length;
            }
            set
            {
                binaryFile.Length = value;
            }
        }

        #endregion

        #region Security

        public override bool CanRead
        {
            get
            {
                return binaryFile.CanRead;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return binaryFile.CanWrite;
            }
        }

        #endregion

        #region Read/Write operation

        /// <summary>
        /// Reads binary data from the file
        /// </summary>
        /// <param name="fileOffset"></param>
        /// <param name="buffer"></param>
        /// <param name="bufferOffset"></param>
        /// <param name="length"></param>
        public override long Read(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            return binaryFile.Read(fileOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// Writes binary data to the file
        /// </summary>
        /// <param name="fileOffset"></param>
        /// <param name="buffer"></param>
        /// <param name="bufferOffset"></param>
        /// <param name="length"></param>
        public override long Write(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            return binaryFile.Write(fileOffset, buffer, bufferOffset, length);
        }

        #endregion
    }
}
