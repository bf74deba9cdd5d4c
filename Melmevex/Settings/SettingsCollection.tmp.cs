using System;
using System.Collections.Generic;
namespace Settings
{
    public class SettingsCollection
    {
        public string FileName { get; set; }
        public string Product { get; set; }
        public List<SettingsBase> CommandSettings { get; set; } = new List<SettingsBase>();
        public SettingsBase GetSettingsByType(Type t) => null;
        public void ReplaceSettings(params SettingsBase[] s) { }
        public void ReadSettings(string xml) { }
        public void ReadSettingsFile(string path) { }
        public bool WriteSettingsFile() => false;
    }
    public static class GenSettingsFunctions
    {
        public static string ReadSettingsFromDrawing(FlexLicense.FlexAppData appData) => null;
        public static void SaveSettings(FlexLicense.FlexAppData appData, SettingsCollection c) { }
    }
}
