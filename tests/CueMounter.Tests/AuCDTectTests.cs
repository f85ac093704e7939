/*
 * Checks the AuCDTect wrapper from two sides. AuCDTectProcess is started on single files and must
 * raise Completed exactly once, carrying a success flag, a type and a probability. AuCDTectForm is
 * shown on a list of files and must fill a result into each row. The static constructor runs
 * before any test, so every process these tests start finds the executable through the changed
 * PATH.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CueMounter.Tests
{
    public class AuCDTectTests
    {
        /// <summary>
        /// Mono finds AuCDTect.exe on PATH only: the stand-in in stubs/ is put there.
        /// </summary>
        static AuCDTectTests()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders from the test binaries' folder until one holds a stubs folder.
            // Putting it first in PATH places it ahead of every other entry for processes started
            // later in this run.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        private static AuCDTectCompleteEventArgs Run(string file)
        {
            var results = new List<AuCDTectCompleteEventArgs>();
            var process = new AuCDTectProcess(file);
            // Completed may be raised off the test thread, so the list is only touched under its
            // own lock.
            process.Completed += (sender, e) => { lock (results) results.Add(e); };
            process.Start();
            TestFiles.WaitFor(() => { lock (results) return results.Count > 0; });
            Thread.Sleep(500); // time for a second Completed, which must not come
            // Assert.Single fails on zero or on two results, and otherwise returns the one event.
            lock (results) return Assert.Single(results);
        }

        [Fact]
        public void WaveIsJudgedOnce()
        {
            var result = Run(TestFiles.WriteWave(TestFiles.NewFolder(), "a.wav", TestFiles.Noise(75)));
            Assert.True(result.Success);
            Assert.Contains(result.Type, new[] { "CDDA", "MPEG" });
            Assert.InRange(result.Probability, 0, 100);
        }

        [Fact]
        public void MissingFileFailsOnce()
        {
            var result = Run(Path.Combine(TestFiles.NewFolder(), "missing.wav"));
            Assert.False(result.Success);
            Assert.Equal("Error", result.Type);
            // A failed run reports the type "Error" with probability -1, outside the 0 to 100
            // range a judged wave gets.
            Assert.Equal(-1, result.Probability);
        }

        [Fact]
        public void WindowShowsAResultOnEachRow()
        {
            string folder = TestFiles.NewFolder();
            var form = new AuCDTectForm(new[] {
                TestFiles.WriteWave(folder, "a.wav", TestFiles.Noise(75)),
                Path.Combine(folder, "missing.wav") });
            form.Show();
            var list = TestFiles.Field<ListView>(form, "listResults");
            // The form starts its work by itself once shown, and the wait ends only when no row's
            // Result cell is still empty.
            TestFiles.WaitFor(() => list.Items.Cast<ListViewItem>().All(item => item.SubItems[1].Text != ""));

            Assert.Equal("a.wav", list.Items[0].Text);
            Assert.Matches("^(CDDA|MPEG) \\([0-9]+%\\)$", list.Items[0].SubItems[1].Text);
            Assert.Equal("Error", list.Items[1].SubItems[1].Text);
            form.Close();
        }
    }
}
