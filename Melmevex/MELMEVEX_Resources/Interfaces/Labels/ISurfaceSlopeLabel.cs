/*
 * Declares an interface with no members; implementing it requires no code.
 */
namespace MELMEVEX_Resources.Interfaces.Labels
{
    public interface ISurfaceSlopeLabel
    {
    }
}
