/*
 * Exposes settable X, Y and Z coordinates, a 3D flag, and conversion to an AutoCAD Point3d.
 */
namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>A point in the drawing.</summary>
    public interface IPoint
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        bool Is3d { get; }
        Autodesk.AutoCAD.Geometry.Point3d AsPoint3d { get; }
    }
}
