using System;
using System.IO;
using System.Windows.Forms;

namespace CueMounter
{
    /// <summary>
    /// Lists the given files and runs AuCDTect on each, one after another, showing each result as
    /// it comes.
    /// </summary>
    public partial class AuCDTectForm : Form
    {
        private string[] Files;
        private int CurrentIndex;

        public AuCDTectForm(string[] files)
        {
            InitializeComponent();
            Files = files;
            foreach (var file in files)
            {
                listResults.Items.Add(new ListViewItem(new[] { Path.GetFileName(file), "" }));
            }
        }

        private void AuCDTectForm_Load(object sender, EventArgs e)
        {
            StartNext();
        }

        private void StartNext()
        {
            if (CurrentIndex >= Files.Length) return;
            var process = new AuCDTectProcess(Files[CurrentIndex]);
            process.Completed += process_Completed;
            try
            {
                process.Start();
            }
            catch
            {
                // A tool that cannot be started counts as this file's failure.
                ShowResult(new AuCDTectCompleteEventArgs(false, "Error", -1));
            }
        }

        private void process_Completed(object sender, AuCDTectCompleteEventArgs e)
        {
            // Completed comes on the process's output thread, so the list is updated on the form's
            // thread.
            if (!IsDisposed) BeginInvoke(new Action(() => ShowResult(e)));
        }

        private void ShowResult(AuCDTectCompleteEventArgs e)
        {
            listResults.Items[CurrentIndex].SubItems[1].Text = e.Success ? e.Type + " (" + e.Probability + "%)" : e.Type;
            CurrentIndex++;
            StartNext();
        }
    }
}
