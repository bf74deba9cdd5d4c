namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// The kinds of events
    /// </summary>
    public enum EventMods
    {
        /// <summary>
        /// Explicit values; keep them fixed wherever they are stored.
        /// </summary>
        Saved = 0,
        Added = 1,
        Removed = 2,
        Closed = 3,
    }
}
