/*
 * Reads single audio files through the provider that DokanDirectoryFactory hands back. It checks
 * the two files the provider exposes, the byte layout of the wave it builds, and how
 * BassWaveProvider serves reads from a span of the source. Sizes come in frames of 2352 bytes, as
 * the span test bears out: 75 frames give a Length of 176400.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CueMounter.Tests
{
    public class AudioTests
    {
        [Fact]
        public void AudioFileGivesTaggedWaveAndInfo()
        {
            byte[] pcm = TestFiles.Noise(150);
            string path = TestFiles.WriteWave(TestFiles.NewFolder(), "song.wav", pcm);
            using (var tagged = TagLib.File.Create(path))
            {
                tagged.Tag.Performers = new[] { "Some Artist" };
                tagged.Tag.Title = "Either/Or";
                tagged.Save();
            }
            var dir = DokanDirectoryFactory.GetFileProvider(path);

            // A tag's '/' would split the name into a folder and a file.
            Assert.Equal(new[] { "Some Artist - Either - Or.wav", "Info.txt" }, dir.Files.Select(f => f.Name));
            var info = new byte[dir.Files[1].Length];
            dir.Files[1].Read(0, info, 0, info.Length);
            Assert.Equal("Artist: Some Artist" + Environment.NewLine + "Title: Either/Or" + Environment.NewLine, Encoding.UTF8.GetString(info));
            var wave = new byte[dir.Files[0].Length];
            // Noise(150) is 150 frames, 352800 bytes, so the whole read is 352844: a 44-byte
            // header followed by the samples unchanged. The header fields checked below are the
            // RIFF size (file length minus 8), channels, sample rate, bits per sample and data
            // size.
            Assert.Equal(44 + pcm.Length, dir.Files[0].Read(0, wave, 0, wave.Length));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wave, 0, 4));
            Assert.Equal(36 + pcm.Length, BitConverter.ToInt32(wave, 4));
            Assert.Equal(2, BitConverter.ToInt16(wave, 22));
            Assert.Equal(44100, BitConverter.ToInt32(wave, 24));
            Assert.Equal(16, BitConverter.ToInt16(wave, 34));
            Assert.Equal(pcm.Length, BitConverter.ToInt32(wave, 40));
            Assert.Equal(pcm, wave.Skip(44).ToArray());
            dir.Dispose();
        }

        [Fact]
        public void SpanReadsFollowTheSourceWhereverTheyGo()
        {
            byte[] pcm = TestFiles.Noise(700);
            var provider = new BassWaveProvider(TestFiles.WriteWave(TestFiles.NewFolder(), "long.wav", pcm));
            // A span of 75 frames starting at frame 75, so offset 0 of the provider maps to source
            // byte 176400.
            provider.SetSpanFrames(75, 75);
            Assert.Equal(176400, provider.Length);

            AssertReads(pcm, provider, 176400, 0, 4096);      // forward from the stream's start: skipped
            AssertReads(pcm, provider, 176400, 100000, 4096); // forward: skipped
            AssertReads(pcm, provider, 176400, 50, 4096);     // backward: seeked
            AssertReads(pcm, provider, 176400, 176390, 10);   // stops at the end of the span
            Assert.Equal(0, provider.Read(176400, new byte[100], 0, 100));
            // With one argument the span runs from frame 600 to the end of the 700-frame source,
            // which is 100 frames.
            provider.SetSpanFrames(600);
            Assert.Equal(100 * TestFiles.BytesPerFrame, provider.Length);
            // Frame 600 starts 1411200 bytes into the source.
            AssertReads(pcm, provider, 600 * TestFiles.BytesPerFrame, 0, 4096); // over 1 MiB on: seeked
            provider.Dispose();
        }

        private static void AssertReads(byte[] pcm, BassWaveProvider provider, int spanStart, int offset, int expected)
        {
            var buffer = new byte[4096];
            Assert.Equal(expected, provider.Read(offset, buffer, 0, buffer.Length));
            Assert.Equal(pcm.Skip(spanStart + offset).Take(expected).ToArray(), buffer.Take(expected).ToArray());
        }

        [Fact]
        public void FileThatHoldsNoAudioIsRefused()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "empty.mp3");
            // The name asks for MP3 decoding but the bytes are plain text, so building a provider
            // must throw.
            File.WriteAllText(path, "no audio here");
            Assert.ThrowsAny<Exception>(() => DokanDirectoryFactory.GetFileProvider(path));
        }
    }
}
