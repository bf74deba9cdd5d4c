using System.Reflection;
using System.Resources;

namespace Melmevex_AutoCadRibbonCore.Objects
{
    /// <summary>The resources (ribbon images) of a product and the assembly that holds them.</summary>
    public class ResourceManagerContext
    {
        public ResourceManagerContext(ResourceManager resourceManager, Assembly assembly)
        {
            ResourceManager = resourceManager;
            Assembly = assembly;
        }

        public ResourceManager ResourceManager { get; }

        public Assembly Assembly { get; }
    }
}
