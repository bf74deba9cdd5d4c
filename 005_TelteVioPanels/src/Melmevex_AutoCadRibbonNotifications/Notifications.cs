using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Windows;

namespace Melmevex_AutoCadRibbonNotifications
{
    /// <summary>
    /// "New" badges on the ribbon buttons of commands that came with the running version, and the
    /// update notice on a product's updates button.
    /// The commands of each version are listed in "&lt;appName&gt;.CommandUpdates.txt" in the
    /// installation folder, one "&lt;version&gt; &lt;command&gt;" a line ('#' starts a comment);
    /// a button is found by its Id, which is its command name. The saved version is the version
    /// whose new commands were last announced; the badges go after ShowBadgeDays days.
    /// </summary>
    public static class Notifications
    {
        public const int ShowBadgeDays = 30;

        /// <summary>Whether any button of a command new in some listed version shows its badge.</summary>
        public static bool AreCommandUpdatesOn(string installationPath, string appName, RibbonTab tab)
        {
            HashSet<string> listed = new HashSet<string>(ReadCommandVersions(installationPath, appName).Select(c => c.Value), StringComparer.OrdinalIgnoreCase);
            return Items(tab).Any(i => listed.Contains(i.Id ?? "") && i.Highlight == HighlightMode.New);
        }

        /// <summary>
        /// At startup: a version not announced yet turns the badges on and starts their time;
        /// badges shown longer than ShowBadgeDays go off. Then the badges follow showCommandUpdates.
        /// </summary>
        public static void NotifyOfCommandUpdateStartup(string installationPath, Version currentVersion, string appName, RibbonTab tab,
            ref string ribbonSavedVersion, ref DateTime newUpdatesFirstSeen, ref bool showCommandUpdates)
        {
            if (!IsSavedVersion(ribbonSavedVersion, currentVersion))
            {
                ribbonSavedVersion = currentVersion.ToString();
                newUpdatesFirstSeen = DateTime.Now;
                showCommandUpdates = true;
            }
            else if (showCommandUpdates && DateTime.Now - newUpdatesFirstSeen > TimeSpan.FromDays(ShowBadgeDays))
            {
                showCommandUpdates = false;
            }
            ShowBadges(installationPath, currentVersion, appName, tab, showCommandUpdates);
        }

        /// <summary>
        /// From the toggle command: the badges follow showCommandUpdates (shown ones start their
        /// time anew); the running version counts as announced.
        /// </summary>
        public static void NotifyOfCommandUpdateCommand(string installationPath, Version currentVersion, string appName, RibbonTab tab,
            ref string ribbonSavedVersion, ref DateTime newUpdatesFirstSeen, ref bool showCommandUpdates)
        {
            ribbonSavedVersion = currentVersion.ToString();
            if (showCommandUpdates)
            {
                newUpdatesFirstSeen = DateTime.Now;
            }
            ShowBadges(installationPath, currentVersion, appName, tab, showCommandUpdates);
        }

        /// <summary>
        /// Badges the updates button (Id updatesCommand) and puts message (formatted with newVersion)
        /// into its description when an update is available; otherwise takes the badge off.
        /// </summary>
        public static void NotifyOfProductUpdate(RibbonTab tab, bool updateAvailable, string newVersion, string message, string updatesCommand)
        {
            foreach (RibbonItem item in Items(tab).Where(i => string.Equals(i.Id, updatesCommand, StringComparison.OrdinalIgnoreCase)))
            {
                item.Highlight = updateAvailable ? HighlightMode.New : HighlightMode.None;
                if (updateAvailable)
                {
                    item.Description = string.Format(message, newVersion);
                }
            }
        }

        private static void ShowBadges(string installationPath, Version currentVersion, string appName, RibbonTab tab, bool show)
        {
            HashSet<string> newCommands = new HashSet<string>(ReadCommandVersions(installationPath, appName)
                .Where(c => Normalize(c.Key) == Normalize(currentVersion)).Select(c => c.Value), StringComparer.OrdinalIgnoreCase);
            foreach (RibbonItem item in Items(tab).Where(i => newCommands.Contains(i.Id ?? "")))
            {
                item.Highlight = show ? HighlightMode.New : HighlightMode.None;
            }
        }

        private static bool IsSavedVersion(string savedVersion, Version currentVersion)
        {
            return Version.TryParse(savedVersion ?? "", out Version saved) && Normalize(saved) == Normalize(currentVersion);
        }

        private static Version Normalize(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
        }

        /// <summary>The (version, command) pairs of the product's list; none when the file is absent.</summary>
        internal static List<KeyValuePair<Version, string>> ReadCommandVersions(string installationPath, string appName)
        {
            var result = new List<KeyValuePair<Version, string>>();
            string file = Path.Combine(installationPath ?? "", (appName ?? "") + ".CommandUpdates.txt");
            if (!File.Exists(file))
            {
                return result;
            }
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Split('#')[0].Trim();
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && Version.TryParse(parts[0], out Version version))
                {
                    result.Add(new KeyValuePair<Version, string>(version, parts[1]));
                }
            }
            return result;
        }

        private static IEnumerable<RibbonItem> Items(RibbonTab tab)
        {
            if (tab == null)
            {
                return Enumerable.Empty<RibbonItem>();
            }
            return tab.Panels.Where(p => p.Source != null).SelectMany(p => p.Source.Items);
        }
    }
}
