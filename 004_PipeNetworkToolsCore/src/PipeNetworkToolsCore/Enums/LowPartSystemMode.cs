namespace PipeNetworkToolsCore.Enums
{
    /// <summary>
    /// The modes for the low part system
    /// </summary>
    public enum LowPartSystemMode
    {
        /// <summary>
        /// Numeric values are explicit; changing them alters any stored values.
        /// </summary>
        Normal = 0,
        ServiceConnections = 1,
    }
}
