using System;
using System.IO;
using Un4seen.Bass;
using CueMounter.DokanStructure;

namespace CueMounter
{
    /// <summary>
    /// WaveProvider implementation that decodes audio data from a BASS stream.
    /// </summary>
    public class BassWaveProvider : IWaveProvider, IBinaryProvider, IDisposable
    {
        /// <summary>
        /// Forward seeks shorter than this are done by decoding and discarding data rather than
        /// calling BASS_ChannelSetPosition, so a 1 MiB gap costs at most 1 MiB of decode work.
        /// </summary>
        const long SkipDataThreshold = 1024 * 1024;

        /// <summary>
        /// Returns an array with all supported audio extensions.
        /// </summary>
        public static readonly string[] SupportedAudioFiles =
            new[] {
            ".ogg",
            ".wav",
            ".mp3",
            ".aac",
            ".ac3",
            ".m4a",
            ".ape",
            ".mpc",
            ".tta",
            ".flac",
            ".wma",
            ".wv"
        };

        /// <summary>
        /// Loads the specified plugin.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        private static void PluginLoad(string plugin)
        {
            // BASS_PluginLoad returns a zero handle on failure; the BASS error code becomes the
            // exception message, so one missing plugin fails the whole static constructor.
            if (Bass.BASS_PluginLoad(plugin) == 0)
                throw new FileNotFoundException(Bass.BASS_ErrorGetCode().ToString());
        }

        /// <summary>
        /// Initializes the <see cref="BassWaveProvider"/> class. Loads and initializes all plugins. 
        /// </summary>
        static BassWaveProvider()
        {
            BassNet.Registration("registered.user@mail.example", "YOUR-BASS-REGISTRATION-KEY");
            // Device 0 is the no-sound device, so BASS is set up for decoding only and never opens
            // an output device.
            Bass.BASS_Init(0, 192000, BASSInit.BASS_DEVICE_NOSPEAKER, IntPtr.Zero);

            // Load all plugins
            PluginLoad("bass_aac.dll");
            // The plugins must be loaded before any stream is created, otherwise
            // BASS_StreamCreateFile will not recognise the formats they add.
            PluginLoad("bass_ac3.dll");
            PluginLoad("bass_alac.dll");
            PluginLoad("bass_ape.dll");
            PluginLoad("bass_mpc.dll");
            PluginLoad("bass_tta.dll");
            PluginLoad("bassflac.dll");
            PluginLoad("basswma.dll");
            PluginLoad("basswv.dll");
        }

        /// <summary>
        /// Stays null when TagLib cannot read the file, so Tags throws for such files while
        /// decoding still works.
        /// </summary>
        TagLib.File TagLibFile;
        /// <summary>
        /// BASS stream handle
        /// </summary>
        private int id = 0;
        private string fileName;
        private BASS_CHANNELINFO channelInfo;
        long byteOffset;
        long byteLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="BassWaveProvider"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public BassWaveProvider(string fileName)
        {
            this.fileName = fileName;

            // Read Tags using taglibsharp
            try
            {
                // A tag read failure is swallowed on purpose so that untaggable audio can still be
                // mounted.
                TagLibFile = TagLib.File.Create(fileName);
            }
            catch { }

            // The stream must exist before SetSpanBytes, which asks BASS for the channel length.
            CreateStream(fileName);

            // Stream the whole file by default
            SetSpanBytes(0, 0);
        }

        /// <summary>
        /// Configures the stream length starting position.
        /// </summary>
        /// <param name="byteOffset">The byte offset.</param>
        /// <param name="byteLength">Length of the byte.</param>
        public void SetSpanBytes(long byteOffset, long byteLength = 0)
        {
            this.byteOffset = byteOffset;
            // Zero means "up to the end of the stream", so a real zero-length span cannot be
            // expressed here.
            if (byteLength == 0)
                this.byteLength = Bass.BASS_ChannelGetLength(id, BASSMode.BASS_POS_BYTES) - this.byteOffset;
            else
                this.byteLength = byteLength;
        }

        /// <summary>
        /// Configures the stream length and starting position in Frames. 1 Frame = 1 Sector = 1/75th of a second.
        /// </summary>
        /// <param name="frameOffset">The frame offset.</param>
        /// <param name="frameLength">Length of the frame.</param>
        public void SetSpanFrames(long frameOffset, long frameLength = 0)
        {
            // A frameLength of 0 converts to 0 bytes and therefore also means "to the end".
            SetSpanBytes(FramesToBytes(frameOffset), FramesToBytes(frameLength));
        }

        /// <summary>
        /// Creates the stream.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="System.Exception"></exception>
        private void CreateStream(string fileName)
        {
            // BASS_STREAM_DECODE gives a stream that is only pulled with BASS_ChannelGetData and
            // never played.
            id = Bass.BASS_StreamCreateFile(fileName, 0, 0, BASSFlag.BASS_STREAM_DECODE);

            if (id == 0)
                throw new Exception("BASS Error: " + Bass.BASS_ErrorGetCode());

            channelInfo = Bass.BASS_ChannelGetInfo(id);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Free any resources we allocated - this is crucial when using native libray like BASS
            if (id != 0)
            {
                Bass.BASS_StreamFree(id);
                id = 0;
            }
        }

