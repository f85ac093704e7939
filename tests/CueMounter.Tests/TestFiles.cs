using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CueMounter.Tests
{
    /// <summary>
    /// Test data written to a new temporary folder: 44.1 kHz 16-bit stereo WAV files of noise and a
    /// cue sheet for them. The run's folders are deleted at the end of the run.
    /// </summary>
    static class TestFiles
    {
        public const int BytesPerFrame = 2352;

        private static readonly string runFolder = Path.Combine(Path.GetTempPath(), "cuemounter-" + Guid.NewGuid().ToString("N"));

        static TestFiles()
        {
            // xunit runs the tests in an AppDomain of their own, which unloads at the end of the run.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Directory.Delete(runFolder, true);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(runFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static byte[] Noise(int cdFrames)
        {
            var pcm = new byte[cdFrames * BytesPerFrame];
            new Random(cdFrames).NextBytes(pcm);
            return pcm;
        }

        public static string WriteWave(string folder, string name, byte[] pcm)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, new WaveHeader(pcm.Length, 2, 44100, 16).Data.Concat(pcm).ToArray());
            return path;
        }

        /// <summary>
        /// Three tracks over album.wav: 0-75, 75-160 (with an INDEX 00) and 160 to the end.
        /// </summary>
        public static string WriteCue(string folder, string audioFile)
        {
            string path = Path.Combine(folder, "album.cue");
            File.WriteAllText(path,
                "REM GENRE Test\n" +
                "PERFORMER \"Test Performer\"\n" +
                "TITLE \"Test Album\"\n" +
                "FILE \"" + audioFile + "\" WAVE\n" +
                "  TRACK 01 AUDIO\n" +
                "    TITLE \"First\"\n" +
                "    INDEX 01 00:00:00\n" +
                "  TRACK 02 AUDIO\n" +
                "    TITLE \"Caf\u00e9: Live\"\n" +
                "    PERFORMER \"Guest\"\n" +
                "    INDEX 00 00:01:00\n" +
                "    INDEX 01 00:01:30\n" +
                "  TRACK 03 AUDIO\n" +
                "    TITLE Third\n" +
                "    INDEX 01 00:02:10\n");
            return path;
        }

        /// <summary>
        /// Pumps the calling thread's window messages until the condition holds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A form's private control or field.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static byte[] Read(Dokan.DokanOperations drive, string file, long offset, int length)
        {
            var buffer = new byte[length];
            uint read = 0;
            Assert.Equal(0, drive.ReadFile(file, buffer, ref read, offset, new Dokan.DokanFileInfo()));
            return buffer.Take((int)read).ToArray();
        }
    }
}
