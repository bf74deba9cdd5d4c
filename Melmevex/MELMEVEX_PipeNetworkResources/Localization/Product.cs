/*
 * Compile-time constants: any assembly that uses them copies the values in when it is built, so
 * changing one means rebuilding those assemblies.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Product names and their licence feature codes.</summary>
    public static class Product
    {
        public const string PipeNetworkTools = "Pipe Network Tools";
        public const string NetworkQuantitiesLabel = "Network Quantities Label";
        public const string NetworkQuantitiesLabelFlexCode = "PNQL";
    }
}
