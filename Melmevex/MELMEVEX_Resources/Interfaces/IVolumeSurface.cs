/*
 * Adds nothing to ISurface, so it exposes the same ObjectId and elevation query.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface IVolumeSurface : ISurface
    {
    }
}
