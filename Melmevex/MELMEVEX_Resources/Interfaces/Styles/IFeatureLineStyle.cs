/*
 * Adds no members to IStyle, so it only marks a style's kind.
 */
namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface IFeatureLineStyle : IStyle
    {
    }
}
