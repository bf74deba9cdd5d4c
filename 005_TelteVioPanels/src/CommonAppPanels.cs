/*
 * Builds the standard ribbon panel of a product from localized button texts and resource images.
 * CreateAboutPanel fixes the button order and decides which optional buttons appear, and
 * PanelButton turns each entry into a ribbon button. It fills the command format with the product
 * acronym and picks images and orientation from the size. Each button's Id is its command name,
 * which the notification code uses to find and badge it.
 */
using System;
using Autodesk.Windows;
using Melmevex_AutoCadRibbonCore.Objects;
using Melmevex_AutoCadRibbonCore.RibbonHelpers;
using MELMEVEX_PipeNetworkResources.Localization;

namespace TelteVio.Panels
{
    /// <summary>The panel every product starts from: About first, then help, settings where asked, updates and support.</summary>
    public class CommonAppPanels
    {
        /// <summary>
        /// Builds the product's panel titled productTitle. Each button runs the product's own
        /// command, e.g. "MELMEVEX_" + productAcronym + "About". includeSettings adds the settings
        /// button, includeExtendedSettings the extended settings manager.
        /// </summary>
        public static RibbonPanelSource CreateAboutPanel(ResourceManagerContext context, string productAcronym, string productTitle,
            Uri helpSource, bool includeSettings, bool includeExtendedSettings = false)
        {
            // This comes first because every PanelButton call below looks up its images through
            // RibbonImageProvider.
            RibbonImageProvider.Initialize(context);
            var panelSource = new RibbonPanelSource { Title = productTitle };
            // About is the only large button this method adds, so it alone gets the vertical
            // orientation; the rest are standard size.
            panelSource.Items.Add(PanelButton(Commands.Btn_About_Text, Commands.Btn_About_Desc, Commands.Btn_About_Command, productAcronym, "Cmd_About_256x256", RibbonItemSize.Large, helpSource));
            panelSource.Items.Add(PanelButton(Commands.Btn_Help_Text, Commands.Btn_Help_Desc, Commands.Btn_Help_Command, productAcronym, "Cmd_Help_256x256", RibbonItemSize.Standard, helpSource));
            if (includeSettings)
            {
                panelSource.Items.Add(PanelButton(Commands.Btn_Settings_Text, Commands.Btn_Settings_Desc, Commands.Btn_Settings_Command, productAcronym, "Cmd_Settings_256x256", RibbonItemSize.Standard, helpSource));
            }
            if (includeExtendedSettings)
            {
                panelSource.Items.Add(PanelButton(Commands.Btn_ExtendedSettings_Text, Commands.Btn_ExtendedSettings_Desc, Commands.Btn_ExtendedSettings_Command, productAcronym, "Cmd_ExtendedSettings_256x256", RibbonItemSize.Standard, helpSource));
            }
            // This is the plain description. When an update is found, NotifyOfProductUpdate
            // matches this button by its command Id and replaces the description with the
            // new-version message.
            panelSource.Items.Add(PanelButton(Commands.Btn_Updates_Text, Commands.Btn_Updates_DescriptionCurrent, Commands.Btn_Updates_Command, productAcronym, "Cmd_Updates_256x256", RibbonItemSize.Standard, helpSource));
            panelSource.Items.Add(PanelButton(Commands.Btn_Support_Text, Commands.Btn_Support_Desc, Commands.Btn_Support_Command, productAcronym, "Cmd_Support_256x256", RibbonItemSize.Standard, helpSource));
            return panelSource;
        }

        /// <summary>A button whose command is commandFormat filled with the product acronym; large buttons stand, small ones lie.</summary>
        internal static RibbonItem PanelButton(string text, string description, string commandFormat, string productAcronym, string imageName, RibbonItemSize size, Uri helpSource)
        {
            // For example, a format "X{0}" with acronym "PNT" gives the command "XPNT", and the
            // image "Cmd_Help_256x256" gets the hover image "Cmd_Help_Hover_256x256". The final
            // true keeps the text visible.
            return Buttons.CreateRibbonButton(text, description, string.Format(commandFormat, productAcronym),
                size == RibbonItemSize.Large ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal,
                size,
                RibbonImageProvider.Get32(imageName),
                RibbonImageProvider.Get16(imageName),
                RibbonImageProvider.Get32(imageName.Replace("_256x256", "_Hover_256x256")),
                RibbonImageProvider.Get16(imageName.Replace("_256x256", "_Hover_256x256")),
                helpSource,
                true);
        }
    }
}
