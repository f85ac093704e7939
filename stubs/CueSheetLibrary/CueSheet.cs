// Working replacement for CueSheetLibrary (namespace CueSheetLibrary), which is not served here. It
// parses a .cue sheet's PERFORMER, TITLE, FILE and TRACK entries with their TITLE and INDEX lines,
// and has only the members that the program calls.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CueSheetLibrary
{
    public class CueSheet
    {
        private static readonly Regex LineRegex = new Regex("^(?<Keyword>\\S+)\\s*(?<Rest>.*)$");
        private static readonly Regex ValueRegex = new Regex("^\"(?<Value>[^\"]*)\"|^(?<Value>\\S*)");

        /// <summary>
        /// The path of the sheet's first FILE, resolved against the cue file's folder.
        /// </summary>
        public string Filename { get; private set; }
        public string Performer { get; private set; }
        public string Title { get; private set; }
        public CueTrack[] Tracks { get; private set; }

        /// <summary>
        /// PERFORMER and TITLE before the first TRACK belong to the sheet, a TITLE after it to the
        /// track. REM and other lines are skipped.
        /// </summary>
        public CueSheet(string cueFile)
        {
            var tracks = new List<CueTrack>();
            CueTrack track = null;
            foreach (string line in File.ReadAllLines(cueFile))
            {
                Match m = LineRegex.Match(line.Trim());
                if (!m.Success)
                    continue;
                string rest = m.Groups["Rest"].Value;
                string value = ValueRegex.Match(rest).Groups["Value"].Value;
                switch (m.Groups["Keyword"].Value.ToUpperInvariant())
                {
                    case "PERFORMER":
                        if (track == null) Performer = value;
                        break;
                    case "TITLE":
                        if (track == null) Title = value;
                        else track.Title = value;
                        break;
                    case "FILE":
                        if (Filename == null) Filename = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(cueFile)), value);
                        break;
                    case "TRACK":
                        track = new CueTrack();
                        tracks.Add(track);
                        break;
                    case "INDEX":
                        string[] parts = rest.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (track != null && parts.Length == 2)
                            track.Indexes[int.Parse(parts[0])] = ParseFrames(parts[1]);
                        break;
                }
            }
            Tracks = tracks.ToArray();
        }

        /// <summary>
        /// mm:ss:ff in CD frames, 75 a second.
        /// </summary>
        private static long ParseFrames(string time)
        {
            string[] parts = time.Split(':');
            return (long.Parse(parts[0]) * 60 + long.Parse(parts[1])) * 75 + long.Parse(parts[2]);
        }
    }

    public class CueTrack
    {
        internal readonly Dictionary<int, long> Indexes = new Dictionary<int, long>();

        public string Title { get; internal set; }

        /// <summary>
        /// The title with the accents taken off its letters and every other character outside
        /// ASCII dropped.
        /// </summary>
        public string TitleLatinOnly
        {
            get
            {
                var latin = new StringBuilder();
                foreach (char c in (Title ?? "").Normalize(NormalizationForm.FormD))
                    if (c < 128)
                        latin.Append(c);
                return latin.ToString();
            }
        }

        /// <summary>
        /// The frame of the track's INDEX number index, else of its INDEX number fallbackIndex.
        /// </summary>
        public long GetIndex(int index, int fallbackIndex)
        {
            long frames;
            return Indexes.TryGetValue(index, out frames) ? frames : Indexes[fallbackIndex];
        }
    }
}
