/*
 * Drives MainForm as a user would: showing it, dropping files on its status label, switching the
 * drive letter, unmounting and closing. After each step it checks the status text, the buttons and
 * which letters DokanNet reports as mounted. Mounts do not block the test, so each step waits
 * until the expected state shows and the form's syncRoot is free again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dokan;
using Xunit;

namespace CueMounter.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// True when no mount, unmount or close holds the form's lock.
        /// </summary>
        private static bool Idle(MainForm form)
        {
            object syncRoot = TestFiles.Field<object>(form, "syncRoot");
            // TryEnter gives up at once if another thread owns the lock. On success the lock is
            // handed straight back so the form is not held up.
            if (!Monitor.TryEnter(syncRoot)) return false;
            Monitor.Exit(syncRoot);
            return true;
        }

        private static void Drop(MainForm form, string file)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { file });
            // Calls the label's private DragDrop handler by reflection with a FileDrop payload of
            // one path.
            typeof(MainForm).GetMethod("labelStatus_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None) });
        }

        [Fact]
        public void StartsReadyToMountOnX()
        {
            var form = new MainForm();
            form.Show();
            Application.DoEvents();

            var combo = TestFiles.Field<ComboBox>(form, "comboDriveLetter");
            // No drive letter is in use on this machine.
            Assert.Equal(Enumerable.Range('A', 26).Select(c => (char)c + ":"), combo.Items.Cast<string>());
            Assert.Equal("X:", combo.SelectedItem);
            Assert.Equal("Drop .cue or audio file here to mount", TestFiles.Field<Label>(form, "labelStatus").Text);
            Assert.False(TestFiles.Field<Button>(form, "btnUnmount").Enabled);
            Assert.False(TestFiles.Field<Button>(form, "btnAuCDTect").Enabled);
            form.Close();
            TestFiles.WaitFor(() => form.IsDisposed);
        }

        [Fact]
        public void DropMountsMovesUnmountsAndCloseUnmountsFirst()
        {
            string folder = TestFiles.NewFolder();
            TestFiles.WriteWave(folder, "album.wav", TestFiles.Noise(225));
            string cue = TestFiles.WriteCue(folder, "album.wav");
            var form = new MainForm();
            form.Show();
            var status = TestFiles.Field<Label>(form, "labelStatus");

            Drop(form, TestFiles.WriteCue(TestFiles.NewFolder(), "missing.wav"));
            // This cue points to a missing wave, so the mount fails and the status names the cue
            // file. The form must then be free for the next drop.
            TestFiles.WaitFor(() => status.Text == "Error initializing album.cue..." && Idle(form));
            Drop(form, cue);
            TestFiles.WaitFor(() => status.Text == "album.cue mounted" && DokanNet.Mounted('X') != null && Idle(form));
            Assert.True(TestFiles.Field<Button>(form, "btnAuCDTect").Enabled);

            TestFiles.Field<ComboBox>(form, "comboDriveLetter").SelectedItem = "Y:";
            // Picking another letter while mounted moves the drive: Y: appears and X: is gone.
            TestFiles.WaitFor(() => DokanNet.Mounted('Y') != null && DokanNet.Mounted('X') == null && Idle(form));
            // A letter chosen while another operation runs is put back, on the window's thread.
            var combo = TestFiles.Field<ComboBox>(form, "comboDriveLetter");
            var changedOn = new List<int>();
            combo.SelectedIndexChanged += (sender, e) => changedOn.Add(Thread.CurrentThread.ManagedThreadId);
            // While the test holds syncRoot the form sees an operation under way, so choosing Z:
            // brings up a second window instead of remounting.
            lock (TestFiles.Field<object>(form, "syncRoot"))
            {
                combo.SelectedItem = "Z:";
                TestFiles.WaitFor(() => Application.OpenForms.Count == 2); // "Please wait ..."
            }
            var box = Application.OpenForms.Cast<Form>().Single(f => f != form);
            // Close goes through Invoke so it runs on the thread that owns the box, after the lock
            // has been released.
            box.Invoke(new Action(box.Close));
            Assert.Equal("Y:", combo.SelectedItem);
            // Exactly two changes are seen, to Z: and back to Y:, and both are raised on the
            // test's own thread.
            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId }, changedOn);

            TestFiles.Field<Button>(form, "btnUnmount").PerformClick();
            TestFiles.WaitFor(() => status.Text == "Drop .cue or audio file here to mount" && DokanNet.Mounted('Y') == null && Idle(form));
            Assert.False(TestFiles.Field<Button>(form, "btnUnmount").Enabled);

            Drop(form, cue);
            TestFiles.WaitFor(() => DokanNet.Mounted('Y') != null && Idle(form));
            bool mountedWhenClosed = true;
            form.FormClosed += (sender, e) => mountedWhenClosed = DokanNet.Mounted('Y') != null;
            // The FormClosed handler records whether Y: was still mounted when the window finished
            // closing, and the assert below needs that to be false.
            form.Close();
            TestFiles.WaitFor(() => form.IsDisposed);
            Assert.False(mountedWhenClosed);
        }
    }
}
