/*
 * Exposes one cue sheet as a directory. The constructor parses the sheet, builds one
 * DokanCueSheetFile per track, wraps each in a DokanCachedReadFile and appends a generated
 * Info.txt, and Files returns that fixed array. The track objects must exist before GetInfoString
 * runs, because it reads each one's TrackStart and TrackLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CueSheetLibrary;
using System.IO;

namespace CueMounter
{
    class DokanCueSheetDirectory : CueMounter.DokanStructure.DokanDirectory
    {
        private CueSheet CueSheet;
        private DokanCueSheetFile[] CueFiles;
        CueMounter.DokanStructure.DokanFile[] files;

        /// <summary>
        /// Throws FileNotFoundException if the file the sheet points to is missing, before any
        /// track object is built. The finished array holds Tracks.Length entries in track order
        /// followed by Info.txt, so a 10-track sheet gives 11 files.
        /// </summary>
        public DokanCueSheetDirectory(string cueFile)
        {
            this.Name = Path.GetFileNameWithoutExtension(cueFile);
            this.CueSheet = new CueSheetLibrary.CueSheet(cueFile);

            if (!File.Exists(this.CueSheet.Filename))
                throw new System.IO.FileNotFoundException("Cue target doesn't exist");

            this.CueFiles = new DokanCueSheetFile[this.CueSheet.Tracks.Length];
            for (int i = 0; i < this.CueSheet.Tracks.Length; i++)
            {
                this.CueFiles[i] = new DokanCueSheetFile(this.CueSheet, i);
            }

            List<CueMounter.DokanStructure.DokanFile> files = new List<CueMounter.DokanStructure.DokanFile>();
            for (int i = 0; i < this.CueFiles.Length; i++)
                files.Add(new CueMounter.DokanStructure.DokanCachedReadFile(this.CueFiles[i], 1024 * 1024));
            // This runs after CueFiles is filled, since GetInfoString indexes CueFiles[i]. The
            // text is fixed once here and is not regenerated.
            files.Add(new DokanReadOnlyTextFile("Info.txt", this.GetInfoString()));
            this.files = files.ToArray();
        }

        /// <summary>
        /// Returns a prettified timespan for minutes and seconds from a timespan
        /// </summary>
        /// <param name="span">TimeSpan to prettify</param>
        /// <returns></returns>
        private string GetProperTimeSpan(TimeSpan span)
        {
            // Whole minutes come from TotalMinutes, so the minute field is not capped at 59: 125.5
            // minutes gives "125:30". Seconds are floored, not rounded: 3 min 25.9 s is 3.4317
            // minutes, giving min 3 and seconds 25.9 floored to 25, so "03:25".
            double minutes = span.TotalMinutes;

            // Get the whole minute part
            int min = (int)Math.Floor(minutes);

            // Get the remainder or second part
            minutes -= min;

            // Convert to int
            int sec = (int)Math.Floor(minutes * 60);

            return min.ToString("00") + ":" + sec.ToString("00");
        }

        /// <summary>
        /// Returns a string containing the CD info
        /// </summary>
        /// <returns></returns>
        private string GetInfoString()
        {
            StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Performer: " + this.CueSheet.Performer);
            sb.AppendLine("Title: " + this.CueSheet.Title);
            sb.AppendLine();
            sb.AppendLine("Tracks:");
            for (int i = 0; i < CueSheet.Tracks.Length; i++)
            {
                CueSheetLibrary.CueTrack track = CueSheet.Tracks[i];
                // The end of the range is TrackStart plus TrackLength, so a track starting at
                // 02:10 and lasting 03:05 shows [02:10 -> 05:15].
                sb.AppendLine("  " + (i + 1).ToString("00") + ". " + track.Title + " (" + GetProperTimeSpan(this.CueFiles[i].TrackLength) + ") " +
                    "[" + GetProperTimeSpan(this.CueFiles[i].TrackStart) + " -> " + GetProperTimeSpan(this.CueFiles[i].TrackStart.Add(this.CueFiles[i].TrackLength)) + "]");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Disposes each track object and then nulls the fields, so Files returns null afterwards.
        /// </summary>
        public override void Dispose()
        {
            foreach (DokanCueSheetFile file in this.CueFiles)
            {
                file.Dispose();
            }
            CueSheet = null;
            CueFiles = null;
            files = null;
        }

        public override CueMounter.DokanStructure.DokanFile[] Files
        {
            get { return files; }
        }
    }
}
