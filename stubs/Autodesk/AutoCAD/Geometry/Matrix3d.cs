// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 3D transformation. The only one the
// code meets is the user coordinate system, which is the world system here, so only the identity is made.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        public static Matrix3d Identity => default(Matrix3d);

        /// <summary>The identity is its own inverse.</summary>
        public Matrix3d Inverse() => this;

        internal Point3d Apply(Point3d p) => p;
    }
}
