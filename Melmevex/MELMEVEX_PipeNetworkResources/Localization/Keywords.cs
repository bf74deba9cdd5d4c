/*
 * Holds the English keywords that the command prompts offer and accept, one constant each, sorted
 * by constant name. Each value is a single word with no spaces, and several form pairs such as
 * Yes/No, True/False, Start/End, Add/Remove and Horizontal/Vertical.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Keywords the prompts offer and accept (one word each).</summary>
    public static class Keywords
    {
        public const string KeywordAdd = "Add";
        public const string KeywordAlignment = "Alignment";
        public const string KeywordAll = "All";
        public const string KeywordAssigned = "Assigned";
        public const string KeywordCalculated = "Calculated";
        public const string KeywordDialog = "Dialog";
        /// <summary>Marks a prompt that was left with Escape.</summary>
        public const string KeywordESC = "ESC";
        public const string KeywordElevation = "Elevation";
        /// <summary>
        /// The singular and plural differ only by the final s, so they are two separate keywords,
        /// not spellings of one.
        /// </summary>
        public const string KeywordElevations = "Elevations";
        public const string KeywordEnd = "End";
        public const string KeywordEntered = "Entered";
        public const string KeywordExit = "Exit";
        /// <summary>
        /// False and True are words, not booleans, and are compared as text.
        /// </summary>
        public const string KeywordFalse = "False";
        public const string KeywordHelp = "Help";
        public const string KeywordHorizontal = "Horizontal";
        public const string KeywordIgnore = "Ignore";
        public const string KeywordMode = "Mode";
        public const string KeywordMultiple = "Multiple";
        public const string KeywordNetwork = "Network";
        public const string KeywordNo = "No";
        /// <summary>
        /// This differs from the "&lt;None&gt;" list item in UIStrings, which has angle brackets.
        /// </summary>
        public const string KeywordNone = "None";
        public const string KeywordOff = "Off";
        public const string KeywordOverlap = "Overlap";
        public const string KeywordPath = "Path";
        public const string KeywordPipe = "Pipe";
        public const string KeywordProfile = "Profile";
        public const string KeywordRemove = "Remove";
        public const string KeywordSettings = "Settings";
        public const string KeywordSlope = "Slope";
        public const string KeywordStart = "Start";
        public const string KeywordStation = "Station";
        public const string KeywordStructure = "Structure";
        public const string KeywordSurface = "Surface";
        public const string KeywordTrue = "True";
        public const string KeywordVertical = "Vertical";
        public const string KeywordYes = "Yes";
    }
}
