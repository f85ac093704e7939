/*
 * Keeps a growable in-memory file as a list of fixed 2 MiB blocks: the Length setter adds or drops
 * whole blocks and tracks the logical size, Read copies block by block up to that size, and Write
 * first extends Length so every block it touches already exists.
 */
using CueMounter.DokanStructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CueMounter.DokanStructure.RamDisk {
    public class DokanRamDiskFile : DokanFile {
        private const int BlockSize = 2048 * 1024;

        public DokanRamDiskFile(string name) {
            this.Name = name;
            this.Blocks = new List<byte[]>();
            this.FileLength = 0;
        }

        private List<byte[]> Blocks;

        /// <summary>
        /// Logical size in bytes; the last block may reach past it, and Read returns nothing beyond
        /// it.
        /// </summary>
        private long FileLength;

        /// <summary>
        /// Ceiling division: 5,000,000 bytes gives 2 full blocks (4,194,304 bytes) plus one for the
        /// remainder, so 3; a length of 0 gives 0.
        /// </summary>
        private static long CalculateNeededBlocks(long targetLength) {
            long neededBlocks = targetLength / BlockSize;
            if(neededBlocks * BlockSize < targetLength) {
                return neededBlocks + 1;
            }
            return neededBlocks;
        }

        public override long Length {
            get {
                return this.FileLength;
            }
            set {
                int neededBlocks = (int)CalculateNeededBlocks(value);
                if(neededBlocks < this.Blocks.Count) {
                    this.Blocks.RemoveRange(neededBlocks, this.Blocks.Count - neededBlocks);
                }else if (neededBlocks > this.Blocks.Count) {
                    // New blocks are fresh zeroed arrays, so growing past old data reads as zeros.
                    this.Blocks.AddRange(Enumerable.Range(0, neededBlocks - this.Blocks.Count).Select(i => new byte[BlockSize]));
                }
                // Bytes cut off inside the last kept block are cleared, so growing again reads zeros.
                if (value < this.FileLength && value % BlockSize != 0) {
                    int kept = (int)(value % BlockSize);
                    Array.Clear(this.Blocks[neededBlocks - 1], kept, BlockSize - kept);
                }
                this.FileLength = value;
            }
        }

        public override bool CanRead {
            get {
                return true;
            }
        }

        public override bool CanWrite {
            get {
                return true;
            }
        }

        public override long Read(long fileOffset, byte[] buffer, long bufferOffset, long length) {
            long bytesRead = 0;
            while(length > 0) {
                int currentBlock = (int)(fileOffset / BlockSize);
                // Splits the offset into block index and position within it: offset 2,097,160 is
                // block 1, position 8.
                int currentBlockOffset = (int)(fileOffset - (BlockSize * currentBlock));
                // Each pass stops at the nearest of the block end, the request end and the file
                // end; at or past the end of file the step is zero or negative and the loop ends,
                // giving a short read.
                long bytesToRead = Math.Min(BlockSize - currentBlockOffset, Math.Min(length, this.FileLength - fileOffset));
                if (bytesToRead <= 0) {
                    break;
                }

                Array.Copy(this.Blocks[currentBlock], currentBlockOffset, buffer, bufferOffset, bytesToRead);
                bytesRead += bytesToRead;
                fileOffset += bytesToRead;
                bufferOffset += bytesToRead;
                length -= bytesToRead;
            }
            return bytesRead;
        }
        public override long Write(long fileOffset, byte[] buffer, long bufferOffset, long length) {
            // Growing Length first allocates the blocks and moves FileLength, so the loop below
            // does not stop early at the old end.
            if (fileOffset + length > this.Length) {
                this.Length = fileOffset + length;
            }

            long bytesWritten = 0;

            while (length > 0) {
                int currentBlock = (int)(fileOffset / BlockSize);
                int currentBlockOffset = (int)(fileOffset - (BlockSize * currentBlock));
                long bytesToWrite = Math.Min(BlockSize - currentBlockOffset, Math.Min(length, this.FileLength - fileOffset));
                if (bytesToWrite == 0) {
                    break;
                }

                Array.Copy(buffer, bufferOffset, this.Blocks[currentBlock], currentBlockOffset, bytesToWrite);
                bytesWritten += bytesToWrite;
                fileOffset += bytesToWrite;
                bufferOffset += bytesToWrite;
                length -= bytesToWrite;
            }
            return bytesWritten;
        }

    }
}
