using System;
using System.Text;

namespace CueMounter
{
    /// <summary>
    /// RIFF header/data storage class
    /// </summary>
    public class WaveHeader
    {
        /// <summary>
        /// The bytes representing the WaveHeader
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// The length in bytes of the data chunk.
        /// </summary>
        public int DataBytes;
        /// <summary>
        /// Number of audio channels.
        /// </summary>
        public int Channels;
        /// <summary>
        /// The sample rate
        /// </summary>
        public int SampleRate;
        /// <summary>
        /// The number of bits per sample
        /// </summary>
        public int BitsPerSample;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveHeader"/> class, with 44 bytes of memory and filled with defaults.
        /// </summary>
        /// <param name="dataBytes">The data bytes length.</param>
        /// <param name="channels">The channels.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="bitsPerSample">The bits per sample.</param>
        public WaveHeader(int dataBytes, int channels, int sampleRate, int bitsPerSample)
        {
            // The header is built once from these values; changing the fields afterwards does not
            // update Data.
            DataBytes = dataBytes;
            Channels = channels;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;

            //RIFF header is 44 bytes in total
            //there might be LIST / INFO data also but it's not needed on WAV rendering
            Data = new byte[44];

            //Chunk ID ("RIFF" in ASCII, big endian form)
            Copy(Encoding.ASCII.GetBytes("RIFF"), 0);

            //Chunk Size in bytes symbolizes the overall size of the file
            //it is the file size in bytes minus 8 bytes used for 'RIFF' and 'Chunk size' descriptions
            Copy(BitConverter.GetBytes(36 + DataBytes), 4);

            //RIFF file header
            //Format (the WAVE ASCII form)
            Copy(Encoding.ASCII.GetBytes("WAVE"), 8);

            //Sub-chunk: "fmt " describes the file format (ASCII)
            Copy(Encoding.ASCII.GetBytes("fmt "), 12);

            //Sub-chunk 1 size (which is 16 in this case)
            Copy(BitConverter.GetBytes(16), 16);

            //Audio Format (which is 1 for PCM as linear quantization)
            //other values mean some compression is present which is not the case
            Copy(BitConverter.GetBytes((short)1), 20);

            //Number of channels
            Copy(BitConverter.GetBytes((short)Channels), 22);

            //Sample rate
            Copy(BitConverter.GetBytes(SampleRate), 24);

            //Byte rate which is SampleRate * NumChannels * BitsPerSample/8
            Copy(BitConverter.GetBytes(SampleRate * Channels * BitsPerSample / 8), 28);

            //Block align
            Copy(BitConverter.GetBytes((short)(Channels * BitsPerSample / 8)), 32);

            //Bits per sample
            Copy(BitConverter.GetBytes((short)(BitsPerSample)), 34);

            //Sub-chunk name (ASCII "data")
            Copy(Encoding.ASCII.GetBytes("data"), 36);

            //Sub-chunk size is the WAV data size in bytes
            Copy(BitConverter.GetBytes(DataBytes), 40);
        }

        /// <summary>
        /// Writes source at a fixed offset in the 44-byte header; BitConverter writes in machine
        /// byte order, which RIFF expects to be little-endian.
        /// </summary>
        private void Copy(byte[] source, int targetIndex)
        {
            Array.Copy(source, 0, Data, targetIndex, source.Length);
        }
    }
}
