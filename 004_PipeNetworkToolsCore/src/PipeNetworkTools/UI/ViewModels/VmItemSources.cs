using System.Collections.Generic;
using MELMEVEX_PipeNetworkResources.Localization;
using PipeNetworkTools.Graphics;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Item lists for the dialogs' drop-downs, read from the active drawing on every access. The
    /// "WithNone" lists start with the none item.
    /// </summary>
    public static class VmItemSources
    {
        public static List<ListItem> AlignmentsWithNone => WithNone(GenAlignmentFunctions.GetListOfAlignmentsInDwg(false), Icons.Alignment);

        public static List<ListItem> SurfacesWithNone => WithNone(GenSurfaceFunctions.GetListOfSurfacesInDwg(false), Icons.Surface);

        private static List<ListItem> WithNone(List<string> names, string image)
        {
            var retVal = new List<ListItem> { new ListItem(UIStrings.FilterListItemNone, "", "") };
            foreach (string name in names)
            {
                retVal.Add(new ListItem(name, "", image));
            }
            return retVal;
        }
    }
}
