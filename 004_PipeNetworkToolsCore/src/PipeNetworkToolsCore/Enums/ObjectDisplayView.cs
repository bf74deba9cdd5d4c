namespace PipeNetworkToolsCore.Enums
{
    /// <summary>
    /// The views an object can be displayed in
    /// </summary>
    public enum ObjectDisplayView
    {
        /// <summary>
        /// Explicit values; keep them fixed wherever they are stored.
        /// </summary>
        Plan = 0,
        Model = 1,
        Profile = 2,
        Section = 3,
    }
}
