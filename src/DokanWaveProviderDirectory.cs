/*
 * Exposes one decoded audio source as a directory holding two entries. The first is a WAV file
 * built from the provider and named after its artist and title tags; the second is Info.txt, which
 * lists the non-empty tags. The WAV file is wrapped in a 1 MiB read cache, so creating the
 * directory reads the start of the audio right away. Disposing the directory disposes the wave
 * file chain.
 */
using System;
using System.Text;
using CueMounter.DokanStructure;
using TagLib;

namespace CueMounter
{
    public class DokanWaveProviderDirectory : DokanDirectory
    {
        DokanFile waveFile;
        DokanReadOnlyTextFile tagsFile;
        DokanFile[] files;

        public DokanWaveProviderDirectory(string name, IWaveProvider waveProvider)
        {
            this.Name = name;

            // For artist "A" and an empty title, the name becomes "A - Unknown Title.wav" after
            // reserved characters are replaced.
            var binaryReadWaveFile = new DokanBinaryReadFile(GetMediaFileName(waveProvider.Tags) + ".wav", new WaveFile(waveProvider));
            // Reads up to 1 MiB from the provider immediately, and throws if fewer bytes arrive
            // than its Length promises.
            this.waveFile = new DokanCachedReadFile(binaryReadWaveFile, 1024 * 1024L);

            this.tagsFile = new DokanReadOnlyTextFile("Info.txt", GetTagsString(waveProvider.Tags));

            this.files = new DokanFile[] { this.waveFile, this.tagsFile };
        }

        public override void Dispose()
        {
            this.waveFile.Dispose();
        }

        private void AppendIfGood(StringBuilder target, string name, string value)
        {
            // Null, empty or whitespace-only text is left out, so tags that are not set produce no
            // line.
            if (!String.IsNullOrWhiteSpace(value))
                target.AppendLine(name + ": " + value);
        }

        private void AppendIfGood(StringBuilder target, string name, uint value)
        {
            // Zero stands for an unset numeric tag and is left out.
            if (value != 0)
                target.AppendLine(name + ": " + value);
        }

        string GetTagsString(Tag tags)
        {
            var tagsText = new StringBuilder();

            AppendIfGood(tagsText, "Artist", tags.JoinedPerformers);
            AppendIfGood(tagsText, "Album Artist", tags.JoinedAlbumArtists);
            AppendIfGood(tagsText, "Title", tags.Title);
            AppendIfGood(tagsText, "Track", tags.Track);
            AppendIfGood(tagsText, "Year", tags.Year);
            AppendIfGood(tagsText, "Genre", tags.JoinedGenres);
            AppendIfGood(tagsText, "Disc", tags.Disc);
            AppendIfGood(tagsText, "Disc Count", tags.DiscCount);

            return tagsText.ToString();
        }

        private string GetMediaFileName(Tag tag)
        {
            string artist = tag.JoinedPerformers;
            string title = tag.Title;

            // Whitespace-only artist or title counts as missing and falls back to the placeholder
            // text.
            return DokanCueSheetFile.ReplaceReservedCharacters((String.IsNullOrWhiteSpace(artist) ? "Unknown Artist" : artist)
                + " - "
                + (String.IsNullOrWhiteSpace(title) ? "Unknown Title" : title));
        }

        public override DokanFile[] Files
        {
            get
            {
                return this.files;
            }
        }
    }
}
