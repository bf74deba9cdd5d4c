/*
 * Wraps a single triangle of a Civil 3D TIN surface and answers plan-view geometry questions about
 * it: its longest edge, a centre point, the horizontal direction of its normal, where a line
 * crosses its outline, and which triangle lies across a given edge. The intersection and neighbour
 * queries run inside a transaction on the active drawing, building temporary polyline and line
 * entities in model space so that AutoCAD's intersection and point-on-curve tests can be used.
 * Walking across a surface follows from chaining these: find the exit point along a line, then
 * step to the triangle on the far side of the edge containing that point.
 */
using System.Collections.Generic;
using System.Linq;
using PipeNetworkTools;
using Interfaces = MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// Represents a Surface Triangle used to represent a TIN.
    /// </summary>
    public class SurfaceTriangle : Interfaces.ISurfaceTriangle
    {
        /// <summary>
        /// Wrapped surface triangle; it may be null, which the two properties handle but the
        /// methods do not.
        /// </summary>
        private Autodesk.Civil.DatabaseServices.TinSurfaceTriangle _civilTriangle;

        /// <summary>
        /// Longest of the three edges, measured in 3D, so vertical relief counts; for edges of 3, 4
        /// and 5 it returns 5. It returns NaN when no triangle is wrapped.
        /// </summary>
        public System.Double MaximumLength
        {
            get
            {
                System.Double retVal = double.NaN;
                if (_civilTriangle != null)
                {
                    //Get First Line Length
                    var points = _civilTriangle.Edge1.Vertex1.Location;
                    var points2 = _civilTriangle.Edge1.Vertex2.Location;
                    var line1Length = points.DistanceTo(points2);

                    //Get Second Line Length
                    var points3 = _civilTriangle.Edge2.Vertex1.Location;
                    var points4 = _civilTriangle.Edge2.Vertex2.Location;
                    var line2Length = points3.DistanceTo(points4);

                    //Get Third Line Length
                    var points5 = _civilTriangle.Edge3.Vertex1.Location;
                    var points6 = _civilTriangle.Edge3.Vertex2.Location;
                    var line3Length = points5.DistanceTo(points6);


                    retVal = new[] { line1Length, line2Length, line3Length }.Max();
                }
                return retVal;
            }
        }
        public Interfaces.IPoint CenterPoint
        {
            get
            {
                // The origin is returned when no triangle is wrapped.
                Interfaces.IPoint retVal = new Point(Autodesk.AutoCAD.Geometry.Point2d.Origin);
                if (_civilTriangle != null)
                {
                    //Get Centroid point
                    var point1 = _civilTriangle.Vertex1.Location;
                    var point2 = _civilTriangle.Vertex2.Location;
                    var point3 = _civilTriangle.Vertex3.Location;
                    // The plane is built through the three vertices only to read its unit normal.
                    var normal = new Autodesk.AutoCAD.Geometry.Plane(point1, point2, point3).Normal;

                    // Compute the center point
                    var sample = new Autodesk.AutoCAD.Geometry.Point3d(
                        (point1.X + point2.X + point3.X) / 3,
                        (point1.Y + point2.Y + point3.Y) / 3,
                        (point1.Z + point2.Z + point3.Z) / 3
                    );

                    sample.Add(normal);

                    retVal = new Point(sample);
                }
                return retVal;
            }
        }

        /// <summary>
        /// The triangle is stored as given, with no check for null.
        /// </summary>
        public SurfaceTriangle(Autodesk.Civil.DatabaseServices.TinSurfaceTriangle civilTriangle)
        {
            _civilTriangle = civilTriangle;
        }
        /// <summary>
        /// Returns the plan angle, measured from the X axis, of the normal's horizontal component:
        /// the centroid and the centroid shifted by the normal are dropped to XY and the vector
        /// between them is measured. For a normal of (0.6, 0, 0.8) this gives 0 when up is true and
        /// pi when up is false, because the reversed vector points the opposite way. It throws if
        /// no triangle is wrapped.
        /// </summary>
        public System.Double GetSlopeAngle(System.Boolean up)
        {
            //Get Centroid point
            var point1 = _civilTriangle.Vertex1.Location;
            var point2 = _civilTriangle.Vertex2.Location;
            var point3 = _civilTriangle.Vertex3.Location;
            var normal = new Autodesk.AutoCAD.Geometry.Plane(point1, point2, point3).Normal;

            // Compute the center point
            var sample = new Autodesk.AutoCAD.Geometry.Point3d(
                (point1.X + point2.X + point3.X) / 3,
                (point1.Y + point2.Y + point3.Y) / 3,
                (point1.Z + point2.Z + point3.Z) / 3
            );

            var slopePoint = sample.Add(normal);

            var point2d1 = new Autodesk.AutoCAD.Geometry.Point2d(sample.X, sample.Y);
            var point2d2 = new Autodesk.AutoCAD.Geometry.Point2d(slopePoint.X, slopePoint.Y);

            var vector = point2d1.GetVectorTo(point2d2);

            if (!up)
            {
                vector = point2d2.GetVectorTo(point2d1);
            }

            return vector.Angle;
        }

        /// <summary>
        /// Both arguments must be the concrete Point type, because they are cast to it. The
        /// triangle and the line are flattened to Z = 0, so the crossing is found in plan.
        /// </summary>
        public Interfaces.IPoint GetIntersectionAlongLine(Interfaces.IPoint point1, Interfaces.IPoint point2)
        {
            // The origin is returned when the flattened line never meets the triangle outline.
            Interfaces.IPoint retVal = new Point(Autodesk.AutoCAD.Geometry.Point2d.Origin);
            var db = Classes.AutoCAD.Active.Database;
            Classes.AutoCAD.UsingTransactionAbort(db, tr =>
            {
                //Get Vertex Points from triangle
                var points = new List<Interfaces.IPoint>
            {
                new Point(_civilTriangle.Vertex1.Location),
                new Point(_civilTriangle.Vertex2.Location),
                new Point(_civilTriangle.Vertex3.Location),

            };
                //Get ModelSpace
                var modelSpace = Classes.AutoCAD.ModelSpace(db, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);

                //Create Polyline3d from existing points
                var centerLine = new Autodesk.AutoCAD.DatabaseServices.Polyline3d();
                centerLine.SetDatabaseDefaults();
                modelSpace.AppendEntity(centerLine);
                tr.AddNewlyCreatedDBObject(centerLine, true);


                // Each Point here is a fresh wrapper around a vertex location, so zeroing Z does
                // not touch the surface data.
                foreach (Point point in points)
                {
                    point.Z = 0;
                    var vertex = new Autodesk.AutoCAD.DatabaseServices.PolylineVertex3d(point.AsPoint3d);
                    centerLine.AppendVertex(vertex);
                    tr.AddNewlyCreatedDBObject(vertex, true);
                }

                //Close the polyline
                centerLine.Closed = true;

                //Create Line From Two Points
                var tmp1 = point1.Z;
                var tmp2 = point2.Z;
                point1.Z = 0;
                point2.Z = 0;
                var line = new Autodesk.AutoCAD.DatabaseServices.Line(((Point)point1).AsPoint3d, ((Point)point2).AsPoint3d);
                point1.Z = tmp1;
                point2.Z = tmp2;
                line.SetDatabaseDefaults();
                modelSpace.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);

                //Get intersection between Polyline3d and Line
                var collection = new Autodesk.AutoCAD.Geometry.Point3dCollection();
                // ExtendBoth lets the line act as an infinite ray in both directions, so a segment
                // that stops short of the triangle still reports crossings.
                line.IntersectWith(centerLine, Autodesk.AutoCAD.DatabaseServices.Intersect.ExtendBoth, collection, 0, 0);
                if (collection.Count == 1)
                {
                    retVal = new Point(collection[0]);
                }
                else if (collection.Count > 1)
                {
                    //Get direction of intersection
                    var angle1 = GenMath.AngleFromXAxis(point1, point2);
                    var angle2 = GenMath.AngleFromXAxis(point1, new Point(collection[0]));
                    var angle3 = GenMath.AngleFromXAxis(point1, new Point(collection[1]));

                    var tmp = System.Math.Abs(angle2 - angle1);
                    var tmp3 = System.Math.Abs(angle3 - angle1);
                    if (tmp < tmp3)
                    {
                        retVal = new Point(collection[0]);
                    }
                    else
                    {
                        retVal = new Point(collection[1]);
                    }
                }
            });
            return retVal;
        }

        /// <summary>
        /// Returns the triangle on the far side of the first edge, in edge order, that the point
        /// lies on. A point on a vertex therefore resolves to the lower-numbered edge. The result
        /// is null when the point is on no edge, and it can wrap a null triangle at the surface
        /// boundary. The point must be the concrete Point type.
        /// </summary>
        public Interfaces.ISurfaceTriangle GetNeighboringTriangle(Interfaces.IPoint point)
        {

            Interfaces.ISurfaceTriangle retVal = null;
            var db = Classes.AutoCAD.Active.Database;
            Classes.AutoCAD.UsingTransactionAbort(db, tr =>
            {
                //Get ModelSpace
                var modelSpace = Classes.AutoCAD.ModelSpace(db, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);

                //Create Line from edge 1
                var edge1 = new Autodesk.AutoCAD.DatabaseServices.Line(_civilTriangle.Edge1.Vertex1.Location, _civilTriangle.Edge1.Vertex2.Location);
                edge1.SetDatabaseDefaults();
                modelSpace.AppendEntity(edge1);
                tr.AddNewlyCreatedDBObject(edge1, true);

                //Create Line from edge 2
                var edge2 = new Autodesk.AutoCAD.DatabaseServices.Line(_civilTriangle.Edge2.Vertex1.Location, _civilTriangle.Edge2.Vertex2.Location);
                edge2.SetDatabaseDefaults();
                modelSpace.AppendEntity(edge2);
                tr.AddNewlyCreatedDBObject(edge2, true);

                //Create Line from edge 3
                var edge3 = new Autodesk.AutoCAD.DatabaseServices.Line(_civilTriangle.Edge3.Vertex1.Location, _civilTriangle.Edge3.Vertex2.Location);
                edge3.SetDatabaseDefaults();
                modelSpace.AppendEntity(edge3);
                tr.AddNewlyCreatedDBObject(edge3, true);

                //Check if passed in point is on line 1
                if (edge1 is Autodesk.AutoCAD.DatabaseServices.Curve && PipeNetworkTools.GenMath.IsPointOnCurve(edge1, ((Point)point).AsPoint3d))
                {
                    retVal = new SurfaceTriangle(OtherTriangle(_civilTriangle.Edge1));
                }
                //Check if passed in point is on line 2
                else if (edge2 is Autodesk.AutoCAD.DatabaseServices.Curve && PipeNetworkTools.GenMath.IsPointOnCurve(edge2, ((Point)point).AsPoint3d))
                {
                    retVal = new SurfaceTriangle(OtherTriangle(_civilTriangle.Edge2));
                }
                //Check if passed in point is on line 3
                else if (edge3 is Autodesk.AutoCAD.DatabaseServices.Curve && PipeNetworkTools.GenMath.IsPointOnCurve(edge3, ((Point)point).AsPoint3d))
                {
                    retVal = new SurfaceTriangle(OtherTriangle(_civilTriangle.Edge3));
                }
            });
            return retVal;
        }

        /// <summary>
        /// An edge knows both triangles it borders, but not which of them is this one. If Triangle2
        /// has the same three vertex locations as this triangle, it is this triangle and Triangle1
        /// is returned instead; otherwise Triangle2 is the neighbour.
        /// </summary>
        private Autodesk.Civil.DatabaseServices.TinSurfaceTriangle OtherTriangle(Autodesk.Civil.DatabaseServices.TinSurfaceEdge edge)
        {
            var other = edge.Triangle2;
            // A missing Triangle2 is returned as null, which callers receive when the edge lies on
            // the surface boundary.
            if (other == null)
            {
                return other;
            }
            var own = new[] { _civilTriangle.Vertex1.Location, _civilTriangle.Vertex2.Location, _civilTriangle.Vertex3.Location };
            var candidate = new[] { other.Vertex1.Location, other.Vertex2.Location, other.Vertex3.Location };
            return candidate.All(p => own.Contains(p)) ? edge.Triangle1 : other;
        }
    }
}
