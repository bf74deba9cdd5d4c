namespace PipeNetworkTools
{
    public static class ConstantsCore
    {
        public static class Literal
        {
            /// <summary>Registry key of the pipe tools under the current user, with its root name.</summary>
            public const string PNT_ComputerRegistryPath = @"HKEY_CURRENT_USER\Software\Melmevex\PipeNetworkTools";

            /// <summary>Value set when the settings editor has been opened.</summary>
            public const string PNT_SettingsEditorOpenKey = "SettingsEditorOpened";
        }
    }
}
