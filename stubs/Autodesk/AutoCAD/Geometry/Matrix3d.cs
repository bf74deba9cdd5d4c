// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 4x4 affine transformation.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        // Row-major 4x4; null (the default value) stands for the identity.
        private readonly double[] m;

        private Matrix3d(double[] data)
        {
            m = data;
        }

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double s, Point3d center) =>
            new Matrix3d(new double[] { s, 0, 0, center.X * (1 - s), 0, s, 0, center.Y * (1 - s), 0, 0, s, center.Z * (1 - s), 0, 0, 0, 1 });

        /// <summary>Rotation by an angle (counter-clockwise seen from the axis tip) about an axis through a point.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] d =
            {
                t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
                0, 0, 0, 1
            };
            // Rotate about the origin, then move the centre back onto itself.
            var r = new Matrix3d(d);
            Vector3d shift = center - r.Apply(center);
            d[3] = shift.X;
            d[7] = shift.Y;
            d[11] = shift.Z;
            return r;
        }

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting.
            double[] a = Data, inv = Identity.Data;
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
                    double f = a[r * 4 + col];
                    if (r == col || f == 0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        a[r * 4 + k] -= f * a[col * 4 + k];
                        inv[r * 4 + k] -= f * inv[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.Data, y = b.Data, r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
                    }
                }
            }
            return new Matrix3d(r);
        }

        private double[] Data => m == null ? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } : (double[])m.Clone();

        private static void Swap(double[] d, int i, int j)
        {
            double t = d[i];
            d[i] = d[j];
            d[j] = t;
        }

        internal Point3d Apply(Point3d p)
        {
            if (m == null)
            {
                return p;
            }
            double w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return new Point3d(
                (m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3]) / w,
                (m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7]) / w,
                (m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]) / w);
        }

        internal Vector3d Apply(Vector3d v)
        {
            if (m == null)
            {
                return v;
            }
            return new Vector3d(
                m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }
    }
}
