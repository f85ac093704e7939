/*
 * Runs an external command-line tool on one file, reads its standard output line by line as it
 * arrives, and raises Completed with the type and percentage parsed from each line that matches
 * resultRegex. The constructor only configures the process; Start launches it and begins the
 * asynchronous reading, so Completed handlers must be attached before Start. When output ends
 * without any matching line, Completed is raised once with success false, type "Error" and
 * probability -1. The process object disposes itself after the tool exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace CueMounter
{
    public class AuCDTectProcess
    {
        Process process;
        bool matched;

        public string File { get; private set; }
        /// <summary>
        /// The whole line must match; Type can only be MPEG or CDDA, and Probability holds digits
        /// only.
        /// </summary>
        Regex resultRegex=new Regex("^This track looks like (?<Type>MPEG|CDDA) with probability (?<Probability>[0-9]+)%$");

        public AuCDTectProcess(string file)
        {
            this.File = file;

            this.process = new Process();
            this.process.StartInfo.CreateNoWindow = true;

            this.process.StartInfo.FileName = "AuCDTect.exe";
            // The path is wrapped in double quotes so a path containing spaces reaches the tool as
            // one argument.
            this.process.StartInfo.Arguments = "-m10 \"" + file + "\"";
            this.process.StartInfo.UseShellExecute = false;
            // Redirected output with UseShellExecute false is what lets BeginOutputReadLine in
            // Start receive the lines.
            this.process.StartInfo.RedirectStandardOutput = true;

            this.process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            this.process.EnableRaisingEvents = true;
            // Once the tool has exited and its output has ended, the process is released.
            this.process.Exited += (sender, e) => { this.process.WaitForExit(); this.process.Dispose(); };
        }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the output stream; the error result is raised only if
            // no earlier line matched.
            if(e.Data == null)
            {
                if (!matched)
                    OnCompleted(false, "Error", -1);
                return;
            }
            Match m = this.resultRegex.Match(e.Data);
            if(m.Success)
            {
                string type = m.Groups["Type"].Value;
                int probability = int.Parse(m.Groups["Probability"].Value);

                // Set before raising the event so that the end-of-stream call does not also report
                // an error.
                this.matched = true;

                OnCompleted(true, type, probability);
            }
        }

        public void Start()
        {
            this.process.Start();
            // Asynchronous reading can only begin after Start, so these two calls must stay in
            // this order.
            this.process.BeginOutputReadLine();
        }

        public event EventHandler<AuCDTectCompleteEventArgs> Completed;
        void OnCompleted(bool success, string type, int probability)
        {
            if (this.Completed != null)
                this.Completed(this, new AuCDTectCompleteEventArgs(success, type, probability));
        }
    }

    public class AuCDTectCompleteEventArgs : EventArgs
    {
        public bool Success { get; private set; }
        public string Type { get; private set; }
        public int Probability { get; private set; }

        public AuCDTectCompleteEventArgs(bool success, string type, int probability)
        {
            this.Success = success;
            this.Type = type;
            this.Probability = probability;
        }
    }
}
