using System;
using System.Linq;
using Autodesk.Windows;

namespace Melmevex_AutoCadRibbonCore.RibbonHelpers
{
    public static class Tabs
    {
        /// <summary>Title of the host's tab shared by add-ins.</summary>
        public const string AddInsTabTitle = "Add-ins";

        /// <summary>The host's shared add-ins tab, or null when the ribbon has none (or no ribbon exists yet).</summary>
        public static RibbonTab GetAddInsRibbonTab()
        {
            return ComponentManager.Ribbon?.Tabs.FirstOrDefault(t => string.Equals(t.Title, AddInsTabTitle, StringComparison.OrdinalIgnoreCase));
        }
    }
}
