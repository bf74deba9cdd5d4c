// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 4x4 affine transformation.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        // Row-major 4x4; null (the default value) stands for the identity.
        private readonly double[] m;

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
            {
                throw new ArgumentException("16 values expected", nameof(data));
            }
            m = (double[])data.Clone();
        }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int column] => m == null ? (row == column ? 1 : 0) : m[row * 4 + column];

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double s, Point3d center) =>
            new Matrix3d(new double[] { s, 0, 0, center.X * (1 - s), 0, s, 0, center.Y * (1 - s), 0, 0, s, center.Z * (1 - s), 0, 0, 0, 1 });

        /// <summary>Rotation by an angle (counter-clockwise seen from the axis tip) about an axis through a point.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r =
            {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c
            };
            var d = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    d[i * 4 + j] = r[i * 3 + j];
                }
                d[i * 4 + 3] = center[i] - (r[i * 3] * center.X + r[i * 3 + 1] * center.Y + r[i * 3 + 2] * center.Z);
            }
            d[15] = 1;
            return new Matrix3d(d);
        }

        /// <summary>Maps coordinates in the given system (origin and axes) to world coordinates.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromX, Vector3d fromY, Vector3d fromZ,
            Point3d toOrigin, Vector3d toX, Vector3d toY, Vector3d toZ) =>
            FromAxes(toOrigin, toX, toY, toZ) * FromAxes(fromOrigin, fromX, fromY, fromZ).Inverse();

        public static Matrix3d PlaneToWorld(Plane plane) => FromAxes(plane.PointOnPlane(Point2d.Origin), plane.UAxis, plane.VAxis, plane.Normal);

        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;

        public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting.
            var a = new double[16];
            var inv = Identity.Data;
            Array.Copy(Data, a, 16);
            for (int col = 0; col < 4; col++)
            {
                int piv = col;
                for (int r = col + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[piv * 4 + col]))
                    {
                        piv = r;
                    }
                }
                if (Math.Abs(a[piv * 4 + col]) < 1e-300)
                {
                    throw new InvalidOperationException("The matrix is singular.");
                }
                for (int k = 0; k < 4; k++)
                {
                    Swap(a, col * 4 + k, piv * 4 + k);
                    Swap(inv, col * 4 + k, piv * 4 + k);
                }
                double p = a[col * 4 + col];
                for (int k = 0; k < 4; k++)
                {
                    a[col * 4 + k] /= p;
                    inv[col * 4 + k] /= p;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col)
                    {
                        continue;
                    }
                    double f = a[r * 4 + col];
                    for (int k = 0; k < 4; k++)
                    {
                        a[r * 4 + k] -= f * a[col * 4 + k];
                        inv[r * 4 + k] -= f * inv[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        private static void Swap(double[] d, int i, int j)
        {
            double t = d[i];
            d[i] = d[j];
            d[j] = t;
        }

        public double[] ToArray() => Data;

        private double[] Data => m == null ? Identity.m : (double[])m.Clone();

        internal Point3d Apply(Point3d p)
        {
            var d = Data;
            double w = d[12] * p.X + d[13] * p.Y + d[14] * p.Z + d[15];
            return new Point3d(
                (d[0] * p.X + d[1] * p.Y + d[2] * p.Z + d[3]) / w,
                (d[4] * p.X + d[5] * p.Y + d[6] * p.Z + d[7]) / w,
                (d[8] * p.X + d[9] * p.Y + d[10] * p.Z + d[11]) / w);
        }

        internal Vector3d Apply(Vector3d v)
        {
            var d = Data;
            return new Vector3d(
                d[0] * v.X + d[1] * v.Y + d[2] * v.Z,
                d[4] * v.X + d[5] * v.Y + d[6] * v.Z,
                d[8] * v.X + d[9] * v.Y + d[10] * v.Z);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.Data, y = b.Data, r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        s += x[i * 4 + k] * y[k * 4 + j];
                    }
                    r[i * 4 + j] = s;
                }
            }
            return new Matrix3d(r);
        }

        public bool IsEqualTo(Matrix3d other)
        {
            double[] x = Data, y = other.Data;
            for (int i = 0; i < 16; i++)
            {
                if (Math.Abs(x[i] - y[i]) > Tolerance.Global.EqualVector)
                {
                    return false;
                }
            }
            return true;
        }

        public bool Equals(Matrix3d other) => IsEqualTo(other);
        public override bool Equals(object obj) => obj is Matrix3d o && Equals(o);
        public override int GetHashCode() => this[0, 3].GetHashCode() ^ this[1, 3].GetHashCode();
        public static bool operator ==(Matrix3d a, Matrix3d b) => a.IsEqualTo(b);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.IsEqualTo(b);
        public override string ToString() => "(" + string.Join(",", Data) + ")";
    }
}
