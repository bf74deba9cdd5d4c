// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): an infinite plane.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public class Plane : Entity3d
    {
        /// <summary>The plane through three points; its normal follows the right-hand rule p1 -> p2 -> p3.</summary>
        public Plane(Point3d p1, Point3d p2, Point3d p3)
        {
            Vector3d n = p1.GetVectorTo(p2).CrossProduct(p1.GetVectorTo(p3));
            if (n.Length <= Tolerance.Global.EqualVector)
            {
                throw new ArgumentException("The three points are on one line.");
            }
            Normal = n.GetNormal();
        }

        public Vector3d Normal { get; }
    }
}
