/*
 * Turns a pipe run from GenPipeNetworkFunctions.CollectPipeRun into an ordered Point3dCollection,
 * two points per straight pipe. MainPromptsRev collects and highlights the run and requires at
 * least two pipes. It uses the first two pipes in collection order to decide which end of the
 * first pipe the walk starts from, then hands the parts to GetPointsByNetworkSelection. That
 * method orients each later straight pipe by the end nearest the previous one. Each end is pulled
 * inward along the pipe by the adjacent structure's width, at an elevation chosen by mode and
 * shifted along the pipe's slope. Curved pipes yield no points, only a message.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.DatabaseServices;

using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
namespace PipeNetworkTools
{
    public class GenPipeNetworkFeatureLineFunctions
    {
        #region

        private static FlowDirectionType pickDir = FlowDirectionType.Downhill;

        #endregion

        #region

        /// <summary>
        /// Returns null with the highlight cleared when nothing is collected, a part is on a locked
        /// layer, the collection is empty, or fewer than two pipes are present. Otherwise it
        /// returns the walked points. mode is passed through unchanged to the elevation helpers.
        /// </summary>
        public static Point3dCollection MainPromptsRev(int mode)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId prevID = ObjectId.Null, postID = ObjectId.Null;
            bool protstructsel = false;
            var rtn = new Point3dCollection();

            double maxDistanceFromPrev = 0.0;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // A null collection leads to the final else branch, which returns null without
                // writing a message.
                ObjectIdCollection partIDColl = GenPipeNetworkFunctions.CollectPipeRun(ref maxDistanceFromPrev);
                if (partIDColl != null)
                {
                    // The locked-layer check runs before any highlighting, so a refused run is
                    // never shown as selected.
                    if (GenACADFunctions.IsLayerLocked(doc, partIDColl))
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        doc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNetworkOnLockedLayer);
                        tr.Dispose();
                        return null;
                    }
                    if (partIDColl.Count > 0)
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        GenACADFunctions.HighlightSelectedEntities(tr, GenPipeNetworkFunctions.GetPartIDs(partIDColl));
                    }
                    else
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        tr.Dispose();
                        return null;
                    }


                    // Only parts whose runtime type is exactly Pipe are counted, because GetType
                    // equality is used rather than an "is" test. Structures and other entities do
                    // not count toward the two-pipe minimum.
                    int chk = 0;
                    foreach (ObjectId prtID in partIDColl)
                    {
                        if (prtID.GetObject(OpenMode.ForRead) as Entity == null) continue;
                        if (prtID.GetObject(OpenMode.ForRead) as Entity != null)
                        {
                            if (prtID.GetObject(OpenMode.ForRead) as Entity == null) continue;
                            if (((prtID.GetObject(OpenMode.ForRead) as Entity)).GetType() == typeof(Pipe))
                            {
                                chk++;
                            }
                        }
                    }
                    // Two pipes are needed because the first pipe's direction is inferred from how
                    // close its ends lie to the second pipe.
                    if (chk > 1)
                    {
                        bool holdStart = true;
                        int chkno = 0;
                        Point2d prevStrPt = Point2d.Origin;
                        Point2d prevEndPt = Point2d.Origin;
                        Point2d newHoldPt = Point2d.Origin;
                        Point2d newrelPt = Point2d.Origin;
                        int structcnt = 0; int structnextxmatch = 0;
                        ObjectId strtstnm = ObjectId.Null;
                        ObjectId endstnm = ObjectId.Null;
                        // Of the pipes in collection order, only the first and second are
                        // recorded: the first in prevStrPt and prevEndPt, and the second in
                        // newrelPt and newHoldPt. Later pipes leave these values unchanged.
                        foreach (ObjectId unitID in partIDColl)
                        {
                            Entity currEnt = unitID.GetObject(OpenMode.ForRead) as Entity;
                            if (currEnt.GetType() == typeof(Pipe))
                            {
                                Pipe pipe = (Pipe)currEnt;
                                if (chkno == 0)
                                {
                                    Point2d start = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                    Point2d end = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                    ObjectId strtstr = pipe.StartStructureId;
                                    ObjectId endstr = pipe.EndStructureId;
                                    prevStrPt = start;
                                    prevEndPt = end;
                                }
                                if (chkno == 1)
                                {
                                    Point2d start = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                    Point2d end = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                    newrelPt = start;
                                    newHoldPt = end;
                                }
                                chkno++;
                            }
                            if (currEnt.GetType() == typeof(Structure))
                            {
                                if (structcnt == 0)
                                {
                                    structcnt++;
                                }
                                if (structcnt == 1)
                                {
                                    structcnt++;
                                }
                            }
                            structnextxmatch++;
                        }
                        // distStartToHold is the distance from the first pipe's end to the nearer
                        // end of the second pipe, and distEndToHold does the same from its start.
                        // For example, with a first pipe from (0,0) to (10,0) and a second from
                        // (10,0) to (20,0), the distances are 0 and 10, so holdStart stays true.
                        // If the first pipe ran from (10,0) to (0,0), they would be 10 and 0,
                        // giving false.
                        double distStartToHold = prevEndPt.GetDistanceTo(newrelPt);
                        if (prevEndPt.GetDistanceTo(newHoldPt) < distStartToHold)
                        {
                            distStartToHold = prevEndPt.GetDistanceTo(newHoldPt);
                        }
                        double distEndToHold = prevStrPt.GetDistanceTo(newrelPt);
                        if (prevStrPt.GetDistanceTo(newHoldPt) < distEndToHold)
                        {
                            distEndToHold = prevStrPt.GetDistanceTo(newHoldPt);
                        }
                        // When both distances are equal, neither branch runs and holdStart keeps
                        // its initial true.
                        if (distStartToHold < distEndToHold) { holdStart = true; } else if (distEndToHold < distStartToHold) { holdStart = false; }

                        // GetPointsByNetworkSelection starts its own transaction while this one is
                        // still open, so it runs nested inside it.
                        rtn = GetPointsByNetworkSelection(doc, protstructsel, holdStart, partIDColl, mode);
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        return rtn;
                    }
                    else
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNeedSelectMultiplePipes);
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        tr.Dispose();
                        return null;
                    }
                }
                else
                {
                    GenACADFunctions.UnhighlightAllEntities(tr);
                    tr.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// Walks partIDColl in its stored order and skips any entity that is not exactly a Pipe.
        /// holdStart orients only the first straight pipe, and every later one is oriented from its
        /// own geometry. protstructsel is accepted but not read in this body.
        /// </summary>
        private static Point3dCollection GetPointsByNetworkSelection(Document doc, bool protstructsel, bool holdStart, ObjectIdCollection partIDColl, int mode)
        {
            Point2d prevPt = Point2d.Origin;
            double prevDir = 1d;
            Point3dCollection sectPts = new Point3dCollection();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // printer stays true until the first straight pipe is handled. That pipe alone
                // takes the caller's holdStart, since there is no previous point yet to compare
                // against.
                bool printer = true;
                foreach (ObjectId unitID in partIDColl)
                {
                    Entity unitEnt = unitID.GetObject(OpenMode.ForRead) as Entity;
                    if (unitEnt.GetType() == typeof(Pipe))
                    {
                        Pipe pipe = (Pipe)unitID.GetObject(OpenMode.ForRead);
                        if (pipe.SubEntityType == PipeSubEntityType.Straight)
                        {
                            if (printer)
                            {
                                if (holdStart)
                                {
                                    // dirAdj is 0 at the start and π at the end, so both points
                                    // step into the pipe toward each other. The reversed branch
                                    // uses the same two points and only swaps the order in which
                                    // they are added.
                                    Point3d pPipeStrpt = GetPipeStartPointatStructureInnerWall(doc, pipe, mode, 0.0);
                                    Point3d pPipeEndpt = GetPipeEndPointatStructureInnerWall(doc, pipe, mode, Math.PI);
                                    sectPts.Add(pPipeStrpt);
                                    sectPts.Add(pPipeEndpt);
                                    // prevPt keeps the 2D end the walk leaves from: EndPoint when
                                    // walking forward, StartPoint when reversed. The next pipe's
                                    // ends are measured against it.
                                    prevPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                }
                                else
                                {
                                    Point3d pPipeStrpt = GetPipeEndPointatStructureInnerWall(doc, pipe, mode, Math.PI);
                                    Point3d pPipeEndpt = GetPipeStartPointatStructureInnerWall(doc, pipe, mode, 0.0);
                                    sectPts.Add(pPipeStrpt);
                                    sectPts.Add(pPipeEndpt);
                                    prevPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                }
                                printer = false;
                            }
                            else
                            {
                                Point2d thisPtStr = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                Point2d thisPtEnd = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                // The next pipe runs forward when its StartPoint is strictly
                                // nearer prevPt than its EndPoint. This way, pipes drawn against
                                // the flow of the run are still emitted in walking order.
                                holdStart = HoldStart(prevPt, thisPtStr, thisPtEnd);
                                if (holdStart)
                                {
                                    Point3d pPipeStrpt = GetPipeStartPointatStructureInnerWall(doc, pipe, mode, 0.0);
                                    Point3d pPipeEndpt = GetPipeEndPointatStructureInnerWall(doc, pipe, mode, Math.PI);
                                    sectPts.Add(pPipeStrpt);
                                    sectPts.Add(pPipeEndpt);
                                    prevPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                }
                                else
                                {
                                    Point3d pPipeStrpt = GetPipeEndPointatStructureInnerWall(doc, pipe, mode, Math.PI);
                                    Point3d pPipeEndpt = GetPipeStartPointatStructureInnerWall(doc, pipe, mode, 0.0);
                                    sectPts.Add(pPipeStrpt);
                                    sectPts.Add(pPipeEndpt);
                                    prevPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                }

                            }
                        }
                        else if (pipe.SubEntityType == PipeSubEntityType.Curved)
                        {
                            // A curved pipe adds no points to sectPts. The geometry below builds
                            // an arc through the pipe and then writes the not-implemented message.
                            Autodesk.AutoCAD.Geometry.Curve2d pipCurve2d = pipe.Curve2d;

                            // The point at parameter 0.5 of the 2D curve becomes the third point
                            // of a helper arc. All three points are flattened to Z 0, so the arc's
                            // Center and Radius are planar.
                            Point3d midPoint = new Point3d(pipCurve2d.EvaluatePoint(0.5).X, pipCurve2d.EvaluatePoint(0.5).Y, 0.0);
                            ObjectId pipArc = GenACADFunctions.AddArcBy3Pts(new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, 0.0), midPoint, new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, 0.0));
                            Arc arc1 = pipArc.GetObject(OpenMode.ForWrite) as Arc;

                            //from the center of circle to chord mimic midpoint
                            double chord = Math.Sqrt(Math.Pow(pipe.StartPoint.X - pipe.EndPoint.X, 2) + Math.Pow(pipe.StartPoint.Y - pipe.EndPoint.Y, 2));
                            // The chord midpoint is taken as the half-sum of the 2D end
                            // coordinates. For example, ends (0,0) and (10,0) give (5,0).
                            double xcenpt = pipe.StartPoint.X / 2 + pipe.EndPoint.X / 2;
                            double ycenpt = pipe.StartPoint.Y / 2 + pipe.EndPoint.Y / 2;

                            ObjectId lineradi = GenACADFunctions.AddLine(arc1.Center, new Point3d(xcenpt, ycenpt, 0.0));
                            Line lineradiobj = lineradi.GetObject(OpenMode.ForWrite) as Line;
                            // arc1.Radius minus the center-to-chord distance is the arc's sagitta,
                            // the gap between the chord midpoint and the arc. This offset, taken
                            // along the direction of the center-to-chord line, gives midPoint2 for
                            // the arc built next.
                            Point3d midPoint2 = GenACADFunctions.PolarPoints3D(new Point3d(xcenpt, ycenpt, 0.0), lineradiobj.Angle, (arc1.Radius - lineradiobj.Length));

                            //Got midpoint on an arc
                            //Generate 3-point arc to generate midpoint of an arc from 2 ends and 1 mid point
                            ObjectId pipArcneoobj = GenACADFunctions.AddArcBy3Pts(pipe.StartPoint, midPoint2, pipe.EndPoint);

                            //Erase the helper arc through the pipe's ends and mid point
                            arc1.Erase(true);
                            //Erase the helper line from the center to the chord mid point
                            lineradiobj.Erase(true);

                            doc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNotImplementedFlexPipe);
                        }
                        else
                        {
                            // Any sub-entity type other than Straight or Curved reports the same
                            // message and also contributes no points.
                            doc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNotImplementedFlexPipe);
                        }
                    }
                }
            }
            // With three straight pipes and one curved pipe, six points come back. Each shared
            // structure contributes two points, one per pipe on either side of it.
            return sectPts;
        }

        /// <summary>
        /// Offsets the start point's Z by half of GetPipeHeight, plus the wall thickness for modes
        /// 0 and 4. For example, with Z 100, height 0.6 and wall 0.05, modes 0 to 4 give 100.35,
        /// 100.3, 100, 99.7 and 99.65.
        /// </summary>
        public static Point3d GetPipeStartElev(int mode, Pipe pipe)
        {
            double pipeheight = GenPipeNetworkFunctions.GetPipeHeight(pipe);
            switch (mode)
            {
                case 0:
                    return new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, (pipe.StartPoint.Z + pipeheight / 2 + pipe.WallThickness));                    
                case 1:
                    return new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, (pipe.StartPoint.Z + pipeheight / 2));
              case 2:
                    return new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, (pipe.StartPoint.Z));
              case 3:
                    return new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, (pipe.StartPoint.Z - pipeheight / 2));
              case 4:
                    return new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, (pipe.StartPoint.Z - pipeheight / 2 - pipe.WallThickness));
              // An unknown mode returns the origin. Callers that read only Z then use 0 as the
              // base elevation.
              default:
                    return Point3d.Origin;
            }
        }

        /// <summary>
        /// Mirrors GetPipeStartElev at the pipe's end point, with the same mode table and the same
        /// offsets.
        /// </summary>
        public static Point3d GetPipeEndElev(int mode, Pipe pipe)
        {
          double pipeheight = GenPipeNetworkFunctions.GetPipeHeight(pipe);
          switch (mode)
          {
              case 0:
                  return new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, (pipe.EndPoint.Z + pipeheight / 2 + pipe.WallThickness));
              case 1:
                  return new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, (pipe.EndPoint.Z + pipeheight / 2));
              case 2:
                  return new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, (pipe.EndPoint.Z));
              case 3:
                  return new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, (pipe.EndPoint.Z - pipeheight / 2));
              case 4:
                  return new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, (pipe.EndPoint.Z - pipeheight / 2 - pipe.WallThickness));
              default:
                  return Point3d.Origin;
            }
        }

        /// <summary>
        /// Returns true only when prevPt is strictly nearer strtPt. On a tie it returns false, so
        /// the pipe is walked from end to start. For example, with prevPt (10,0) and a pipe from
        /// (10,0) to (20,0), the distances are 0 and 10, giving true.
        /// </summary>
        private static bool HoldStart(Point2d prevPt, Point2d strtPt, Point2d endPt)
        {
            bool holdSt = true;
            #region
            if (prevPt.GetDistanceTo(strtPt) < prevPt.GetDistanceTo(endPt))
            {
                holdSt = true;
            }
            else holdSt = false;
            #endregion
            return holdSt;
        }

        /// <summary>
        /// The angle is measured counterclockwise from the +Y axis, because sine is subtracted from
        /// X and cosine is added to Y. Angle 0 moves by (0, d), and π/2 moves by (−d, 0).
        /// </summary>
        private static Point2d PolarPoint(Point2d BasePoint, double angle, double distance)
        { 
          double sina = distance * Math.Sin(angle);
          double cosa = distance * Math.Cos(angle);
     
          Point2d point = new Point2d(BasePoint.X - sina , BasePoint.Y + cosa);
          return point;
        }

        /// <summary>
        /// Moves the pipe's start inward along the pipe by the start structure's width. The
        /// elevation from mode is shifted by that width times the absolute slope, toward the end's
        /// elevation.
        /// </summary>
        private static Point3d GetPipeStartPointatStructureInnerWall(Document doc, Pipe pipe, int mode, double dirAdj)
        {
            Point2d strtpt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
            double startElev = GetPipeStartElev(mode, pipe).Z;
            double endElev = GetPipeEndElev(mode, pipe).Z;
            double width = GenPipeNetworkFunctions.GetPipeStartStructureWidth(doc, pipe.ObjectId);
            // With PolarPoint's +Y convention, ANG points from start to end. For example, a pipe
            // from (0,0) to (0,10) gives ANG 0, and a width of 0.5 yields (0,0.5). Adding π, as
            // the end helper does, points from end to start instead.
            double ANG = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X, pipe.EndPoint.Y - pipe.StartPoint.Y);
            Point2d newStrtpt = PolarPoint(strtpt, ANG + dirAdj, width);
            double strtele = 0;
            // With start 99 and end 100, a width of 0.5 and a slope of 0.01, the result is 99.005.
            // If start were 100 and end 99, it would be 99.995. Equal elevations take the
            // subtracting branch.
            if (startElev < endElev)
            {
                strtele = startElev + width * Math.Abs(pipe.Slope);
            }
            else
            {
                strtele = startElev - width * Math.Abs(pipe.Slope);
            }
            return new Point3d(newStrtpt.X, newStrtpt.Y, strtele);
        }
        
        /// <summary>
        /// Moves the pipe's end inward by the end structure's width, with the elevation shifted
        /// toward the start's elevation. Callers pass dirAdj π so the offset points back along the
        /// pipe.
        /// </summary>
        private static Point3d GetPipeEndPointatStructureInnerWall(Document doc, Pipe pipe, int mode, double dirAdj)
        {
            Point2d endpt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
            double startElev = GetPipeStartElev(mode, pipe).Z;
            double endElev = GetPipeEndElev(mode, pipe).Z;
            double width = GenPipeNetworkFunctions.GetPipeEndStructureWidth(doc, pipe.ObjectId);
            double ANG = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X, pipe.EndPoint.Y - pipe.StartPoint.Y);
            // For a pipe from (0,0) to (0,10) with ANG 0 plus π and a width of 0.5, the result is
            // (0,9.5).
            Point2d newendpt = PolarPoint(endpt, ANG + dirAdj, width);
            double stpt = 0;
            // With end 99 and start 100, a width of 0.5 and a slope of 0.01, the result is 99.005.
            // Equal elevations subtract the offset.
            if (endElev < startElev)
            {
                stpt = endElev + width * Math.Abs(pipe.Slope);
            }
            else
            {
                stpt = endElev - width * Math.Abs(pipe.Slope);
            }
            return new Point3d(newendpt.X, newendpt.Y, stpt);
        }

        #endregion

    }
}
