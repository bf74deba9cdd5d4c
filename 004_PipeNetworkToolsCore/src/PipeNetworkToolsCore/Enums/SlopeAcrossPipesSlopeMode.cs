namespace PipeNetworkToolsCore.Enums
{
    /// <summary>
    /// The modes to apply a slope across pipes
    /// </summary>
    public enum SlopeAcrossPipesSlopeMode
    {
        /// <summary>
        /// Explicit values; keep them fixed wherever they are stored.
        /// </summary>
        Slope = 0,
        Elevations = 1,
    }
}
