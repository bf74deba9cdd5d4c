/*
 * Turns a product definition into the plain texts, link list and component versions the About box
 * shows, and opens a chosen link. Every property reads the definition again each time it is read,
 * so the result of a later update check appears on the next read. A null definition gives empty or
 * null values instead of errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>What the About box shows for a product (no WPF types).</summary>
    public class VmAbout
    {
        private readonly SoftwareDefinition _software;

        public VmAbout(SoftwareDefinition software)
        {
            _software = software;
        }

        public string Title => _software?.LongTitle ?? string.Empty;

        public string Description => _software?.Description ?? string.Empty;

        public string AppIconPath => _software?.AppIconPath;

        public string VersionText
        {
            get
            {
                if (_software == null || !_software.ShowVersion) return string.Empty;
                string text = "Version " + _software.CurrentVersion;
                if (_software.IsBeta) text += " Beta " + _software.BetaVersion;
                if (_software.IsHotfix) text += " " + _software.HotfixVersion;
                return text;
            }
        }

        public string UpdateText
        {
            get
            {
                // The definition's constructor and CheckForUpdates both set Updates to an object,
                // so this is empty only without a definition. Before any check, the text says no
                // newer version is known.
                if (_software?.Updates == null) return string.Empty;
                return _software.Updates.UpdateAvailable
                    ? "Version " + _software.Updates.NewVersion + " is available."
                    : "No newer version is known.";
            }
        }

        public string PresenterName => _software?.PresenterName ?? string.Empty;

        public string PresenterLink => _software?.PresenterLink;

        /// <summary>Caption and address of each link the product has.</summary>
        public List<KeyValuePair<string, string>> Links
        {
            get
            {
                var links = new List<KeyValuePair<string, string>>();
                if (_software == null) return links;
                // A link with a blank address is left out, and the others keep the fixed order of
                // the calls below.
                void Add(string caption, string url)
                {
                    if (!string.IsNullOrWhiteSpace(url)) links.Add(new KeyValuePair<string, string>(caption, url));
                }
                Add("Help desk", _software.HelpDeskLink);
                Add("Videos", _software.VideoLink);
                Add("Version history", _software.VersionHistoryLink);
                Add("End user licence agreement", _software.EndUserLicenseAgreementLink);
                Add("Privacy statement", _software.PrivacyStatementLink);
                return links;
            }
        }

        /// <summary>"file  version" of each product and host DLL that exists on this machine.</summary>
        public List<string> ComponentVersions
        {
            get
            {
                var list = new List<string>();
                if (_software == null) return list;
                // Product DLLs come first, then the host's. A name that is not rooted is resolved
                // against the working directory, and a file that does not exist is skipped.
                foreach (string file in _software.ProductDllFileNames.Concat(_software.AdskDllFileNames))
                {
                    if (File.Exists(file))
                    {
                        // The file name and its version are separated by two spaces.
                        list.Add(Path.GetFileName(file) + "  " + FileVersionInfo.GetVersionInfo(file).FileVersion);
                    }
                }
                return list;
            }
        }

        /// <summary>Opens a link in the user's browser.</summary>
        public void OpenLink(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            // UseShellExecute lets the system's default handler open the address.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
