/*
 * Empty interface; unlike ISurfaceStyle, it does not extend IStyle.
 */
namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface ISurfaceDisplayStyle
    {
    }
}
