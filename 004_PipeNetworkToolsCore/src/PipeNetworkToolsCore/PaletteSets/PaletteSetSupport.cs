using System;
using Autodesk.AutoCAD.Windows;
using MELMEVEX_PipeNetworkResources.Modules;

namespace PipeNetworkToolsCore.PaletteSets
{
    /// <summary>The support palette: the product, its version and its support links. Created when first shown.</summary>
    public static class PaletteSetSupport
    {
        private static readonly Guid PaletteSetId = new Guid("9b7e1f20-64c3-4d5a-8e2b-1c9d7a3f5e08");
        private const string SupportTitle = "Support";
        private static PaletteContentSupport content;

        /// <summary>The palette set, or null until the palette is first shown.</summary>
        public static PaletteSet SupportPaletteSet;

        public static void ShowSupportPalette()
        {
            if (SupportPaletteSet == null)
            {
                SupportPaletteSet = new PaletteSet(SupportTitle, PaletteSetId);
                content = new PaletteContentSupport();
                SupportPaletteSet.Add(SupportTitle, content);
            }
            content.ShowSoftware((Globals.Application as Objects.Application)?.AppCommon?.software, Globals.AppData?.AppName);
            SupportPaletteSet.Visible = true;
        }

        /// <summary>Throws the palette set away and builds it anew (shown again if it was showing).</summary>
        public static void ResetPalette()
        {
            if (SupportPaletteSet == null)
            {
                return;
            }
            bool wasVisible = SupportPaletteSet.Visible;
            SupportPaletteSet.Visible = false;
            SupportPaletteSet.Dispose();
            SupportPaletteSet = null;
            content?.Dispose();
            content = null;
            if (wasVisible)
            {
                ShowSupportPalette();
            }
        }
    }
}
