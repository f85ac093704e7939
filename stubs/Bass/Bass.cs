// Working replacement for BASS (namespace Un4seen.Bass), the native audio library and its .NET
// wrapper, which are not served here. It has only the members that BassWaveProvider calls and
// decodes for real to interleaved 16-bit PCM: PCM WAV through NAudio.Core, MP3 through NLayer and
// Ogg Vorbis through NVorbis. The formats that BASS plugins add are not decoded, so such a file
// fails as one of another format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;
using NLayer;
using NVorbis;

namespace Un4seen.Bass
{
    public enum BASSError
    {
        BASS_OK,
        BASS_ERROR_FILEOPEN,
        BASS_ERROR_FILEFORM,
        BASS_ERROR_HANDLE,
        BASS_ERROR_POSITION
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_STREAM_DECODE = 1
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_NOSPEAKER = 1
    }

    public enum BASSMode
    {
        BASS_POS_BYTES
    }

    public class BASS_CHANNELINFO
    {
        public int freq;
        public int chans;
        public bool Is8bit;
        public bool Is32bit;
    }

    public static class BassNet
    {
        /// <summary>
        /// Checks nothing and shows nothing.
        /// </summary>
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    public static class Bass
    {
        private static readonly Dictionary<int, DecodeStream> streams = new Dictionary<int, DecodeStream>();
        private static int lastHandle;

        [ThreadStatic]
        private static BASSError error;

        /// <summary>
        /// Opens no output: streams are only decoded.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            error = BASSError.BASS_OK;
            return true;
        }

        public static int BASS_PluginLoad(string file)
        {
            error = BASSError.BASS_OK;
            lock (streams)
                return ++lastHandle;
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return error;
        }

        /// <summary>
        /// A handle to the decoded file, or 0 with BASS_ERROR_FILEOPEN for a file that can't be
        /// opened and BASS_ERROR_FILEFORM for one that no decoder takes.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!File.Exists(file))
                return Fail(BASSError.BASS_ERROR_FILEOPEN, 0);
            DecodeStream stream = DecodeStream.Open(file);
            if (stream == null)
                return Fail(BASSError.BASS_ERROR_FILEFORM, 0);
            lock (streams)
            {
                streams[++lastHandle] = stream;
                error = BASSError.BASS_OK;
                return lastHandle;
            }
        }

        public static BASS_CHANNELINFO BASS_ChannelGetInfo(int handle)
        {
            DecodeStream stream = Find(handle);
            if (stream == null)
                return null;
            return new BASS_CHANNELINFO { freq = stream.SampleRate, chans = stream.Channels };
        }

        public static long BASS_ChannelGetLength(int handle, BASSMode mode)
        {
            DecodeStream stream = Find(handle);
            return stream == null ? -1 : stream.Length;
        }

        public static long BASS_ChannelGetPosition(int handle, BASSMode mode)
        {
            DecodeStream stream = Find(handle);
            return stream == null ? -1 : stream.Position;
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos, BASSMode mode)
        {
            DecodeStream stream = Find(handle);
            if (stream == null)
                return false;
            if (pos < 0 || pos > stream.Length)
                return Fail(BASSError.BASS_ERROR_POSITION, false);
            stream.Seek(pos);
            return true;
        }

        /// <summary>
        /// Fills the whole request unless the stream ends first, and returns the bytes given.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, byte[] buffer, int length)
        {
            DecodeStream stream = Find(handle);
            return stream == null ? -1 : stream.Read(buffer, 0, length);
        }

        public static int BASS_ChannelGetData(int handle, IntPtr buffer, int length)
        {
            DecodeStream stream = Find(handle);
            if (stream == null)
                return -1;
            var data = new byte[length];
            int count = stream.Read(data, 0, length);
            Marshal.Copy(data, 0, buffer, count);
            return count;
        }

        public static bool BASS_StreamFree(int handle)
        {
            DecodeStream stream = Find(handle);
            if (stream == null)
                return false;
            lock (streams)
                streams.Remove(handle);
            stream.Dispose();
            return true;
        }

        private static DecodeStream Find(int handle)
        {
            DecodeStream stream;
            lock (streams)
                streams.TryGetValue(handle, out stream);
            error = stream == null ? BASSError.BASS_ERROR_HANDLE : BASSError.BASS_OK;
            return stream;
        }

