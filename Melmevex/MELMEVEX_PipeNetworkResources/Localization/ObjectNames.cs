/*
 * Holds display texts for one-point and two-point slope labels.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    public static class ObjectNames
    {
        public const string SlopeLabelOnePoint = "One Point";
        public const string SlopeLabelTwoPoint = "Two Point";
    }
}
