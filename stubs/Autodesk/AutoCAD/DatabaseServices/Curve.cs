// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): curves. A curve is a chain of line
// and arc segments (CurveSegment); its parameter runs linearly over each segment, from ParamStart(i) by
// ParamScale(i) (by default segment i spans [i, i+1], as polylines do; lines use length, arcs angles).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A line segment A-B, or an arc about C of radius R from angle A0 by Sweep (signed) in the plane (X, Y).</summary>
    internal struct CurveSegment
    {
        internal const double Tol = 1e-7;

        public bool IsArc;
        public Point3d A, B, C;
        public double R, A0, Sweep;
        public Vector3d X, Y, N;

        public static CurveSegment Line(Point3d a, Point3d b) => new CurveSegment { A = a, B = b };

        public static CurveSegment Arc(Point3d c, double r, double a0, double sweep, Vector3d normal)
        {
            Vector3d x = OcsXAxis(normal);
            return new CurveSegment { IsArc = true, C = c, R = r, A0 = a0, Sweep = sweep, N = normal.GetNormal(), X = x, Y = normal.GetNormal().CrossProduct(x) };
        }

        /// <summary>The x axis of the object coordinate system of a normal (the DXF arbitrary axis rule).</summary>
        public static Vector3d OcsXAxis(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            Vector3d ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Vector3d.YAxis.CrossProduct(n) : Vector3d.ZAxis.CrossProduct(n);
            return ax.GetNormal();
        }

        public double Length => IsArc ? R * Math.Abs(Sweep) : A.DistanceTo(B);
        public Point3d Start => At(0);
        public Point3d End => At(1);

        public Point3d At(double t)
        {
            if (!IsArc)
                return A + (B - A) * t;
            double a = A0 + t * Sweep;
            return C + X * (R * Math.Cos(a)) + Y * (R * Math.Sin(a));
        }

        /// <summary>Derivative of the point by t.</summary>
        public Vector3d Deriv(double t)
        {
            if (!IsArc)
                return B - A;
            double a = A0 + t * Sweep;
            return (X * (-R * Math.Sin(a)) + Y * (R * Math.Cos(a))) * Sweep;
        }

        /// <summary>t of the point of the segment (or its extension) nearest p.</summary>
        public double Closest(Point3d p, bool extendStart, bool extendEnd)
        {
            if (!IsArc)
            {
                Vector3d d = B - A;
                double len2 = d.DotProduct(d);
                double t = len2 == 0 ? 0 : (p - A).DotProduct(d) / len2;
                if (!extendStart && t < 0)
                    t = 0;
                if (!extendEnd && t > 1)
                    t = 1;
                return t;
            }
            double rel = RelAngle(p);
            if (rel <= Math.Abs(Sweep) + 1e-12 || extendStart || extendEnd)
                return rel / Math.Abs(Sweep);
            return p.DistanceTo(At(0)) <= p.DistanceTo(At(1)) ? 0 : 1;
        }

        /// <summary>Angle of p about the centre, measured from A0 in the sweep's direction, in [0, 2 pi).</summary>
        public double RelAngle(Point3d p)
        {
            Vector3d v = p - C;
            double ang = Math.Atan2(v.DotProduct(Y), v.DotProduct(X));
            double rel = (ang - A0) * Math.Sign(Sweep == 0 ? 1 : Sweep);
            rel %= 2 * Math.PI;
            return rel < 0 ? rel + 2 * Math.PI : rel;
        }

        /// <summary>Points bounding the segment: ends, and the arc's extreme points along the world axes.</summary>
        public IEnumerable<Point3d> BoundPoints()
        {
            yield return Start;
            yield return End;
            if (IsArc)
            {
                foreach (Vector3d axis in new[] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis })
                {
                    double ang = Math.Atan2(Y.DotProduct(axis), X.DotProduct(axis));
                    foreach (double a in new[] { ang, ang + Math.PI })
                    {
                        Point3d p = C + X * (R * Math.Cos(a)) + Y * (R * Math.Sin(a));
                        if (RelAngle(p) <= Math.Abs(Sweep))
                            yield return p;
                    }
                }
            }
        }

        private bool OnSegment(Point3d p, bool extend)
        {
            if (extend)
                return true;
            if (!IsArc)
            {
                double len = Length;
                double t = len == 0 ? 0 : (p - A).DotProduct(B - A) / (len * len);
                return t >= -Tol / Math.Max(len, 1) && t <= 1 + Tol / Math.Max(len, 1);
            }
            double rel = RelAngle(p);
            double tolAng = Tol / Math.Max(R, 1e-12);
            return rel <= Math.Abs(Sweep) + tolAng || rel >= 2 * Math.PI - tolAng;
        }

        /// <summary>Points where two segments meet in space; ext* treats a segment as its whole line or circle.</summary>
        public static List<Point3d> Intersections(CurveSegment a, bool extA, CurveSegment b, bool extB)
        {
            List<Point3d> cand;
            if (!a.IsArc && !b.IsArc)
                cand = LineLine(a, b);
            else if (!a.IsArc)
                cand = LineCircle(a, b);
            else if (!b.IsArc)
                cand = LineCircle(b, a);
            else
                cand = CircleCircle(a, b);
            return cand.Where(p => a.OnSegment(p, extA) && b.OnSegment(p, extB)).ToList();
        }

        private static List<Point3d> LineLine(CurveSegment a, CurveSegment b)
        {
            Vector3d d1 = a.B - a.A, d2 = b.B - b.A, w = a.A - b.A;
            double aa = d1.DotProduct(d1), bb = d1.DotProduct(d2), cc = d2.DotProduct(d2), dd = d1.DotProduct(w), ee = d2.DotProduct(w);
            double den = aa * cc - bb * bb;
            if (aa == 0 || cc == 0 || den <= 1e-14 * aa * cc)
                return new List<Point3d>();
            double s = (bb * ee - cc * dd) / den, t = (aa * ee - bb * dd) / den;
            Point3d p1 = a.A + d1 * s, p2 = b.A + d2 * t;
            return p1.DistanceTo(p2) <= Tol ? new List<Point3d> { p1 + (p2 - p1) * 0.5 } : new List<Point3d>();
        }

        private static List<Point3d> LineCircle(CurveSegment line, CurveSegment arc)
        {
            List<Point3d> res = new List<Point3d>();
            Vector3d d = line.B - line.A;
            if (d.Length == 0)
                return res;
            double dn = d.DotProduct(arc.N);
            double dist0 = (line.A - arc.C).DotProduct(arc.N);
            if (Math.Abs(dn) <= 1e-12 * d.Length)
            {
                if (Math.Abs(dist0) > Tol)
                    return res;
                // in the circle's plane: |A + s d - C| = R
                Vector3d f = line.A - arc.C;
                double qa = d.DotProduct(d), qb = 2 * f.DotProduct(d), qc = f.DotProduct(f) - arc.R * arc.R;
                double disc = qb * qb - 4 * qa * qc;
                if (disc < 0)
                {
                    double s0 = -qb / (2 * qa);
                    Point3d p0 = line.A + d * s0;
                    if (Math.Abs(p0.DistanceTo(arc.C) - arc.R) <= Tol)
                        res.Add(p0);
                    return res;
                }
                double sq = Math.Sqrt(disc);
                res.Add(line.A + d * ((-qb - sq) / (2 * qa)));
                if (sq > 0)
                    res.Add(line.A + d * ((-qb + sq) / (2 * qa)));
                return res;
            }
            Point3d p = line.A + d * (-dist0 / dn);
            if (Math.Abs(p.DistanceTo(arc.C) - arc.R) <= Tol)
                res.Add(p);
            return res;
        }

        private static List<Point3d> CircleCircle(CurveSegment a, CurveSegment b)
        {
            List<Point3d> res = new List<Point3d>();
            if (a.N.CrossProduct(b.N).Length <= 1e-12)
            {
                if (Math.Abs((b.C - a.C).DotProduct(a.N)) > Tol)
                    return res;
                Vector3d v = b.C - a.C;
                double d = v.Length;
                if (d == 0 || d > a.R + b.R + Tol || d < Math.Abs(a.R - b.R) - Tol)
                    return res;
                double x = (d * d + a.R * a.R - b.R * b.R) / (2 * d);
                double h2 = a.R * a.R - x * x;
                double h = h2 > 0 ? Math.Sqrt(h2) : 0;
                Vector3d u = v / d, perp = a.N.CrossProduct(u);
                res.Add(a.C + u * x + perp * h);
                if (h > 0)
                    res.Add(a.C + u * x - perp * h);
                return res;
            }
            // planes cross in a line: meet it with circle a, keep points on circle b
            Vector3d dir = a.N.CrossProduct(b.N);
            double da = a.N.DotProduct(a.C.GetAsVector()), db = b.N.DotProduct(b.C.GetAsVector());
            double n12 = a.N.DotProduct(b.N), det = 1 - n12 * n12;
            Point3d p0 = Point3d.Origin + (a.N * ((da - db * n12) / det) + b.N * ((db - da * n12) / det));
            foreach (Point3d p in LineCircle(Line(p0, p0 + dir), a))
                if (Math.Abs(p.DistanceTo(b.C) - b.R) <= Tol)
                    res.Add(p);
            return res;
        }
    }

    public abstract class Curve : Entity
    {
        /// <summary>Parameter at the start of segment i.</summary>
        internal virtual double ParamStart(int i) => i;

        /// <summary>Parameter change over segment i.</summary>
        internal virtual double ParamScale(int i) => 1;

        internal override bool CanExtend => Segments().Count == 1;

        private List<CurveSegment> Segs()
        {
            List<CurveSegment> s = Segments();
            if (s.Count == 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.DegenerateGeometry, "eDegenerateGeometry");
            return s;
        }

        private static System.Exception Invalid() => new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");

        public virtual Point3d StartPoint
        {
            get => Segs()[0].Start;
            set => throw new NotSupportedException(GetType().Name + ".StartPoint cannot be set here");
        }

        public virtual Point3d EndPoint
        {
            get => Segs().Last().End;
            set => throw new NotSupportedException(GetType().Name + ".EndPoint cannot be set here");
        }

        public virtual double StartParam => ParamStart(0);

        public virtual double EndParam
        {
            get
            {
                int n = Segs().Count;
                return ParamStart(n - 1) + ParamScale(n - 1);
            }
        }

        public virtual bool Closed
        {
            get => Segs()[0].Start.DistanceTo(Segs().Last().End) <= CurveSegment.Tol;
            set => throw new NotSupportedException(GetType().Name + ".Closed cannot be set here");
        }

        /// <summary>Length of the whole curve.</summary>
        internal double CurveLength => Segments().Sum(s => s.Length);

        private void Locate(double param, List<CurveSegment> segs, out int i, out double t)
        {
            double eps = 1e-9 * Math.Max(1, Math.Abs(EndParam - StartParam));
            if (param < StartParam - eps || param > EndParam + eps)
                throw Invalid();
            i = 0;
            while (i < segs.Count - 1 && param > ParamStart(i) + ParamScale(i))
                i++;
            t = Math.Max(0, Math.Min(1, (param - ParamStart(i)) / ParamScale(i)));
        }

        public virtual Point3d GetPointAtParameter(double value)
        {
            List<CurveSegment> segs = Segs();
            Locate(value, segs, out int i, out double t);
            return segs[i].At(t);
        }

        public virtual double GetParameterAtPoint(Point3d point)
        {
            Nearest(point, false, out int i, out double t, out Point3d p);
            if (p.DistanceTo(point) > CurveSegment.Tol * Math.Max(1, CurveLength * 1e-3))
                throw Invalid();
            return ParamStart(i) + t * ParamScale(i);
        }

        public virtual double GetParameterAtDistance(double dist)
        {
            List<CurveSegment> segs = Segs();
            double total = segs.Sum(s => s.Length);
            if (dist < -CurveSegment.Tol || dist > total + CurveSegment.Tol)
                throw Invalid();
            for (int i = 0; i < segs.Count; i++)
            {
                double len = segs[i].Length;
                if (dist <= len || i == segs.Count - 1)
                    return ParamStart(i) + (len == 0 ? 0 : Math.Max(0, Math.Min(1, dist / len))) * ParamScale(i);
                dist -= len;
            }
            return EndParam;
        }

        public virtual Point3d GetPointAtDist(double value) => GetPointAtParameter(GetParameterAtDistance(value));

        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Nearest(givenPoint, extend, out int i, out double t, out Point3d p);
            return p;
        }

        private void Nearest(Point3d p, bool extend, out int index, out double t, out Point3d point)
        {
            List<CurveSegment> segs = Segs();
            bool single = segs.Count == 1;
            index = 0;
            t = 0;
            point = segs[0].Start;
            double best = double.MaxValue;
            for (int i = 0; i < segs.Count; i++)
            {
                bool extStart = extend && (single || (i == 0 && !segs[i].IsArc));
                bool extEnd = extend && (single || (i == segs.Count - 1 && !segs[i].IsArc));
                double ti = segs[i].Closest(p, extStart, extEnd);
                Point3d q = segs[i].At(ti);
                double d = q.DistanceTo(p);
                if (d < best - 1e-12)
                {
                    best = d;
                    index = i;
                    t = ti;
                    point = q;
                }
            }
        }

        public virtual Vector3d GetFirstDerivative(double value)
        {
            List<CurveSegment> segs = Segs();
            Locate(value, segs, out int i, out double t);
            return segs[i].Deriv(t) / ParamScale(i);
        }

        public virtual Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));

        /// <summary>
        /// Every curve type in this stub except Polyline throws here, so lines, arcs and circles
        /// cannot be offset. In AutoCAD those types return their offset curves.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) =>
            throw new NotSupportedException(GetType().Name + " has no offset here");
    }
}