        private static T Fail<T>(BASSError code, T result)
        {
            error = code;
            return result;
        }
    }

    /// <summary>
    /// One decoder's float samples served as 16-bit little-endian PCM, with positions in bytes of
    /// that PCM.
    /// </summary>
    internal class DecodeStream : IDisposable
    {
        private const int BytesPerSample = 2;

        private readonly IDisposable decoder;
        private readonly Func<float[], int, int, int> readSamples;
        private readonly Action<long> seekFrame;
        private readonly float[] samples;
        private readonly byte[] pending;
        private int pendingOffset;
        private int pendingCount;

        public int SampleRate { get; private set; }
        public int Channels { get; private set; }
        public long Length { get; private set; }
        public long Position { get; private set; }

        private DecodeStream(IDisposable decoder, int sampleRate, int channels, long frames, Func<float[], int, int, int> readSamples, Action<long> seekFrame)
        {
            this.decoder = decoder;
            this.readSamples = readSamples;
            this.seekFrame = seekFrame;
            SampleRate = sampleRate;
            Channels = channels;
            Length = frames * channels * BytesPerSample;
            samples = new float[4096 * channels];
            pending = new byte[samples.Length * BytesPerSample];
        }

        /// <summary>
        /// Tries each decoder in turn; null when none takes the file.
        /// </summary>
        public static DecodeStream Open(string file)
        {
            var openers = new Func<string, DecodeStream>[] { OpenWave, OpenVorbis, OpenMpeg };
            foreach (var open in openers)
            {
                try
                {
                    return open(file);
                }
                catch
                {
                }
            }
            return null;
        }

        private static DecodeStream OpenWave(string file)
        {
            var reader = new WaveFileReader(file);
            try
            {
                ISampleProvider provider = reader.ToSampleProvider();
                return new DecodeStream(reader, reader.WaveFormat.SampleRate, reader.WaveFormat.Channels, reader.Length / reader.BlockAlign,
                    provider.Read, frame => reader.Position = frame * reader.BlockAlign);
            }
            catch
            {
                reader.Dispose();
                throw;
            }
        }

        private static DecodeStream OpenVorbis(string file)
        {
            var reader = new VorbisReader(file);
            return new DecodeStream(reader, reader.SampleRate, reader.Channels, reader.TotalSamples,
                reader.ReadSamples, frame => reader.SamplePosition = frame);
        }

        private static DecodeStream OpenMpeg(string file)
        {
            if (!StartsWithMpegFrame(file))
                throw new InvalidDataException("Not an MPEG audio file");
            var reader = new MpegFile(file);
            long floatFrame = sizeof(float) * reader.Channels;
            return new DecodeStream(reader, reader.SampleRate, reader.Channels, reader.Length / floatFrame,
                reader.ReadSamples, frame => reader.Position = frame * floatFrame);
        }

        /// <summary>
        /// An MPEG audio file begins with a frame's sync bits, after its ID3v2 tag and padding where
        /// it has them. NLayer alone searches any file for sync bits and takes FLAC or noise too.
        /// </summary>
        private static bool StartsWithMpegFrame(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var tag = new byte[10];
                if (stream.Read(tag, 0, tag.Length) == tag.Length && tag[0] == 'I' && tag[1] == 'D' && tag[2] == '3')
                    stream.Position = tag.Length + ((tag[5] & 0x10) != 0 ? 10 : 0) + (tag[6] << 21 | tag[7] << 14 | tag[8] << 7 | tag[9]);
                else
                    stream.Position = 0;
                int first;
                while ((first = stream.ReadByte()) == 0)
                {
                }
                return first == 0xFF && (stream.ReadByte() & 0xE0) == 0xE0;
            }
        }

        public int Read(byte[] buffer, int offset, int length)
        {
            int done = 0;
            while (done < length && (pendingCount > 0 || Decode()))
            {
                int count = Math.Min(pendingCount, length - done);
                Buffer.BlockCopy(pending, pendingOffset, buffer, offset + done, count);
                pendingOffset += count;
                pendingCount -= count;
                done += count;
            }
            Position += done;
            return done;
        }

        /// <summary>
        /// Seeks the decoder to the frame that holds pos and drops the bytes before pos.
        /// </summary>
        public void Seek(long pos)
        {
            int frameBytes = Channels * BytesPerSample;
            seekFrame(pos / frameBytes);
            pendingCount = 0;
            Position = pos - pos % frameBytes;
            int skip = (int)(pos % frameBytes);
            Read(new byte[skip], 0, skip);
        }

        private bool Decode()
        {
            int count = readSamples(samples, 0, samples.Length);
            if (count <= 0)
                return false;
            for (int i = 0; i < count; i++)
            {
                short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[i] * 32768.0)));
                pending[2 * i] = (byte)sample;
                pending[2 * i + 1] = (byte)(sample >> 8);
            }
            pendingOffset = 0;
            pendingCount = count * BytesPerSample;
            return true;
        }

        public void Dispose()
        {
            decoder.Dispose();
        }
    }
}
