using System;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>Tells whether a message box can be shown to someone, or must go to standard output.</summary>
    internal static class Desktop
    {
        internal static bool IsInteractive =>
            Environment.UserInteractive &&
            (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX
             || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")));

        internal static void Write(string title, string text)
        {
            Console.WriteLine();
            Console.WriteLine($"[{title}] {text}");
        }
    }
}
