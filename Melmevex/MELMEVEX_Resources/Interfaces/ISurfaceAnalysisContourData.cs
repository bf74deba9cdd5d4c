/*
 * Declares an interface with no members; implementing it requires no code.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface ISurfaceAnalysisContourData
    {
    }
}
