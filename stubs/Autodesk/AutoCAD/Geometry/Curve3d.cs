// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): 3D curves. Parameters run from 0 at
// the start point to 1 at the end point.
namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Curve3d : Entity3d
    {
        public abstract Point3d StartPoint { get; }
        public abstract Point3d EndPoint { get; }

        public abstract Point3d EvaluatePoint(double parameter);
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
        public double Length => start.DistanceTo(end);

        public override Point3d EvaluatePoint(double parameter) => start + start.GetVectorTo(end) * parameter;
    }
}
