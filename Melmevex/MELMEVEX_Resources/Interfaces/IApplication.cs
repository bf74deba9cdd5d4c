namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>The plug-in's application object: settings and label data.</summary>
    public interface IApplication
    {
        /// <summary>The settings collection (cached until invalidated).</summary>
        object GetSettings(bool ReadSettingsFile = false, string filename = "");

        void InvalidateSettingsCache();
    }
}
