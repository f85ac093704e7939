/*
 * Mounts one dropped file as a Dokan drive together with a mirror of that file's folder and a RAM
 * disk, and lets the user move, open, scan or unmount that drive. UI handlers hand mount, unmount
 * and remount work to worker threads through StartThreadWithSync, so only one such operation holds
 * syncRoot at a time. Workers touch controls only through the Invoke-based helpers. DriveLetter,
 * CurrentFile and Mounter are the state these threads share. Closing is deferred until a worker
 * holding syncRoot has unmounted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CueMounter.DokanStructure;
using System.IO;
using System.Threading;
using System.Diagnostics;
using CueMounter.DokanStructure.RamDisk;
namespace CueMounter
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Path of the mounted file; Unmount sets it back to null, and Remount relies on it to
        /// mount the same file again.
        /// </summary>
        private string CurrentFile;
        private DokanMounter Mounter;
        private object syncRoot = new object();
        private bool closePending = false;
        /// <summary>
        /// Letter that Mount passes to Dokan. It can lag behind the combo box until the worker
        /// started by a selection change updates it.
        /// </summary>
        private char DriveLetter = 'X';
        /// <summary>
        /// Set only by the closing worker after unmounting, so the second FormClosing lets the form
        /// close.
        /// </summary>
        private bool closeOk = false;
        public MainForm()
        {
            InitializeComponent();
            Mounter = new DokanMounter();
            PopulateDriveLetters();
        }

        private void PopulateDriveLetters()
        {
            // GetLogicalDrives returns roots such as "C:\", so the membership test below builds
            // that same form.
            List<string> driveLetters = Directory.GetLogicalDrives().ToList();
            for (char c = 'A'; c <= 'Z'; c++)
            {
                if (!driveLetters.Contains(c + ":\\")) comboDriveLetter.Items.Add(c + ":");
            }

            // try to select 'X' if available
            if (driveLetters.Contains(DriveLetter + ":\\"))
            {
                // Example: with C:, D: and X: in use, the items run A, B, E to W, Y, Z, so 'Z' is
                // chosen. DriveLetter is set before the selection because setting SelectedIndex
                // fires comboDriveLetter_SelectedIndexChanged, which then sees equal letters and
                // returns without remounting.
                DriveLetter = ((string)comboDriveLetter.Items[comboDriveLetter.Items.Count - 1])[0];
                comboDriveLetter.SelectedIndex = comboDriveLetter.Items.Count - 1;
            }
            else
            {
                comboDriveLetter.SelectedItem = DriveLetter + ":";
            }
        }

        private void MainForm_Load(object sender, System.EventArgs e)
        {
            SetStatusTextSafe(MessageStrings.DropToMount);
            try
            {
                // If the call throws, Close goes through MainForm_FormClosing. Nothing is mounted
                // at that point, so the worker only sets closeOk and closes.
                Dokan.DokanNet.DokanVersion(); // check if dokan is installed
            }
            catch
            {
                MessageBox.Show(MessageStrings.DokanNotFound, "Dokan Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void SetStatusTextSafe(string text)
        {
            // Invoke blocks until the delegate has run on the UI thread, so worker threads can
            // call this; on the UI thread it runs directly.
            Invoke(new System.Action(() =>
            {
                labelStatus.Text = text;
            }));
        }

        private char SelectedDriveLetter
        {
            get
            {
                // Items have the form "E:", so the first character is the letter.
                return ((string)comboDriveLetter.SelectedItem)[0];
            }
        }

        private void SetMountedStatusSafe(bool isMounted)
        {
            Invoke(new System.Action(() =>
            {
                btnUnmount.Enabled = isMounted;
                btnAuCDTect.Enabled = isMounted;
            }));
        }

        /// <summary>
        /// Runs the action on a new thread under syncRoot. TryEnter means a second operation is
        /// rejected, not queued. failAction and the message run on that worker thread, so failAction
        /// reaches controls through Invoke.
        /// </summary>
        private void StartThreadWithSync(Action action, Action failAction = null, bool messageErrors = true)
        {
            new Thread(() =>
            {
                if (Monitor.TryEnter(syncRoot))
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                else
                {
                    if (failAction != null) failAction();
                    if (messageErrors) MessageBox.Show(MessageStrings.PleaseWait);
                }
            }).Start();
        }

        private void Mount(string file)
        {
            // Callers check IsMounted first, so this guards the rule that a second Mount needs an
            // Unmount in between.
            if (Mounter.IsMounted) throw new System.InvalidOperationException("Can't mount again");
            string fileName = Path.GetFileName(file);
            SetStatusTextSafe(MessageStrings.Initializing[fileName]);
            DokanDirectory dir = null;
            try
            {
                // A thrown exception and a null result both count as failure, leave nothing
                // mounted and show the error status.
                dir = DokanDirectoryFactory.GetFileProvider(file);
            }
            catch { }
            if (dir == null)
            {
                SetStatusTextSafe(MessageStrings.ErrorInitializing[fileName]);
                return;
            }
            SetStatusTextSafe(MessageStrings.Mounted[fileName]);
            CurrentFile = file;
            SetMountedStatusSafe(true);
            // The file's provider comes first, then a mirror of its folder under the name "dst"
            // and a RAM disk named "ramdisk", each wrapped in a container.
            var mountOptions = new[] { dir, new DokanDirectoryContainer(new DokanMirrorDirectory(Path.GetDirectoryName(file), "dst")), new DokanDirectoryContainer(new DokanRamDiskDirectory("ramdisk")) };
            // Mounts at the DriveLetter field, not the combo selection.
            Mounter.Mount(new DokanMountOptions(DriveLetter, mountOptions));
        }

        private void Unmount()
        {
            if (!Mounter.IsMounted) throw new System.InvalidOperationException("Can't unmount: not mounted");
            SetStatusTextSafe(MessageStrings.Unmounting);
            SetMountedStatusSafe(false);
            // The roots are taken from CurrentOptions and disposed once Mounter.Unmount has ended
            // the drive's calls.
            var roots = Mounter.CurrentOptions.RootDirectories;
            CurrentFile = null;
            Mounter.Unmount();
            foreach (var root in roots)
            {
                root.Dispose();
            }
        }

        private void Remount()
        {
            // Unmount disposes the old roots and clears CurrentFile, so the file is kept for Mount.
            string file = CurrentFile;
            Unmount();
            Mount(file);
        }

        private void comboDriveLetter_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (SelectedDriveLetter == DriveLetter) return;
            StartThreadWithSync(() =>
            {
                // If another operation holds syncRoot, the fail action below resets the combo to
                // the old letter. That reset fires this handler again, but the letters now match,
                // so it returns early.
                DriveLetter = SelectedDriveLetter;
                if (Mounter.IsMounted) Remount();
            },
            () =>
            {
                Invoke(new System.Action(() => comboDriveLetter.SelectedItem = DriveLetter + ":"));
            });
        }

        private void btnUnmount_Click(object sender, System.EventArgs e)
        {
            StartThreadWithSync(() =>
            {
                Unmount();
                SetStatusTextSafe(MessageStrings.DropToMount);
            });
        }

        private bool ValidateDrop(IDataObject data, out string fileName, out string errorMessage)
        {
            if (!data.GetDataPresent(DataFormats.FileDrop))
            {
                fileName = null;
                errorMessage = "Not a file drop";
                return false;
            }
            // Exactly one path is accepted; dropping several files is rejected with a message.
            var fileNames = (string[])data.GetData(DataFormats.FileDrop);
            if (fileNames.Length != 1)
            {
                fileName = null;
                errorMessage = MessageStrings.OnlyOneFile;
                return false;
            }
            var file = fileNames[0];
            if (!DokanDirectoryFactory.CanGetFileProvider(file))
            {
                fileName = null;
                errorMessage = MessageStrings.UnsupportedFile;
                return false;
            }
            fileName = file;
            errorMessage = "";
            return true;
        }

        private void labelStatus_DragEnter(object sender, DragEventArgs e)
        {
            string fileName;
            string errorMessage;
            if (ValidateDrop(e.Data, out fileName, out errorMessage))
            {
                // Effect is left unchanged for invalid data, so the drop is refused and DragDrop
                // never sees it.
                e.Effect = DragDropEffects.All;
            }
        }

        private void labelStatus_DragDrop(object sender, DragEventArgs e)
        {
            string errorMessage;
            string fileName;
            if (ValidateDrop(e.Data, out fileName, out errorMessage))
            {
                Action mountAction = () =>
                {
                    // Dropping a new file while one is mounted replaces it, all within one
                    // syncRoot hold.
                    if (Mounter.IsMounted) Unmount();
                    Mount(fileName);
                };
                StartThreadWithSync(mountAction);
            }
            else
            {
                MessageBox.Show(errorMessage);
            }
        }

        private void CloseSafe()
        {
            Invoke(new System.Action(() => { Close(); }));
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (closeOk) // ok to close
            {
                return;
            }
            // The first request is always cancelled. The worker uses lock rather than TryEnter, so
            // it waits for any running operation before unmounting.
            e.Cancel = true; // not ok to close! let's wait for current operation to end
            new Thread(() =>
            {
                lock (syncRoot)
                {
                    // Repeated close requests while waiting start extra workers; closePending lets
                    // only the first one unmount and close.
                    if (closePending) return; // only once
                    closePending = true;
                    if (Mounter.IsMounted) Unmount();
                    closeOk = true;
                    // Close runs through Invoke on the UI thread, and FormClosing then returns
                    // early because closeOk is set.
                    CloseSafe();
                }
            }).Start();
        }

        private void btnOpenDrive_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Process.Start on a drive root opens it in the shell; any failure shows
                // DriveNotFound.
                Process.Start(SelectedDriveLetter + ":\\");
            }
            catch
            {
                MessageBox.Show(MessageStrings.DriveNotFound);
            }
        }

        private void btnAuCDTect_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Only .wav files in the drive's root folder are collected, not its subfolders.
                var driveFiles = Directory.GetFiles(SelectedDriveLetter + ":\\", "*.wav");
                new AuCDTectForm(driveFiles).Show(this);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error running AuCDTect: " + ex.Message);
            }
        }
    }
}
