// Stand-in for the FlexLicense licence library (the licence server cannot be reached here).
// GetLicense always refuses and tells the user so; nothing passes it.
using System;

namespace FlexLicense
{
    /// <summary>Identity of a licensed product and the folder its settings live in.</summary>
    public class FlexAppData
    {
        public string AppName { get; set; }
        public string AppPath { get; set; }
        public string FeatureName { get; set; }
        public bool IsBeta { get; set; }
        public string BetaVersion { get; set; }
        public bool IsHotfix { get; set; }
        public string HotfixVersion { get; set; }
    }

    /// <summary>Asks the licence server for a product's licence.</summary>
    public class FlexAppProgram
    {
        /// <summary>Kept for the callers that set it; it changes nothing.</summary>
        public static bool allow;

        /// <summary>No licence server can be reached here, so no licence is ever granted.</summary>
        public bool GetLicense(ref FlexAppData appData)
        {
            Console.WriteLine($"\n{appData?.AppName}: no licence for feature {appData?.FeatureName}; the licence server could not be reached.");
            return false;
        }
    }
}
