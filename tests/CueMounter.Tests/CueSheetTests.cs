/*
 * Drives DokanDirectoryFactory with a cue sheet over one wave file and with bare names. It checks
 * that each track becomes its own wave cut at the frame bounds, that Info.txt sums up the sheet,
 * that a sheet pointing at a missing file is refused, and which file names the factory accepts.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CueMounter.Tests
{
    public class CueSheetTests
    {
        [Fact]
        public void CueSheetGivesAWaveForEachTrackAndInfo()
        {
            string folder = TestFiles.NewFolder();
            byte[] pcm = TestFiles.Noise(225);
            TestFiles.WriteWave(folder, "album.wav", pcm);
            var dir = DokanDirectoryFactory.GetFileProvider(TestFiles.WriteCue(folder, "album.wav"));

            // Track file names turn the title's 'é' into 'e' and its ':' into ' - ', while
            // Info.txt keeps the title as written.
            Assert.Equal(new[] { "01. First.wav", "02. Cafe - Live.wav", "03. Third.wav", "Info.txt" }, dir.Files.Select(f => f.Name));
            // Track 2 starts at its INDEX 00; the last track runs to the end of the audio.
            int[] starts = { 0, 75, 160, 225 };
            for (int i = 0; i < 3; i++)
            {
                int start = starts[i] * TestFiles.BytesPerFrame;
                // For track 2 that is 160 - 75 = 85 frames, and each read returns those bytes plus
                // a 44-byte header.
                int length = (starts[i + 1] - starts[i]) * TestFiles.BytesPerFrame;
                var bytes = new byte[dir.Files[i].Length];
                Assert.Equal(44 + length, dir.Files[i].Read(0, bytes, 0, bytes.Length));
                Assert.Equal(pcm.Skip(start).Take(length).ToArray(), bytes.Skip(44).ToArray());
            }
            var info = new byte[dir.Files[3].Length];
            dir.Files[3].Read(0, info, 0, info.Length);
            string text = Encoding.UTF8.GetString(info);
            Assert.Contains("Performer: Test Performer", text);
            Assert.Contains("Title: Test Album", text);
            // Times are whole seconds: track 2 lasts 85 frames, about 1.13 s, and runs from frame
            // 75 to frame 160, that is from 1 s to about 2.13 s.
            Assert.Contains("  02. Caf\u00e9: Live (00:01) [00:01 -> 00:02]", text);
            dir.Dispose();
        }

        [Fact]
        public void CueSheetWhoseAudioFileIsMissingIsRefused()
        {
            string cue = TestFiles.WriteCue(TestFiles.NewFolder(), "missing.wav");
            Assert.Throws<FileNotFoundException>(() => DokanDirectoryFactory.GetFileProvider(cue));
        }

        [Fact]
        public void OnlyCueSheetsAndSupportedAudioAreTaken()
        {
            Assert.True(DokanDirectoryFactory.CanGetFileProvider("album.cue"));
            Assert.True(DokanDirectoryFactory.CanGetFileProvider("ALBUM.CUE"));
            foreach (string extension in BassWaveProvider.SupportedAudioFiles)
            {
                Assert.True(DokanDirectoryFactory.CanGetFileProvider("song" + extension));
                Assert.True(DokanDirectoryFactory.CanGetFileProvider("song" + extension.ToUpper()));
            }
            Assert.False(DokanDirectoryFactory.CanGetFileProvider("notes.txt"));
            // Only the last extension counts and a name with none is refused. Case is ignored, as
            // the upper-case checks above show.
            Assert.False(DokanDirectoryFactory.CanGetFileProvider("album.cue.bak"));
            Assert.False(DokanDirectoryFactory.CanGetFileProvider("album"));
        }
    }
}
