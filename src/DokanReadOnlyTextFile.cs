/*
 * Serves a fixed string as a read-only file: the text is encoded to UTF-8 on first use of Length
 * or Read and cached, and both report and copy from that byte array.
 */
using System;
using System.Linq;
using System.Text;
using CueMounter.DokanStructure;

namespace CueMounter {
    class DokanReadOnlyTextFile : DokanFile {
        private string contents;
        private byte[] bytes;

        public DokanReadOnlyTextFile(string name, string contents) {
            this.Name = name;
            this.contents = contents;
        }

        /// <summary>
        /// Runs only once; Length must be the byte count, not the character count, since non-ASCII
        /// characters take several UTF-8 bytes, e.g. "é" is 2 bytes.
        /// </summary>
        private void PopulateBytes() {
            if (this.bytes == null) {
                this.bytes = Encoding.UTF8.GetBytes(this.contents);
            }
        }

        public override long Length {
            get {
                this.PopulateBytes();
                return this.bytes.Length;
            }
            set {
                // The size is fixed by the text, so resizing is refused.
                throw new NotSupportedException();
            }
        }

        public override bool CanRead {
            get {
                return true;
            }
        }

        public override bool CanWrite {
            get {
                return false;
            }
        }

        public override long Read(long fileOffset, byte[] buffer, long bufferOffset, long length) {
            PopulateBytes();
            // Caps the read at the bytes left after fileOffset, so the end of the file returns a
            // short read, and a read past the end none.
            long readLength = Math.Min(this.bytes.Length - fileOffset, length);
            if (readLength <= 0)
                return 0;
            Array.Copy(this.bytes, fileOffset, buffer, bufferOffset, readLength);
            return readLength;
        }
    }
}
