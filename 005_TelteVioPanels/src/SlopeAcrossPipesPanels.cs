/*
 * Fills a ribbon panel source passed in with six slope commands: three large buttons for single,
 * multiple and branching slopes, and three standard ones for assigning slopes, drops and skips.
 * Each button is built by CommonAppPanels.PanelButton from localized text, description and command
 * name, the product acronym, an image resource name and the help source. The buttons are inserted
 * after the source's existing first item, and the same source is retitled and returned.
 */
using System;
using Autodesk.Windows;
using Melmevex_AutoCadRibbonCore.Objects;
using Melmevex_AutoCadRibbonCore.RibbonHelpers;
using MELMEVEX_PipeNetworkResources.Localization;

namespace TelteVio.Panels
{
    public class SlopeAcrossPipesPanels
    {
        /// <summary>
        /// Puts the slope commands (assign slopes, drops and skips; single, multiple and branching
        /// slopes) after the first item of the panel source passed in, retitles it, and returns it.
        /// </summary>
        public static RibbonPanelSource CreateSlopeAcrossPipesPanel(ResourceManagerContext context, RibbonPanelSource panelSource, string productAcronym, Uri helpSource)
        {
            // Points the shared image provider at this product's resources before any button is
            // built. A context other than the previous one empties its cache.
            RibbonImageProvider.Initialize(context);
            RibbonItem[] buttons =
            {
                CommonAppPanels.PanelButton(Commands.Btn_PipeSlopeSingle_Text, Commands.Btn_PipeSlopeSingle_Desc, Commands.Btn_PipeSlopeSingle_Command, productAcronym, "Cmd_PipeSlopeSingle_256x256", RibbonItemSize.Large, helpSource),
                CommonAppPanels.PanelButton(Commands.Btn_PipeSlopeMultiple_Text, Commands.Btn_PipeSlopeMultiple_Desc, Commands.Btn_PipeSlopeMultiple_Command, productAcronym, "Cmd_PipeSlopeMultiple_256x256", RibbonItemSize.Large, helpSource),
                CommonAppPanels.PanelButton(Commands.Btn_BranchingPipeSlopes_Text, Commands.Btn_BranchingPipeSlopes_Desc, Commands.Btn_BranchingPipeSlopes_Command, productAcronym, "Cmd_BranchingPipeSlopes_256x256", RibbonItemSize.Large, helpSource),
                CommonAppPanels.PanelButton(Commands.Btn_AssignPipeSlope_Text, Commands.Btn_AssignPipeSlope_Desc, Commands.Btn_AssignPipeSlope_Command, productAcronym, "Cmd_AssignPipeSlope_256x256", RibbonItemSize.Standard, helpSource),
                CommonAppPanels.PanelButton(Commands.Btn_AssignStructureDrop_Text, Commands.Btn_AssignStructureDrop_Desc, Commands.Btn_AssignStructureDrop_Command, productAcronym, "Cmd_AssignStructureDrop_256x256", RibbonItemSize.Standard, helpSource),
                CommonAppPanels.PanelButton(Commands.Btn_AssignStructureSkip_Text, Commands.Btn_AssignStructureSkip_Desc, Commands.Btn_AssignStructureSkip_Command, productAcronym, "Cmd_AssignStructureSkip_256x256", RibbonItemSize.Standard, helpSource)
            };
            // The title comes from the localized Commands resources.
            panelSource.Title = Commands.RibbonNameSap;
            // Inserting at 1 + i keeps the array order after the first item. Items [A, B] become
            // [A, single, multiple, branching, assign slope, drop, skip, B]. The source is
            // expected to hold at least one item, since index 1 of an empty collection is out of
            // range.
            for (int i = 0; i < buttons.Length; i++)
            {
                panelSource.Items.Insert(1 + i, buttons[i]);
            }
            // The same instance passed in, now modified, not a copy.
            return panelSource;
        }
    }
}
