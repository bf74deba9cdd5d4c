/*
 * Holds two constant list texts: structure bottom or structure sump.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    public static class ListStrings
    {
        public const string MeasureStructureToBottom = "Structure bottom";
        public const string MeasureStructureToSump = "Structure sump";
    }
}
