/*
 * Wraps one resource manager so ribbon code can pass a product's resources as one object, which
 * RibbonImageProvider reads images from.
 */
using System.Reflection;
using System.Resources;

namespace Melmevex_AutoCadRibbonCore.Objects
{
    /// <summary>The resources (ribbon images) of a product.</summary>
    public class ResourceManagerContext
    {
        public ResourceManagerContext(ResourceManager resourceManager, Assembly assembly)
        {
            ResourceManager = resourceManager;
        }

        public ResourceManager ResourceManager { get; }
    }
}
