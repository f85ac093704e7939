/*
 * Extends byte access with audio format details, tags, a span set by bytes or by frames, and
 * conversion from bytes to time.
 */
using CueMounter.DokanStructure;
using System;
using TagLib;

namespace CueMounter {
    public interface IWaveProvider : IBinaryProvider {
        void SetSpanBytes(long start, long length = 0);
        void SetSpanFrames(long start, long length = 0);
        int SampleRate { get; }
        int BitsPerSample { get; }
        int Channels { get; }
        TagLib.Tag Tags { get; }
        long StartBytes { get; }
        long LengthBytes { get; }
        TimeSpan BytesToTime(long bytes);
    }
}
