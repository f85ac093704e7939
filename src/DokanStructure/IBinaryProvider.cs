/*
 * Contract for byte content with a settable length, and reads and writes at an offset that return
 * the byte count moved.
 */
using System;

namespace CueMounter.DokanStructure {
    public interface IBinaryProvider : IDisposable {
        long Length { get; set;}

        bool CanRead { get; }
        long Read(long fileOffset, byte[] buffer, long bufferOffset, long length);

        bool CanWrite { get; }
        long Write(long fileOffset, byte[] buffer, long bufferOffset, long length);
    }
}
