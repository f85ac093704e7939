using System;
using System.Linq;
using CueSheetLibrary;
using CueMounter.DokanStructure;

namespace CueMounter
{
    /// <summary>
    /// Represents a DOKAN single file, which is an indexed CueSheet track.
    /// </summary>
    /// <remarks>
    /// This class is primarily concerted with providing filesystem operations and have little use
    /// without the DOKAN library. 
    /// </remarks>
    class DokanCueSheetFile : DokanFile
    {
        /// <summary>
        /// The Cuesheet
        /// </summary>
        public CueSheet Sheet;
        /// <summary>
        /// The track index
        /// </summary>
        public int Index;
        /// <summary>
        /// The WaveFile that renders the track from arbitrary input as WAVE.
        /// </summary>
        public WaveFile File;
        /// <summary>
        /// Initializes a new instance of the <see cref="DokanCueSheetFile"/> class.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="index">The track index.</param>
        public DokanCueSheetFile(CueSheet sheet, int index)
        {
            // Sheet and Index must be set before TrackStartFrames and TrackEndFrames are read
            // below.
            Sheet = sheet;
            Index = index;
            // Each track file gets its own provider and decode stream, so tracks from one audio
            // file do not share a read position.
            var provider = WaveProviderFactory.GetWaveProvider(sheet.Filename);

            // The last track has an end of 0, which the provider takes as "to the end of the audio
            // file".
            if(TrackEndFrames == 0)
                provider.SetSpanFrames(TrackStartFrames, 0);
            else
            provider.SetSpanFrames(TrackStartFrames, TrackEndFrames - TrackStartFrames);
            File = new WaveFile(provider);
            Name = MakeFileName(index);
        }

        /// <summary>
        /// Gets the track start frames.
        /// </summary>
        /// <value>
        /// The track start frames.
        /// </value>
        private long TrackStartFrames { get { return Sheet.Tracks[Index].GetIndex(0, 1); } }
        /// <summary>
        /// Gets the track end frames.
        /// </summary>
        /// <value>
        /// The track end frames.
        /// </value>
        private long TrackEndFrames { get { return Index < Sheet.Tracks.Length-1 ? Sheet.Tracks[Index+1].GetIndex(0, 1) : 0; } }

        /// <summary>
        /// Disposes this file as specified.
        /// </summary>
        public override void Dispose()
        {
            // Frees the BASS stream; Read or Length on this file after Dispose will fail because
            // File is null.
            File.Dispose();
            File = null;
        }

        /// <summary>
        /// Makes the name of the track, appending .WAV at the end. NTFS doesn't allow any of \/:*?"<> characters
        /// to be part of the file name, so they are substituted with similar and valid ones.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private string MakeFileName(int index)
        {
            // The index is zero-based, so track 0 becomes "01. Title.wav". Replacing or removing
            // the reserved characters can make two names the same.
            return (index + 1).ToString("00") + ". " + ReplaceReservedCharacters(Sheet.Tracks[index].TitleLatinOnly)
                + ".wav";
        }

        /// <summary>
        /// Replaces or removes the characters that a file name can't hold.
        /// </summary>
        internal static string ReplaceReservedCharacters(string name)
        {
            return name
                .Replace("|", "-").Replace(":", " -").Replace("/", " - ")
                .Replace("*", "").Replace("<", "").Replace(">", "").Replace("\\", "")
                .Replace("?", "").Replace("\"", "");
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override long Length
        {
            // Length comes from the WaveFile, which may include header bytes on top of the audio
            // span.
            get { return File.Length; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets a value indicating whether [provides data].
        /// </summary>
        public override bool CanRead { get { return true; } }

        /// <summary>
        /// Reads the specified buffer from this file.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferOffset">The buffer offset.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public override long Read(long offset, byte[] buffer, long bufferOffset, long length)
        {
            // The offset and lengths are narrowed to int, so offsets past 2 GiB cannot be
            // addressed.
            return File.Read((int)offset, buffer, (int)bufferOffset, (int)length);
        }

        /// <summary>
        /// Gets the length of the track in time.
        /// </summary>
        /// <value>
        /// The length of the track.
        /// </value>
        public TimeSpan TrackLength { get { return File.WaveProvider.BytesToTime(File.WaveProvider.LengthBytes); } }

        /// <summary>
        /// Gets the track start in time
        /// </summary>
        /// <value>
        /// The track start.
        /// </value>
        public TimeSpan TrackStart { get { return File.WaveProvider.BytesToTime(File.WaveProvider.StartBytes); } }
    }
}
