using System;
using Autodesk.AutoCAD.Windows;
using MELMEVEX_PipeNetworkResources.Localization;

namespace PipeNetworkToolsCore.PaletteSets
{
    /// <summary>
    /// The Pipe Network Tools palette: the slope catalogs of the catalog folder, in a
    /// slope-assignment section that can be shown or hidden. Created when first shown.
    /// </summary>
    public static class PaletteSetPipeNetworkTools
    {
        private static readonly Guid PaletteSetId = new Guid("5d0a7c3e-2f41-4b8e-9c1a-6e3f8b2d4a71");
        private static PaletteContentPipeNetworkTools content;
        private static string catalogPath;
        private static bool slopeAssignmentVisible;

        /// <summary>The palette set, or null until the palette is first shown.</summary>
        public static PaletteSet PipeNetworkToolsPaletteSet;

        /// <summary>Shows the palette (creating it when needed) with the catalogs under slopeCatalogPath.</summary>
        public static void ShowPNTPalette(string slopeCatalogPath)
        {
            catalogPath = slopeCatalogPath;
            if (PipeNetworkToolsPaletteSet == null)
            {
                PipeNetworkToolsPaletteSet = new PaletteSet(Product.PipeNetworkTools, PaletteSetId);
                content = new PaletteContentPipeNetworkTools();
                PipeNetworkToolsPaletteSet.Add(Product.PipeNetworkTools, content);
            }
            content.ShowCatalogs(catalogPath);
            content.SlopeAssignmentVisible = slopeAssignmentVisible;
            PipeNetworkToolsPaletteSet.Visible = true;
        }

        /// <summary>Shows or hides the slope-assignment section, now and whenever the palette is built again.</summary>
        public static void ChangeSlopeAssignmentVisibility(bool visible)
        {
            slopeAssignmentVisible = visible;
            if (content != null)
            {
                content.SlopeAssignmentVisible = visible;
            }
        }

        /// <summary>
        /// Throws the palette set away and builds it anew (shown again if it was showing), which
        /// brings a lost or broken palette back.
        /// </summary>
        public static void ResetPalette()
        {
            if (PipeNetworkToolsPaletteSet == null)
            {
                return;
            }
            bool wasVisible = PipeNetworkToolsPaletteSet.Visible;
            PipeNetworkToolsPaletteSet.Visible = false;
            PipeNetworkToolsPaletteSet.Dispose();
            PipeNetworkToolsPaletteSet = null;
            content?.Dispose();
            content = null;
            if (wasVisible)
            {
                ShowPNTPalette(catalogPath);
            }
        }
    }
}
