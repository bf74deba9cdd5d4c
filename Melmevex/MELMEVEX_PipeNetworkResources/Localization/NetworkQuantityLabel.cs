namespace MELMEVEX_PipeNetworkResources.Localization
{
    public static class NetworkQuantityLabel
    {
        /// <summary>{0}: the kind of object placed (text or table).</summary>
        public const string CommandGetInsertionPointLocation = "Pick the insertion point of the quantities {0}: ";
    }
}
