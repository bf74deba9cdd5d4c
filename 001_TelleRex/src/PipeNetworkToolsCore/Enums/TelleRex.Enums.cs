/*
 * Option sets for low-part system mode, object display view, and how slope across pipes is set.
 */
namespace PipeNetworkToolsCore.Enums
{
    public enum LowPartSystemMode
    {
        Normal,
        ServiceConnections
    }

    public enum ObjectDisplayView
    {
        Plan,
        Model,
        Profile,
        Section
    }

    public enum SlopeAcrossPipesSlopeMode
    {
        Slope,
        Elevations
    }
}
