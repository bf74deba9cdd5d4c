/*
 * Declares an interface with no members, so implementers need add nothing.
 */
namespace MELMEVEX_Resources.Interfaces.Collections
{
    public interface ICollectibleEventArgs
    {
    }
}
