/*
 * Holds the English ribbon captions, tooltips and command names of the pipe network products. Most
 * buttons have a _Text caption, a _Desc tooltip and a _Command name whose {0} is replaced by the
 * product acronym. The last two constants name the two ribbons.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Ribbon texts and command names; "{0}" in a command is the product acronym (e.g. "Pnql").</summary>
    public static class Commands
    {
        /// <summary>
        /// Text and Desc values are shown as they are; only the _Command strings are format
        /// strings.
        /// </summary>
        public const string Btn_Quantities_Text = "Network Quantities";
        public const string Btn_Quantities_Desc = "Lists the quantities of the selected pipe network parts and places them in the drawing as text or a table.";
        /// <summary>
        /// For example, with the acronym "Sap" this becomes "MELMEVEX_SapNetworkQuantityLbl".
        /// </summary>
        public const string Btn_Quantities_Command = "MELMEVEX_{0}NetworkQuantityLbl";
        /// <summary>
        /// Updates has no _Desc. Instead, the next two texts describe an outdated product and a
        /// current one, and its caption comes later at Btn_Updates_Text.
        /// </summary>
        public const string Btn_Updates_Command = "MELMEVEX_{0}Updates";
        public const string Btn_Updates_DescriptionOutdated = "A newer version of this product is available.";
        public const string Btn_Updates_DescriptionCurrent = "This product is up to date.";
        public const string Btn_About_Text = "About";
        public const string Btn_About_Desc = "Shows the product's version, links and components.";
        public const string Btn_About_Command = "MELMEVEX_{0}About";
        public const string Btn_Help_Text = "Help";
        public const string Btn_Help_Desc = "Opens the product's help.";
        public const string Btn_Help_Command = "MELMEVEX_{0}Help";
        public const string Btn_Settings_Text = "Settings";
        public const string Btn_Settings_Desc = "Edits the product's settings.";
        public const string Btn_Settings_Command = "MELMEVEX_{0}Settings";
        public const string Btn_ExtendedSettings_Text = "Extended Settings";
        /// <summary>
        /// The only tooltip here that names a palette.
        /// </summary>
        public const string Btn_ExtendedSettings_Desc = "Opens the pipe network tools palette with the slope assignments.";
        public const string Btn_ExtendedSettings_Command = "MELMEVEX_{0}ExtendedSettingsManager";
        public const string Btn_Updates_Text = "Updates";
        public const string Btn_Support_Text = "Support";
        public const string Btn_Support_Desc = "Shows the support palette.";
        public const string Btn_Support_Command = "MELMEVEX_{0}Support";
        public const string Btn_PipeSlopeSingle_Text = "Pipe Slope";
        public const string Btn_PipeSlopeSingle_Desc = "Sets the slope or the end elevations of one pipe.";
        public const string Btn_PipeSlopeSingle_Command = "MELMEVEX_{0}PipeSlopeSingleExt";
        public const string Btn_PipeSlopeMultiple_Text = "Pipe Run Slope";
        public const string Btn_PipeSlopeMultiple_Desc = "Grades the run of pipes between two parts by a slope or by end inverts.";
        public const string Btn_PipeSlopeMultiple_Command = "MELMEVEX_{0}PipeSlopeMultipleExt";
        public const string Btn_BranchingPipeSlopes_Text = "Branching Slopes";
        public const string Btn_BranchingPipeSlopes_Desc = "Grades the branches of a network above a low point.";
        /// <summary>
        /// The part of a command name after the acronym often differs from its caption, such as
        /// PipeSlopeSingleExt for "Pipe Slope". Search by constant name, not by caption.
        /// </summary>
        public const string Btn_BranchingPipeSlopes_Command = "MELMEVEX_{0}BranchingPipeSlopes";
        public const string Btn_AssignPipeSlope_Text = "Assign Pipe Slope";
        public const string Btn_AssignPipeSlope_Desc = "Stores a design slope on the selected pipes.";
        /// <summary>
        /// The three Assign commands store values (slope, drop, skip) on parts. Their command names
        /// end in Values or Skips, unlike their captions.
        /// </summary>
        public const string Btn_AssignPipeSlope_Command = "MELMEVEX_{0}AssignPipeSlopeValues";
        public const string Btn_AssignStructureDrop_Text = "Assign Structure Drop";
        public const string Btn_AssignStructureDrop_Desc = "Stores a drop across the selected structures.";
        public const string Btn_AssignStructureDrop_Command = "MELMEVEX_{0}AssignStructureDropValues";
        public const string Btn_AssignStructureSkip_Text = "Assign Structure Skip";
        public const string Btn_AssignStructureSkip_Desc = "Marks the selected structures to be skipped by the slope tools.";
        public const string Btn_AssignStructureSkip_Command = "MELMEVEX_{0}AssignStructureSkips";
        /// <summary>
        /// Display names of the two ribbons; unlike the command names, they take no format
        /// argument.
        /// </summary>
        public const string RibbonNameNql = "Network Quantities Label";
        public const string RibbonNameSap = "Slope Across Pipes";
    }
}