        /// <summary>
        /// Gets or sets the length in bytes of the sample.
        /// </summary>
        public long Length { get { return byteLength; } set { throw new NotSupportedException(); } }
        /// <summary>
        /// Audio samples per second
        /// </summary>
        public int SampleRate { get { return channelInfo.freq; } }
        /// <summary>
        /// Bits per sample
        /// </summary>
        public int BitsPerSample { get { return channelInfo.Is8bit ? 8 : (channelInfo.Is32bit ? 32 : 16); } }
        /// <summary>
        /// Number of audio Channels
        /// </summary>
        public int Channels { get { return channelInfo.chans; } }
        /// <summary>
        /// The number of bytes per second. The formula: SampleRate * BitsPerSample * Channels / 8
        /// </summary>
        public int BytesPerSecond { get { return SampleRate * BitsPerSample * Channels / 8; } }

        /// <summary>
        /// Returns the number of samples per channel in the specified number of bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public long BytesToSamples(long bytes)
        {
            // Example: 4 bytes of 16-bit stereo gives 4 * 8 / 16 / 2 = 1 sample per channel.
            return bytes * 8 / BitsPerSample / Channels;
        }

        /// <summary>
        /// Returns the number of bytes related to a number of frames. This function divides the  
        /// with 75 since there are 75 frames per second in Red Book format.
        /// </summary>
        /// <param name="frames">The frames.</param>
        /// <returns></returns>
        public long FramesToBytes(long frames)
        {
            // Multiplying before dividing keeps precision. For 44100 Hz, 16-bit stereo, 176400
            // bytes/s, 1 frame gives 176400 / 75 = 2352 bytes.
            return frames * BytesPerSecond / 75;
        }

        /// <summary>
        /// Skips the data. 
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        private long SkipData(long count)
        {
            // Decodes into a 4 KiB scratch buffer whose contents are discarded; only the advance
            // of the stream position matters.
            byte[] data = new byte[4096];

            long skipped = 0;
            while (skipped < count)
            {
                var toDecode = (int)Math.Min(data.Length, (count - skipped));
                var decodedLength = Bass.BASS_ChannelGetData(id, data, toDecode);
                // Zero or a negative value (an error or the end of the stream) stops the loop, so
                // the result can be less than count.
                if (decodedLength <= 0)
                    break;
                skipped += decodedLength;
            }

            return skipped;
        }

        /// <summary>
        /// Gets a value indicating whether [provides data].
        /// </summary>
        public bool CanRead { get { return true; } }
        /// <summary>
        /// Gets a value indicating whether this instance can write.
        /// </summary>
        public bool CanWrite { get { return false; } }

        /// <summary>
        /// Reads the specified buffer.
        /// </summary>
        /// <param name="buffer">Buffer to be written to.</param>
        /// <param name="length">Number of bytes required.</param>
        /// <param name="streamOffset">Offset to start reading from.</param>
        /// <returns>
        /// Number of bytes read; may be less than <paramref name="length" />, even if
        /// end of stream not reached.
        /// </returns>
        public unsafe long Read(long streamOffset, byte[] buffer, long bufferOffset, long length)
        {
            // streamOffset is relative to the span; absoluteOffset is the byte position in the
            // decoded stream.
            long absoluteOffset = byteOffset + streamOffset;

            // Caps the read at the end of the span, so the bytes of the next track are never
            // returned.
            var numBytesLeft = Math.Min(byteLength - streamOffset, length);

            if (numBytesLeft <= 0)
                return 0;

            var position = Bass.BASS_ChannelGetPosition(id, BASSMode.BASS_POS_BYTES);

            if (position != absoluteOffset)
            {
                // A small forward jump, as in sequential reads with gaps, is skipped by decoding;
                // backward or far jumps use a real seek.
                if (absoluteOffset > position && absoluteOffset - position < SkipDataThreshold)
                {
                    var skipBytes = absoluteOffset - position;
                    // If the stream ends during the skip, the read reports 0 bytes instead of
                    // returning data from the wrong position.
                    if (SkipData(skipBytes) != skipBytes)
                        return 0;
                }
                else
                {
                    Bass.BASS_ChannelSetPosition(id, absoluteOffset, BASSMode.BASS_POS_BYTES);
                }
            }

            // The buffer is pinned so that BASS can write directly into it at bufferOffset.
            fixed (byte* dstPtr = buffer)
            {
                // numBytesLeft is cast to int, so each call reads at most int.MaxValue bytes; BASS
                // may return fewer bytes or -1 on error.
                return Bass.BASS_ChannelGetData(id, (IntPtr)(dstPtr + bufferOffset), (int)numBytesLeft);
            }
        }

        /// <summary>
        /// Gets the TagLib File Metadata container
        /// </summary>
        public TagLib.Tag Tags { get { return TagLibFile.Tag; } }

        /// <summary>
        /// Gets the start of the audio span, in bytes.
        /// </summary>
        public long StartBytes { get { return byteOffset; } }
        /// <summary>
        /// Gets the length of the audio span, in bytes.
        /// </summary>
        public long LengthBytes { get { return byteLength; } }
        /// <summary>
        /// Returns the TimeSpan related to a number of bytes
        /// </summary>
        public TimeSpan BytesToTime(long bytes)
        {
            // Example: 176400 bytes at 176400 bytes/s gives 1 second.
            return TimeSpan.FromSeconds((double)bytes / BytesPerSecond);
        }

        /// <summary>
        /// Writes the specified file offset.
        /// </summary>
        /// <param name="fileOffset">The file offset.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferOffset">The buffer offset.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public long Write(long fileOffset, byte[] buffer, long bufferOffset, long length)
        {
            throw new NotSupportedException();
        }
    }
}
