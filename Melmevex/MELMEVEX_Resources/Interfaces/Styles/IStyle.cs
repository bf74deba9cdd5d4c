/*
 * Declares the read-only ID and settable Name that the style interfaces extend.
 */
namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface IStyle
    {
        long ID { get; }
        string Name { get; set; }
    }
}
