/*
 * Exposes a surface's ObjectId and its elevation at a given point.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface ISurface : ICivilEntity
    {
        Autodesk.AutoCAD.DatabaseServices.ObjectId ObjectId { get; }
        double ElevationAtLocation(IPoint point);
    }
}
