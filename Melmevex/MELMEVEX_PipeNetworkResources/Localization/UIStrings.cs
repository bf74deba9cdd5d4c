namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Dialog texts; the comments name the format arguments.</summary>
    public static class UIStrings
    {
        public const string AppDescription = "Productivity tools for pipe networks: slopes, labels, quantities and more.";
        public const string AppDescription_NetworkQuantitiesLabel = "Lists the quantities of pipe network parts and places them in the drawing as text or a table.";
        public const string AppDescription_SlopeAcrossPipes = "Sets pipe slopes and elevations across runs and branches of a pipe network.";
        /// <summary>{0}: elevation mode.</summary>
        public const string DataGridColumnHeaderHighElevation = "High Elevation ({0})";
        /// <summary>{0}: elevation mode.</summary>
        public const string DataGridColumnHeaderLowElevation = "Low Elevation ({0})";
        /// <summary>{0}: slope mode.</summary>
        public const string DataGridColumnHeaderSlope = "Slope ({0})";
        /// <summary>The "nothing chosen" item of a list.</summary>
        public const string FilterListItemNone = "<None>";
    }
}
