using System.Collections.Generic;

namespace MELMEVEX_Resources.Interfaces.Styles
{
    /// <summary>A style with a parent style and child styles.</summary>
    public interface INestableStyle : IStyle
    {
        IStyle Parent { get; }
        List<IStyle> Children { get; }
    }
}
