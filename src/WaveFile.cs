/*
 * Presents an audio provider as a complete WAV byte stream: a header built once from the
 * provider's format and sample length, followed by the provider's raw sample bytes. Reads are
 * split at the boundary between header and samples, and offsets past the header are translated
 * into provider offsets. Length cannot be set and Write is not supported.
 */
using System;
using System.Linq;
using CueMounter.DokanStructure;

namespace CueMounter
{
    public class WaveFile : IBinaryProvider, IDisposable
    {
        const int BufferSize = 4096;
        
        public WaveHeader Header;
        public IWaveProvider WaveProvider;
        byte[] waveBuffer;

        public WaveFile(IWaveProvider waveProvider)
        {
            this.Header = new WaveHeader((int)waveProvider.Length, waveProvider.Channels, waveProvider.SampleRate, waveProvider.BitsPerSample);
            this.WaveProvider = waveProvider;
            this.waveBuffer = new byte[BufferSize];
        }

        public void Dispose()
        {
            this.WaveProvider.Dispose();
        }

        public long Length
        {
            get
            {
                // The file size is the header size plus the sample bytes, so it changes if the
                // provider's Length changes.
                return Header.Data.Length + WaveProvider.Length;
            }
            set
            {
                throw new NotSupportedException();
            }
        }


        public bool CanRead
        {
            get
            {
                return true;
            }
        }

        public bool CanWrite
        {
            get { return false; }
        }

        public long Read(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            long bytesRead = 0;
            if (fileOffset < Header.Data.Length)
            {
                // Copies only the part of the request that falls inside the header, then moves all
                // counters past it so the remainder starts at the first sample byte.
                long headerBytes = Math.Min(Header.Data.Length - fileOffset, length);
                Array.Copy(Header.Data, fileOffset, buffer, bufferOffset, headerBytes);
                fileOffset += headerBytes;
                bufferOffset += headerBytes;
                length -= headerBytes;
                bytesRead += headerBytes;
            }
            if (length > 0)
            {
                // Translates to a provider offset; with a header of h bytes, a read at file offset
                // h + 10 asks the provider for its offset 10.
                bytesRead += WaveProvider.Read(fileOffset - Header.Data.Length, buffer, bufferOffset, length);
            }
            return bytesRead;
        }

        public long Write(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            throw new NotSupportedException();
        }
    }
}
