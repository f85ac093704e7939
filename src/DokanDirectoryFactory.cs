/*
 * Picks the directory object that presents a file on the mounted drive, chosen by lower-cased
 * extension: a cue sheet becomes a DokanCueSheetDirectory, and an audio file accepted by the wave
 * provider factory becomes a DokanWaveProviderDirectory named after the file without its
 * extension.
 */
using System;
using System.Linq;
using CueMounter.DokanStructure;

namespace CueMounter {
	public class DokanDirectoryFactory {
		public static bool CanGetFileProvider(string targetFile) {
            // Lower-casing makes "Track.CUE" match like "track.cue".
            string extension = System.IO.Path.GetExtension(targetFile).ToLower();
            if (extension == ".cue") {
                return true;
            }
			if (BassWaveProvider.SupportedAudioFiles.Contains(extension)) return true;
            return false;
        }

        public static DokanDirectory GetFileProvider(string targetFile) {
            string extension = System.IO.Path.GetExtension(targetFile).ToLower();
            if (extension == ".cue") {
                return new DokanCueSheetDirectory(targetFile);
            }
            if (WaveProviderFactory.CanGetWaveProvider(targetFile)) {
				var waveProvider = WaveProviderFactory.GetWaveProvider(targetFile);
				return new DokanWaveProviderDirectory(System.IO.Path.GetFileNameWithoutExtension(targetFile), waveProvider);
			}

            // Null when neither check matches, so callers must handle it.
            return null;
        }
	}
}
