// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): 3D curves.
namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Curve3d : Entity3d
    {
        public abstract Point3d StartPoint { get; }
        public abstract Point3d EndPoint { get; }
    }

    public class LineSegment3d : Curve3d
    {
        private readonly Point3d start, end;

        public LineSegment3d(Point3d startPoint, Point3d endPoint)
        {
            start = startPoint;
            end = endPoint;
        }

        public override Point3d StartPoint => start;
        public override Point3d EndPoint => end;
    }
}
