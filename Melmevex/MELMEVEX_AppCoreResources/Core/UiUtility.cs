using System.Windows.Forms;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>Message boxes of the products (WinForms; standard output when there is no desktop).</summary>
    public static class UiUtility
    {
        /// <param name="owner">The calling window, if any; the box is shown modal either way.</param>
        public static DialogResult ShowMessageBoxError(string title, string message, string resolution = null, object owner = null)
        {
            return Show(title, Compose(message, resolution), MessageBoxIcon.Error);
        }

        public static DialogResult ShowMessageBoxWarning(string title, string message)
        {
            return Show(title, message, MessageBoxIcon.Warning);
        }

        /// <summary>Tells the installed version and, if one is known, the newer version.</summary>
        public static void ShowUpdates(SoftwareDefinition software, string description)
        {
            string text = description + "\n\nInstalled version: " + software.CurrentVersion;
            if (software.Updates != null && software.Updates.UpdateAvailable)
            {
                text += "\nNew version: " + software.Updates.NewVersion;
            }
            Show(software.LongTitle, text, MessageBoxIcon.Information);
        }

        private static string Compose(string message, string resolution) =>
            string.IsNullOrEmpty(resolution) ? message : message + "\n\n" + resolution;

        private static DialogResult Show(string title, string text, MessageBoxIcon icon)
        {
            if (!Desktop.IsInteractive)
            {
                Desktop.Write(title, text);
                return DialogResult.OK;
            }
            return MessageBox.Show(text, title, MessageBoxButtons.OK, icon);
        }
    }
}
