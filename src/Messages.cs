/*
 * Holds the user-facing status text. Fixed strings are constants, and three per-file messages are
 * built through string indexers, so MessageStrings.Initializing["a.cue"] yields "Initializing
 * a.cue...".
 */
using System.Linq;

namespace CueMounter
{
    public class InitializingMessage
    {
        public string this[string file]
        {
            get { return "Initializing " + file + "..."; }
        }
    }

    /// <summary>
    /// ErrorInitializing["a.cue"] yields "Error initializing a.cue...", ending with the same dots
    /// as the initializing message.
    /// </summary>
    public class ErrorInitializingMessage
    {
        public string this[string file]
        {
            get { return "Error initializing " + file + "..."; }
        }
    }

    public class MountedMessage
    {
        public string this[string file]
        {
            get { return file + " mounted"; }
        }
    }

    public static class MessageStrings
    {
        // Text when nothing has started
        public const string DropToMount = "Drop .cue or audio file here to mount";

        // Text when drag and drop failed
        public const string PleaseWait = "Please wait for the current operation to complete and try again";
        public const string OnlyOneFile = "Please drop only 1 file";

        // Message when a file isn't supported
        public const string UnsupportedFile = "This file format is not supported";

        // Unmounting text
        public const string Unmounting = "Unmounting...";

        // Dokan not installed
        public const string DokanNotFound = "Dokan not found. It is required and can be downloaded from the application website.";
        public const string DriveNotFound = "Drive not found. Please ensure you have mounted your files.";

        /// <summary>
        /// Each access creates a new, stateless formatter object. MessageStrings.Mounted["x.cue"]
        /// gives "x.cue mounted".
        /// </summary>
        public static InitializingMessage Initializing { get { return new InitializingMessage(); } }
        public static ErrorInitializingMessage ErrorInitializing { get { return new ErrorInitializingMessage(); } }
        public static MountedMessage Mounted { get { return new MountedMessage(); } }
    }
}
