using System.Collections.Generic;
using System.Windows.Forms;
using static MELMEVEX_AppCoreResources.Core.MelmevexMessageBox;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>Message boxes of the products with an OK button only (shown by MelmevexMessageBox).</summary>
    public static class UiUtility
    {
        /// <param name="owner">The calling window, if any; the box is shown modal either way.</param>
        public static DialogResult ShowMessageBoxError(string title, string message, string resolution = null, object owner = null)
        {
            return Show(title, message, resolution, MelmevexMessageBoxImages.Error);
        }

        public static DialogResult ShowMessageBoxWarning(string title, string message)
        {
            return Show(title, message, null, MelmevexMessageBoxImages.Warning_Caution);
        }

        /// <summary>Tells the installed version and, if one is known, the newer version.</summary>
        public static void ShowUpdates(SoftwareDefinition software, string description)
        {
            string text = description + "\n\nInstalled version: " + software.CurrentVersion;
            if (software.Updates != null && software.Updates.UpdateAvailable)
            {
                text += "\nNew version: " + software.Updates.NewVersion;
            }
            Show(software.LongTitle, text, null, MelmevexMessageBoxImages.Information);
        }

        private static DialogResult Show(string title, string message, string resolution, MelmevexMessageBoxImages image)
        {
            var ok = MelmevexMessageBoxResults.OK;
            MelmevexMessageBox.Show(title, message, resolution, image, new List<MelmevexMessageBoxResults> { ok }, ok, ok);
            return DialogResult.OK;
        }
    }
}
