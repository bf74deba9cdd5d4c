using System;
using System.IO;
using FlexLicense;

namespace PipeNetworkTools
{
    /// <summary>
    /// The licensing data of one product: its name, the feature code it is licensed under and the
    /// folder its settings are read from before the application points it at DefaultSettings.
    /// </summary>
    public class PipeNetworkFlexAppData : FlexAppData
    {
        public PipeNetworkFlexAppData(string appName, string flexCode, bool isHotfix, string versionText)
        {
            AppName = appName;
            FeatureName = flexCode;
            IsHotfix = isHotfix;
            HotfixVersion = isHotfix ? versionText : string.Empty;
            BetaVersion = string.Empty;
            AppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melmevex", appName);
        }
    }
}
