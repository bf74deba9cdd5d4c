using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Acad = PipeNetworkToolsCore.Classes.AutoCAD;

namespace PipeNetworkTools
{
    /// <summary>
    /// General AutoCAD helpers of the pipe tools: entity creation, layers, highlighting, handles,
    /// styles and plan geometry. Where the core's AutoCAD class already does a job, the call is
    /// passed on to it.
    /// </summary>
    public static class GenACADFunctions
    {
        #region Entities

        /// <summary>Appends an entity, with the database's defaults, to the current space.</summary>
        private static ObjectId Append(Entity ent, Database db = null)
        {
            db ??= Acad.Active.Database;
            ent.SetDatabaseDefaults(db);
            Acad.AddEntityToDrawing(Acad.CurrentSpace(db), ent);
            return ent.ObjectId;
        }

        private static ObjectId AppendIn(Transaction tr, Entity ent, Database db)
        {
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            ent.SetDatabaseDefaults(db);
            ObjectId id = space.AppendEntity(ent);
            tr.AddNewlyCreatedDBObject(ent, true);
            return id;
        }

        public static ObjectId AddLine(Point3d startPoint, Point3d endPoint)
        {
            return Append(new Line(startPoint, endPoint));
        }

        /// <summary>
        /// Arc through three points, lying flat at the first point's elevation. Three points on one
        /// line give a Line from the first to the last point instead.
        /// </summary>
        public static ObjectId AddArcBy3Pts(Point3d startPoint, Point3d midPoint, Point3d endPoint)
        {
            double ax = startPoint.X, ay = startPoint.Y, bx = midPoint.X, by = midPoint.Y, cx = endPoint.X, cy = endPoint.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) < 1e-12)
            {
                return AddLine(startPoint, endPoint);
            }
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            double ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
            double uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
            double radius = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
            double angStart = Math.Atan2(ay - uy, ax - ux);
            double angEnd = Math.Atan2(cy - uy, cx - ux);
            // Arcs run counter-clockwise from start to end angle, so a clockwise pick swaps them.
            bool ccw = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax) > 0;
            var arc = ccw
                ? new Arc(new Point3d(ux, uy, startPoint.Z), radius, angStart, angEnd)
                : new Arc(new Point3d(ux, uy, startPoint.Z), radius, angEnd, angStart);
            return Append(arc);
        }

        /// <summary>
        /// A one-segment polyline with the arc's bulge, at the arc's elevation, added to the drawing.
        /// </summary>
        public static Polyline PolylineFromArc(ObjectId arcId)
        {
            Database db = arcId.Database ?? Acad.Active.Database;
            Transaction top = db.TransactionManager.TopTransaction;
            Transaction own = top == null ? db.TransactionManager.StartTransaction() : null;
            Transaction tr = top ?? own;
            try
            {
                var arc = (Arc)tr.GetObject(arcId, OpenMode.ForRead);
                double sweep = arc.EndAngle - arc.StartAngle;
                if (sweep < 0)
                {
                    sweep += 2 * Math.PI;
                }
                var pl = new Polyline();
                pl.AddVertexAt(0, new Point2d(arc.StartPoint.X, arc.StartPoint.Y), Math.Tan(sweep / 4), 0, 0);
                pl.AddVertexAt(1, new Point2d(arc.EndPoint.X, arc.EndPoint.Y), 0, 0, 0);
                pl.Elevation = arc.Center.Z;
                AppendIn(tr, pl, db);
                pl.Layer = arc.Layer;
                own?.Commit();
                return pl;
            }
            finally
            {
                own?.Dispose();
            }
        }

        /// <summary>
        /// Draws the outline through the points (flat, in plan) offset by the distance and returns
        /// the offset polyline; the outline itself is not kept.
        /// </summary>
        public static ObjectId GetPolyOffset(Database db, Point3dCollection points, double offsetDistance)
        {
            var pl = new Polyline();
            for (int i = 0; i < points.Count; i++)
            {
                pl.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
            }
            ObjectId retVal = ObjectId.Null;
            DBObjectCollection offsets = pl.GetOffsetCurves(offsetDistance);
            foreach (DBObject obj in offsets)
            {
                if (obj is Entity ent && retVal.IsNull)
                {
                    retVal = Append(ent, db);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The point at the given distance from pt, measured square to the polyline. When the
        /// polyline already runs at that distance this is pt's foot on it; when pt lies on the
        /// polyline it moves off to the left of the polyline's direction. The elevation of pt is
        /// kept.
        /// </summary>
        public static Point3d GetPtPerpToPolyAtDistance(Database db, Point3d pt, ObjectId polyId, double offsetDistance)
        {
            Point3d foot = Point3d.Origin;
            Vector3d dir = new Vector3d(1, 0, 0);
            Acad.UsingTransactionAbort(db, tr =>
            {
                var curve = (Curve)tr.GetObject(polyId, OpenMode.ForRead);
                Point3d flat = new Point3d(pt.X, pt.Y, curve.StartPoint.Z);
                foot = curve.GetClosestPointTo(flat, false);
                dir = curve.GetFirstDerivative(foot);
            });
            double dx = foot.X - pt.X, dy = foot.Y - pt.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9)
            {
                double dl = Math.Sqrt(dir.X * dir.X + dir.Y * dir.Y);
                if (dl < 1e-12)
                {
                    return pt;
                }
                dx = -dir.Y / dl;
                dy = dir.X / dl;
                len = 1;
            }
            return new Point3d(pt.X + dx / len * Math.Abs(offsetDistance), pt.Y + dy / len * Math.Abs(offsetDistance), pt.Z);
        }

        /// <summary>The points that lie on the curve (in plan, within the global tolerance).</summary>
        public static Point3dCollection GetPointsOnCurve(Point3dCollection points, Curve curve)
        {
            var retVal = new Point3dCollection();
            foreach (Point3d pt in points)
            {
                if (GenMath.IsPointOnCurve(curve, pt))
                {
                    retVal.Add(pt);
                }
            }
            return retVal;
        }

        /// <summary>The points that lie on both curves.</summary>
        public static Point3dCollection GetPointsOnCurves(Point3dCollection points, Curve curve1, Curve curve2)
        {
            return GetPointsOnCurve(GetPointsOnCurve(points, curve1), curve2);
        }

        public static void EraseObject(ObjectId objId)
        {
            if (objId.IsNull || objId.IsErased)
            {
                return;
            }
            Acad.RemoveFromDrawing(objId, objId.Database);
        }

        /// <summary>MText at the point with the given style, layer and height (0 keeps the default).</summary>
        public static ObjectId CreateMTEXT(Point3d insPoint, string content, ObjectId textStyleId, string layerName, double textHeight)
        {
            ObjectId id = Acad.CreateMText(insPoint, content ?? "");
            if (!id.IsNull)
            {
                Acad.UsingTransactionCommit(id.Database, tr =>
                {
                    var mtext = (MText)tr.GetObject(id, OpenMode.ForWrite);
                    if (!textStyleId.IsNull)
                    {
                        mtext.TextStyleId = textStyleId;
                    }
                    if (!string.IsNullOrEmpty(layerName) && Acad.Layers.Exists(layerName, id.Database))
                    {
                        mtext.Layer = layerName;
                    }
                    if (textHeight > 0)
                    {
                        mtext.TextHeight = textHeight;
                    }
                });
            }
            return id;
        }

        public static ObjectId CreateTable(Point3d insPoint, List<string[]> tableData, ObjectId tableStyleId, string layerName)
        {
            if (string.IsNullOrEmpty(layerName) || !Acad.Layers.Exists(layerName))
            {
                layerName = "0";
            }
            return Acad.CreateTable(insPoint, tableData, tableStyleId, layerName);
        }

        /// <summary>
        /// One leader per leader point, all pointing at the first text location (or the first
        /// leader point when none is given).
        /// </summary>
        public static ObjectId CreateMultileader(Point3dCollection leaderPoints, Point3dCollection textLocations, string mleaderStyleName, string content, string layerName)
        {
            var points = new List<Point3d>();
            foreach (Point3d pt in leaderPoints)
            {
                points.Add(pt);
            }
            Point3d insPoint = textLocations.Count > 0 ? textLocations[0] : (points.Count > 0 ? points[0] : Point3d.Origin);
            return Acad.CreateMLeader(points, insPoint, Acad.Styles.MLeaderStyleId(mleaderStyleName), content, layerName);
        }

        /// <summary>
        /// Reads "ByAci:n", "ByCB:&lt;book&gt;name" and "ByTC:r,g,b" (the core's colour text), a
        /// plain colour index, "r,g,b", ByLayer/ByBlock and the seven named index colours.
        /// </summary>
        public static Color ColorFromString(string colorText)
        {
            string text = (colorText ?? "").Trim();
            if (text.Contains(":"))
            {
                return Acad.GetColor(text);
            }
            if (short.TryParse(text, out short index))
            {
                return Color.FromColorIndex(ColorMethod.ByAci, index);
            }
            string[] rgb = text.Split(',');
            if (rgb.Length == 3 && byte.TryParse(rgb[0].Trim(), out byte r) && byte.TryParse(rgb[1].Trim(), out byte g) && byte.TryParse(rgb[2].Trim(), out byte b))
            {
                return Color.FromRgb(r, g, b);
            }
            switch (text.ToLowerInvariant())
            {
                case "byblock": return Color.FromColorIndex(ColorMethod.ByBlock, 0);
                case "red": return Color.FromColorIndex(ColorMethod.ByAci, 1);
                case "yellow": return Color.FromColorIndex(ColorMethod.ByAci, 2);
                case "green": return Color.FromColorIndex(ColorMethod.ByAci, 3);
                case "cyan": return Color.FromColorIndex(ColorMethod.ByAci, 4);
                case "blue": return Color.FromColorIndex(ColorMethod.ByAci, 5);
                case "magenta": return Color.FromColorIndex(ColorMethod.ByAci, 6);
                case "white": return Color.FromColorIndex(ColorMethod.ByAci, 7);
                default: return Color.FromColorIndex(ColorMethod.ByLayer, 256);
            }
        }

        public static void ChangeEntityColor(ObjectId entityId, Color color)
        {
            if (entityId.IsNull)
            {
                return;
            }
            Acad.UsingTransactionCommit(entityId.Database, tr => ((Entity)tr.GetObject(entityId, OpenMode.ForWrite)).Color = color);
        }

        #endregion

        #region Layers

        public static bool doesLayerExist(string layerName)
        {
            return !string.IsNullOrEmpty(layerName) && Acad.Layers.Exists(layerName);
        }

        /// <summary>Moves the entity to the layer, creating the layer when it is missing.</summary>
        public static void setEntityLayer(ObjectId entityId, string layerName)
        {
            if (entityId.IsNull || string.IsNullOrEmpty(layerName))
            {
                return;
            }
            Acad.Layers.CreateLayer(layerName, entityId.Database);
            Acad.Layers.SetLayer(entityId, layerName, entityId.Database);
        }

        /// <summary>True when any of the entities sits on a locked layer.</summary>
        public static bool IsLayerLocked(Document doc, ObjectIdCollection ids)
        {
            bool locked = false;
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    if (id.IsNull || id.IsErased || !(tr.GetObject(id, OpenMode.ForRead) is Entity ent))
                    {
                        continue;
                    }
                    if (((LayerTableRecord)tr.GetObject(ent.LayerId, OpenMode.ForRead)).IsLocked)
                    {
                        locked = true;
                        break;
                    }
                }
            }
            return locked;
        }

        #endregion

        #region Highlighting

        public static void HighlightSelectedEntities(Transaction tr, ObjectIdCollection ids)
        {
            Acad.HighlightEntities(tr, ids, true);
        }

        /// <summary>Removes the highlight from every entity of the current space.</summary>
        public static void UnhighlightAllEntities(Transaction tr)
        {
            Database db = Acad.Active.Database;
            var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                try
                {
                    if (!id.IsErased && tr.GetObject(id, OpenMode.ForRead) is Entity ent)
                    {
                        ent.Unhighlight();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Handles and styles

        public static ObjectId GetObjectIdFromHandle(Handle handle)
        {
            return Acad.GetObjectId(handle);
        }

        /// <summary>
        /// Reads a handle written as hexadecimal text (as Handle.ToString gives it). The labels also
        /// write handles as decimal numbers (IEntity.Handle), so digits-only text that names no
        /// object as hex is tried as decimal, as the crossings reader does. Empty or unreadable text
        /// and handles of no object give ObjectId.Null.
        /// </summary>
        public static ObjectId GetObjectIdFromHandle(string handle)
        {
            string text = (handle ?? "").Trim();
            ObjectId retVal = ObjectId.Null;
            try
            {
                long value = Convert.ToInt64(text, 16);
                retVal = value > 0 ? Acad.GetObjectId(new Handle(value)) : ObjectId.Null;
            }
            catch (Exception)
            {
            }
            if (retVal.IsNull && long.TryParse(text, out long dec) && dec > 0)
            {
                retVal = Acad.GetObjectId(new Handle(dec));
            }
            return retVal;
        }

        public static ObjectId GetTextStyleId(string textStyleName)
        {
            return Acad.Styles.TextStyleId(textStyleName);
        }

        public static ObjectId GetTableStyleID(string tableStyleName)
        {
            return Acad.Styles.TableStyleId(tableStyleName);
        }

        public static bool doesTableStyleExist(string tableStyleName)
        {
            return !string.IsNullOrEmpty(tableStyleName) && !Acad.Styles.TableStyleId(tableStyleName).IsNull;
        }

        public static AnnotativeStates GetMlAnnotative(ObjectId mleaderStyleId)
        {
            return Acad.GetDBObject(mleaderStyleId) is MLeaderStyle style ? style.Annotative : AnnotativeStates.NotApplicable;
        }

        public static double GetMlStyleTextHeight(ObjectId mleaderStyleId)
        {
            return Acad.GetDBObject(mleaderStyleId) is MLeaderStyle style ? style.TextHeight : 0.0;
        }

        #endregion

        #region Plan geometry

        /// <summary>The point reached from a point along an angle (radians, from the X axis) in plan.</summary>
        public static Point3d PolarPoints3D(Point3d basePoint, double angle, double distance)
        {
            return new Point3d(basePoint.X + distance * Math.Cos(angle), basePoint.Y + distance * Math.Sin(angle), basePoint.Z);
        }

        /// <summary>
        /// Plan distance from a point to the endless line through two points; the distance to the
        /// first point when both points coincide.
        /// </summary>
        public static double DistanceToLine(Point3d linePoint1, Point3d linePoint2, Point3d point)
        {
            double dx = linePoint2.X - linePoint1.X, dy = linePoint2.Y - linePoint1.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-12)
            {
                return Math.Sqrt(Math.Pow(point.X - linePoint1.X, 2) + Math.Pow(point.Y - linePoint1.Y, 2));
            }
            return Math.Abs(dx * (point.Y - linePoint1.Y) - dy * (point.X - linePoint1.X)) / len;
        }

        #endregion
    }
}
