/*
 * Adds a large vertical network-quantities button to a ribbon panel the caller passes in, sets the
 * panel's title, and returns that same panel.
 */
using System;
using Autodesk.Windows;
using Melmevex_AutoCadRibbonCore.Objects;
using Melmevex_AutoCadRibbonCore.RibbonHelpers;
using MELMEVEX_PipeNetworkResources.Localization;

namespace TelteVio.Panels
{
    public class NetworkQuantitiesLabelPanels
    {
        public static RibbonPanelSource CreateNetworkQuantitiesPanel(ResourceManagerContext context,
            RibbonPanelSource panelSource, string productAcronym, Uri? helpSource)
        {
            // Runs before any of the Get32/Get16 image lookups below.
            RibbonImageProvider.Initialize(context);

            // The product acronym is formatted into the command string. The normal and hover
            // images each come from a single 256x256 resource, requested at both 32 and 16.
            var btnNetworkQuantities = Buttons.CreateRibbonButton(Commands.Btn_Quantities_Text, Commands.Btn_Quantities_Desc,
                string.Format(Commands.Btn_Quantities_Command, productAcronym),
                System.Windows.Controls.Orientation.Vertical,
                RibbonItemSize.Large,
                RibbonImageProvider.Get32("Cmd_NetworkQuantitiesLabel_256x256"),
                RibbonImageProvider.Get16("Cmd_NetworkQuantitiesLabel_256x256"),
                RibbonImageProvider.Get32("Cmd_NetworkQuantitiesLabel_Hover_256x256"),
                RibbonImageProvider.Get16("Cmd_NetworkQuantitiesLabel_Hover_256x256"),
                helpSource,
                true);

            panelSource.Title = Product.NetworkQuantitiesLabel;
            // Inserting at index 1 places the button second, so the panel must already hold at
            // least one item.
            panelSource.Items.Insert(1, (RibbonItem)btnNetworkQuantities);
            
            // This is the caller's own panelSource, now changed, not a new panel.
            return panelSource;
        }
    }
}
