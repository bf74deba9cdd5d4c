using FlexLicense;
using MELMEVEX_Resources.Interfaces;

namespace MELMEVEX_PipeNetworkResources.Modules
{
    /// <summary>What a plug-in sets up when it loads and its commands and the core share.</summary>
    public static class Globals
    {
        public static FlexAppProgram FlexAppProgram { get; set; }

        public static FlexAppData AppData { get; set; }

        /// <summary>The active drawing.</summary>
        public static IDrawing Drawing { get; set; }

        public static IApplication Application { get; set; }

        /// <summary>The command trace; replaced by the plug-in when it loads.</summary>
        public static MELMEVEX_Logger.Logger Logger { get; set; } = new MELMEVEX_Logger.Logger();
    }
}
