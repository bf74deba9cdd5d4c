namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Ribbon texts and command names; "{0}" in a command is the product acronym (e.g. "Pnql").</summary>
    public static class Commands
    {
        public const string Btn_Quantities_Text = "Network Quantities";
        public const string Btn_Quantities_Desc = "Lists the quantities of the selected pipe network parts and places them in the drawing as text or a table.";
        public const string Btn_Quantities_Command = "MELMEVEX_{0}NetworkQuantityLbl";
        public const string Btn_Updates_Command = "MELMEVEX_{0}Updates";
        public const string Btn_Updates_DescriptionOutdated = "A newer version of this product is available.";
        public const string Btn_Updates_DescriptionCurrent = "This product is up to date.";
        public const string RibbonNameNql = "Network Quantities Label";
        public const string RibbonNameSap = "Slope Across Pipes";
    }
}
