// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): 2D curves (line segments and circular
// arcs) with their intersections. Curve parameters run from 0 at the start point to 1 at the end point,
// so EvaluatePoint(0.5) is the middle of the curve.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Curve2d : Entity2d
    {
        public abstract Point2d StartPoint { get; }
        public abstract Point2d EndPoint { get; }

        public abstract Point2d EvaluatePoint(double parameter);

        /// <summary>The points where this curve and another one meet (none for overlapping curves).</summary>
        public Point2d[] IntersectWith(Curve2d other) => Intersections2d.Intersect(this, false, other, false).ToArray();
    }

    public class LineSegment2d : Curve2d
    {
        private readonly Point2d start, end;

        public LineSegment2d(Point2d startPoint, Point2d endPoint)
        {
            start = startPoint;
            end = endPoint;
        }

        public override Point2d StartPoint => start;
        public override Point2d EndPoint => end;
        public double Length => start.GetDistanceTo(end);

        public override Point2d EvaluatePoint(double parameter) => start + start.GetVectorTo(end) * parameter;
    }

    public class CircularArc2d : Curve2d
    {
        private Point2d start, end;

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
            Vector2d u = startPoint.GetVectorTo(endPoint) / chord;
            // The centre lies on the chord's perpendicular bisector, left of the chord for a counter-clockwise arc.
            double h = radius * Math.Cos(sweep / 2);
            Vector2d left = u.GetPerpendicularVector();
            Point2d mid = startPoint + startPoint.GetVectorTo(endPoint) / 2;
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
            bool clockWise = d < 0;
            double sweep = CcwAngle(center, clockWise ? endPoint : startPoint, clockWise ? startPoint : endPoint);
            Set(center, center.GetDistanceTo(startPoint), startPoint, endPoint, sweep, clockWise);
        }

        public Point2d Center { get; private set; }
        public double Radius { get; private set; }
        public bool IsClockWise { get; private set; }

        /// <summary>Unit vector from the centre to the arc's counter-clockwise first end (the start point of a
        /// counter-clockwise arc, the end point of a clockwise one); the angles are measured counter-clockwise from it.</summary>
        public Vector2d ReferenceVector { get; private set; }
        public double StartAngle => 0;
        public double EndAngle { get; private set; }

        public override Point2d StartPoint => start;
        public override Point2d EndPoint => end;

        public override Point2d EvaluatePoint(double parameter)
        {
            double a = (IsClockWise ? 1 - parameter : parameter) * EndAngle;
            return Center + ReferenceVector.RotateBy(a) * Radius;
        }

        /// <summary>Whether a point on the arc's circle lies within its angular span.</summary>
        internal bool SpansPoint(Point2d p) =>
            CcwAngle(Center, Center + ReferenceVector, p) <= EndAngle + 1e-9 || Center.GetVectorTo(p).GetAngleTo(ReferenceVector) < 1e-9;

        private void Set(Point2d center, double radius, Point2d s, Point2d e, double sweep, bool clockWise)
        {
            Center = center;
            Radius = radius;
            start = s;
            end = e;
            IsClockWise = clockWise;
            EndAngle = sweep;
            ReferenceVector = center.GetVectorTo(clockWise ? e : s).GetNormal();
        }

        private static double CcwAngle(Point2d c, Point2d from, Point2d to)
        {
            double a = c.GetVectorTo(to).Angle - c.GetVectorTo(from).Angle;
            return a < 0 ? a + 2 * Math.PI : a;
        }
    }

    /// <summary>Intersections of line segments and arcs, each either bounded or extended (infinite line, full circle).</summary>
    internal static class Intersections2d
    {
        private const double Eps = 1e-10;

        internal static List<Point2d> Intersect(Curve2d a, bool extendA, Curve2d b, bool extendB)
        {
            var found = new List<Point2d>();
            foreach (Point2d p in Unbounded(a, b))
            {
                if ((extendA || IsOn(a, p)) && (extendB || IsOn(b, p)) && !found.Exists(q => q.GetDistanceTo(p) < Eps))
                {
                    found.Add(p);
                }
            }
            return found;
        }

        private static IEnumerable<Point2d> Unbounded(Curve2d a, Curve2d b)
        {
            var arcA = a as CircularArc2d;
            var arcB = b as CircularArc2d;
            if (arcA == null && arcB == null)
            {
                return LineLine(a.StartPoint, a.EndPoint, b.StartPoint, b.EndPoint);
            }
            if (arcA != null && arcB != null)
            {
                return CircleCircle(arcA.Center, arcA.Radius, arcB.Center, arcB.Radius);
            }
            return arcA != null ? LineCircle(b.StartPoint, b.EndPoint, arcA.Center, arcA.Radius)
                : LineCircle(a.StartPoint, a.EndPoint, arcB.Center, arcB.Radius);
        }

        private static bool IsOn(Curve2d c, Point2d p)
        {
            if (c is CircularArc2d arc)
            {
                return arc.SpansPoint(p);
            }
            Vector2d d = c.StartPoint.GetVectorTo(c.EndPoint);
            double t = d.DotProduct(c.StartPoint.GetVectorTo(p)) / d.DotProduct(d);
            double tol = Eps / Math.Max(d.Length, Eps);
            return t >= -tol && t <= 1 + tol;
        }

        private static IEnumerable<Point2d> LineLine(Point2d p1, Point2d p2, Point2d q1, Point2d q2)
        {
            Vector2d r = p1.GetVectorTo(p2), s = q1.GetVectorTo(q2);
            double den = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(den) < 1e-14 * Math.Max(1, r.Length * s.Length))
            {
                yield break; // parallel or overlapping
            }
            Vector2d w = p1.GetVectorTo(q1);
            double t = (w.X * s.Y - w.Y * s.X) / den;
            yield return p1 + r * t;
        }

        private static IEnumerable<Point2d> LineCircle(Point2d p1, Point2d p2, Point2d c, double radius)
        {
            Vector2d d = p1.GetVectorTo(p2).GetNormal();
            double t0 = d.DotProduct(p1.GetVectorTo(c));
            Point2d foot = p1 + d * t0;
            double dist = foot.GetDistanceTo(c);
            if (dist > radius + Eps)
            {
                yield break;
            }
            double h = Math.Sqrt(Math.Max(0, radius * radius - dist * dist));
            yield return foot - d * h;
            if (h > Eps)
            {
                yield return foot + d * h;
            }
        }

        private static IEnumerable<Point2d> CircleCircle(Point2d c1, double r1, Point2d c2, double r2)
        {
            double d = c1.GetDistanceTo(c2);
            if (d < Eps || d > r1 + r2 + Eps || d < Math.Abs(r1 - r2) - Eps)
            {
                yield break;
            }
            double a = (r1 * r1 - r2 * r2 + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            Vector2d u = c1.GetVectorTo(c2) / d;
            Point2d m = c1 + u * a;
            yield return m + u.GetPerpendicularVector() * h;
            if (h > Eps)
            {
                yield return m - u.GetPerpendicularVector() * h;
            }
        }
    }
}
