// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): 2D curves. Curve parameters run from
// 0 at the start point to 1 at the end point, so EvaluatePoint(0.5) is the middle of the curve (as the
// callers take it).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Curve2d : Entity2d
    {
        public abstract Point2d StartPoint { get; }
        public abstract Point2d EndPoint { get; }

        public abstract Point2d EvaluatePoint(double parameter);
    }

    public class CircularArc2d : Curve2d
    {
        private Point2d start, end;
        private bool clockWise;

        /// <summary>Arc from a start point to an end point with a bulge: the tangent of a quarter of the
        /// included angle, positive counter-clockwise (bulgeFlag false), or the signed arc height (bulgeFlag true).</summary>
        public CircularArc2d(Point2d startPoint, Point2d endPoint, double bulge, bool bulgeFlag)
        {
            double chord = startPoint.GetDistanceTo(endPoint);
            if (chord == 0 || bulge == 0)
            {
                throw new ArgumentException("A zero chord or a zero bulge gives no arc.");
            }
            if (bulgeFlag)
            {
                bulge = 2 * bulge / chord;
            }
            double sweep = 4 * Math.Atan(Math.Abs(bulge));
            double radius = chord / (2 * Math.Sin(sweep / 2));
            // The centre lies on the chord's perpendicular bisector, left of the chord for a counter-clockwise arc.
            double h = radius * Math.Cos(sweep / 2);
            Vector2d left = startPoint.GetVectorTo(endPoint).GetNormal().GetPerpendicularVector();
            Point2d mid = new Point2d((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);
            Set(mid + left * (bulge > 0 ? h : -h), radius, startPoint, endPoint, sweep, bulge < 0);
        }

        /// <summary>Arc from a start point through a second point to an end point.</summary>
        public CircularArc2d(Point2d startPoint, Point2d point, Point2d endPoint)
        {
            double ax = startPoint.X, ay = startPoint.Y, bx = point.X, by = point.Y, cx = endPoint.X, cy = endPoint.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) < 1e-14)
            {
                throw new ArgumentException("The three points are on one line.");
            }
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            var center = new Point2d((a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d,
                (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d);
            // d > 0: the three points turn counter-clockwise.
            bool cw = d < 0;
            double sweep = center.GetVectorTo(cw ? startPoint : endPoint).Angle - center.GetVectorTo(cw ? endPoint : startPoint).Angle;
            Set(center, center.GetDistanceTo(startPoint), startPoint, endPoint, sweep < 0 ? sweep + 2 * Math.PI : sweep, cw);
        }

        public Point2d Center { get; private set; }
        public double Radius { get; private set; }

        /// <summary>Unit vector from the centre to the arc's counter-clockwise first end (the start point of a
        /// counter-clockwise arc, the end point of a clockwise one); the angles are measured counter-clockwise from it.</summary>
        public Vector2d ReferenceVector { get; private set; }
        public double StartAngle => 0;
        public bool IsClockWise => clockWise;
        public double EndAngle { get; private set; }

        public override Point2d StartPoint => start;
        public override Point2d EndPoint => end;

        public override Point2d EvaluatePoint(double parameter)
        {
            double a = (clockWise ? 1 - parameter : parameter) * EndAngle;
            return Center + ReferenceVector.RotateBy(a) * Radius;
        }

        private void Set(Point2d center, double radius, Point2d s, Point2d e, double sweep, bool cw)
        {
            Center = center;
            Radius = radius;
            start = s;
            end = e;
            clockWise = cw;
            EndAngle = sweep;
            ReferenceVector = center.GetVectorTo(cw ? e : s).GetNormal();
        }
    }
}
