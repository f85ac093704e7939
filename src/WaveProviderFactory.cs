/*
 * Chooses an audio decoder by file extension, compared in lower case against
 * BassWaveProvider.SupportedAudioFiles; BassWaveProvider is the only provider type returned.
 */
using System;
using System.IO;
using System.Linq;

namespace CueMounter
{
    public class WaveProviderFactory
    {
        public static bool CanGetWaveProvider(string fileName)
        {
            // Path.GetExtension keeps the leading dot, so "Track.FLAC" becomes ".flac" and the
            // supported list has to hold dotted lower-case entries.
            string ext = Path.GetExtension(fileName).ToLower();

            if (BassWaveProvider.SupportedAudioFiles.Contains(ext))
                return true;
            
            return false;
        }

        public static IWaveProvider GetWaveProvider(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();

            if (BassWaveProvider.SupportedAudioFiles.Contains(ext))
                return new BassWaveProvider(fileName);
            
            // Returns null for unsupported extensions, so callers must check the result or call
            // CanGetWaveProvider first.
            return null;
        }
    }
}
