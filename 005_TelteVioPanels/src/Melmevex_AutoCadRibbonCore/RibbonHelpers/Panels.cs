using System.Linq;
using Autodesk.Windows;

namespace Melmevex_AutoCadRibbonCore.RibbonHelpers
{
    public static class Panels
    {
        /// <summary>Whether the tab already holds a panel whose source has this title.</summary>
        public static bool DoesTabContainPanelName(RibbonTab tab, string panelTitle)
        {
            return tab != null && tab.Panels.Any(p => p.Source != null && p.Source.Title == panelTitle);
        }
    }
}
