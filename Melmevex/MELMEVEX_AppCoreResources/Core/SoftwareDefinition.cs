using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>
    /// What a product is (titles, links, version, its DLLs and the host's DLLs) and whether a newer
    /// version of it is known.
    /// </summary>
    public class SoftwareDefinition
    {
        /// <summary>
        /// Environment variable naming the update source: a file on this machine that lists the
        /// newest versions. Without it no update is ever reported.
        /// </summary>
        public const string UpdateSourceVariable = "MELMEVEX_UPDATE_SOURCE";

        public SoftwareDefinition(string productFeatCode, string longTitle, string description,
                                  string endUserLicenseAgreementLink, string videoLink, Version currentVersion, string appIconPath,
                                  List<string> productDllFileNames, List<string> adskDllFileNames, bool showVersion,
                                  string presenterName, string presenterLink,
                                  bool isBeta, string betaVersion, bool isHotfix, string hotfixVersion)
        {
            ProductFeatCode = productFeatCode;
            LongTitle = longTitle;
            Description = description;
            EndUserLicenseAgreementLink = endUserLicenseAgreementLink;
            VideoLink = videoLink;
            CurrentVersion = currentVersion;
            AppIconPath = appIconPath;
            ProductDllFileNames = productDllFileNames ?? new List<string>();
            AdskDllFileNames = adskDllFileNames ?? new List<string>();
            ShowVersion = showVersion;
            PresenterName = presenterName;
            PresenterLink = presenterLink;
            IsBeta = isBeta;
            BetaVersion = betaVersion;
            IsHotfix = isHotfix;
            HotfixVersion = hotfixVersion;
            Updates = new SoftwareUpdates(currentVersion);
        }

        public string ProductFeatCode { get; set; }
        public string LongTitle { get; set; }
        public string Description { get; set; }
        public string EndUserLicenseAgreementLink { get; set; }
        public string VideoLink { get; set; }
        public string HelpDeskLink { get; set; }
        public string VersionHistoryLink { get; set; }
        public string PrivacyStatementLink { get; set; }
        public Version CurrentVersion { get; set; }
        public string AppIconPath { get; set; }
        public List<string> ProductDllFileNames { get; }
        public List<string> AdskDllFileNames { get; }
        public bool ShowVersion { get; }
        public string PresenterName { get; }
        public string PresenterLink { get; }
        public bool IsBeta { get; }
        public string BetaVersion { get; }
        public bool IsHotfix { get; }
        public string HotfixVersion { get; }

        /// <summary>Result of the last <see cref="CheckForUpdates"/>.</summary>
        public SoftwareUpdates Updates { get; private set; }

        /// <summary>
        /// Reads the newest version from the update source named by <see cref="UpdateSourceVariable"/>:
        /// a local file whose lines are "FEATCODE=1.2.3.4" (or one bare version for every product).
        /// Nothing is fetched over the network. With no source, or none for this product, no update is reported.
        /// </summary>
        public void CheckForUpdates()
        {
            var current = CurrentVersion ?? new Version(0, 0);
            var newest = current;
            try
            {
                string source = Environment.GetEnvironmentVariable(UpdateSourceVariable);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    if (Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.IsFile)
                    {
                        source = uri.LocalPath;
                    }
                    if (File.Exists(source))
                    {
                        foreach (string line in File.ReadAllLines(source).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                        {
                            int eq = line.IndexOf('=');
                            string code = eq < 0 ? null : line.Substring(0, eq).Trim();
                            string text = eq < 0 ? line : line.Substring(eq + 1).Trim();
                            if (code != null && !string.Equals(code, ProductFeatCode, StringComparison.OrdinalIgnoreCase)) continue;
                            if (Version.TryParse(text, out Version v) && v > newest) newest = v;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                newest = current;
            }
            Updates = new SoftwareUpdates(current) { NewVersion = newest, UpdateAvailable = newest > current };
        }
    }

    /// <summary>What the last update check found.</summary>
    public class SoftwareUpdates
    {
        public SoftwareUpdates(Version current)
        {
            NewVersion = current ?? new Version(0, 0);
        }

        public bool UpdateAvailable { get; set; }

        /// <summary>The newest known version; the current one when no update is known.</summary>
        public Version NewVersion { get; set; }
    }
}
