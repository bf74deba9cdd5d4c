using MELMEVEX_Resources.Enums;

namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface ISurfaceStyle : IStyle
    {
        /// <summary>The display style of a component (a SurfaceDisplayStyleType value) in a view.</summary>
        object GetDisplayStyle(int displayStyleType, ObjectDisplayView objectDisplayView);
    }
}
