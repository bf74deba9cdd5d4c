/*
 * Holds the English texts of the settings-read error; the second is a format string that takes the
 * settings file name.
 */
namespace MELMEVEX_AppCoreResources.Localization
{
    public static class Translation
    {
        public const string Error_ReadingSettings = "The settings could not be read.";
        /// <summary>{0}: the settings file name.</summary>
        public const string Error_ReadingSettings_Resolution = "Check that the settings file \"{0}\" exists and holds valid settings, or delete it so that default settings are written.";
    }
}
