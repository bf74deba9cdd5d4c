using System.Collections.Generic;

namespace MELMEVEX_Resources.Interfaces.Collections
{
    /// <summary>A collection of collectibles stored in the drawing.</summary>
    public interface ICollectionBase : IEnumerable<ICollectible>
    {
    }
}
