/*
 * Adds a quantities-label command button to an existing ribbon panel source. The method first
 * prepares the image provider with the given resource context. It then builds one large vertical
 * button whose command name includes the product acronym. Finally it retitles the panel, inserts
 * the button and returns the same panel source it was given, now changed.
 */
using Autodesk.Windows;
using MELMEVEX_PipeNetworkResources.Localization;
using Melmevex_AutoCadRibbonCore.Objects;
using Melmevex_AutoCadRibbonCore.RibbonHelpers;
using System;

namespace TelteVio.Panels
{
    public class NetworkQuantitiesLabelPanels
    {
        public static RibbonPanelSource CreateNetworkQuantitiesPanel(ResourceManagerContext context, RibbonPanelSource panelSource, string productAcronym, Uri helpSource)
        {
            // Runs before the Get32 and Get16 lookups below, so those images are resolved through
            // the supplied context.
            RibbonImageProvider.Initialize(context);


            // The command handler is the localized command format with productAcronym filled in.
            // The surrounding interpolated string adds nothing further. The normal and hover icons
            // each reuse one 256x256 resource name, requested through Get32 and Get16 for the two
            // sizes.
            var btn_Quantities = Melmevex_AutoCadRibbonCore.RibbonHelpers.Buttons.CreateRibbonButton(text: Commands.Btn_Quantities_Text,
                                                                                                 description: Commands.Btn_Quantities_Desc,
                                                                                                 commandHandler: $"{string.Format(Commands.Btn_Quantities_Command, productAcronym)}",
                                                                                                 orientation: System.Windows.Controls.Orientation.Vertical,
                                                                                                 size: RibbonItemSize.Large,
                                                                                                 image: RibbonImageProvider.Get32("Cmd_NetworkQuantitiesLabel_256x256"),
                                                                                                 image16: RibbonImageProvider.Get16("Cmd_NetworkQuantitiesLabel_256x256"),
                                                                                                 imageHover: RibbonImageProvider.Get32("Cmd_NetworkQuantitiesLabel_Hover_256x256"),
                                                                                                 image16Hover: RibbonImageProvider.Get16("Cmd_NetworkQuantitiesLabel_Hover_256x256"),
                                                                                                 helpSource: helpSource);


            panelSource.Title = Product.NetworkQuantitiesLabel;
            // Index 1 places the button after the panel's first existing item rather than at the
            // start.
            panelSource.Items.Insert(1, btn_Quantities);

            // The returned object is the same instance that was passed in, not a copy.
            return panelSource;
        }
    }
}
