/*
 * Finds where two pipes cross in plan and turns each crossing into label text or table rows.
 * GetPipeCrossingPoints draws a temporary flattened line or arc for each pipe and intersects the
 * two without extension. If any candidate point lies within a tolerance of a curve end, every
 * candidate is dropped; GetCachedCrossingPoints memoizes this for pipe wrappers in a static
 * dictionary. Centerline elevation at a crossing comes from start elevation and slope, then shifts
 * to invert or crown by half the inner size plus an optional wall. GenerateLabelText numbers
 * labels from counters in existing MLeader extended data and writes the next number back into the
 * settings object. The CreateCrossingTable overloads fill a title row, a header row and one row
 * per label, widening columns to fit a hidden MText.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using FlexLicense;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using Settings;
using Settings.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    /// <summary>
    /// Holds no instance state. The only static field is the crossing cache; beyond that, some
    /// methods write into the settings objects they are given or into the global selection set.
    /// </summary>
    public static class PipeCrossingLabels
    {
        /// <summary>
        /// Process-wide memo for GetCachedCrossingPoints, keyed by text built from both pipes'
        /// handles and plan geometry. Nothing in this class removes entries, so it grows by one
        /// entry for each distinct pipe pair and shape for as long as the process runs.
        /// </summary>
        private static Dictionary<string, Point3dCollection> _crossingCache = new();

        /// <summary>
        /// Returns the crossing points for two pipe wrappers. On the first request for a key it
        /// computes them through the IPipe overload of GetPipeCrossingPoints with that overload's
        /// default end tolerance of 0.05; later requests for the same key are served from
        /// _crossingCache.
        /// </summary>
        public static Point3dCollection GetCachedCrossingPoints(PipeNetworkToolsCore.Objects.Pipe pipe1, PipeNetworkToolsCore.Objects.Pipe pipe2)
        {
            // The key joins the two handles in the order given, so asking for (A, B) and then (B,
            // A) computes and stores two separate entries. It holds each pipe's plan geometry too,
            // so a pipe moved or reshaped after a lookup gets its crossing points found again.
            string key = $"{pipe1.Handle} {pipe1.StartPoint} {pipe1.EndPoint} {pipe1.Radius} {pipe2.Handle} {pipe2.StartPoint} {pipe2.EndPoint} {pipe2.Radius}";
            // A miss also covers pairs that turn out not to cross: their empty collection is
            // stored like any other, so a non-crossing pair is not recomputed on the next request
            // either.
            if (!_crossingCache.TryGetValue(key, out var pts))
            {
                // The wrappers are passed as IPipe, which the overload casts back to
                // PipeNetworkToolsCore.Objects.Pipe before drawing its helper curves.
                pts = PipeCrossingLabels.GetPipeCrossingPoints(pipe1, pipe2);
                _crossingCache[key] = pts;
            }
            // The stored collection itself is returned, not a copy, so a caller that adds to or
            // clears it changes what every later lookup of the same key returns.
            return pts;
        }

        /// <summary>
        /// Splits a length into whole units and a count of sixteenths, written as the whole part, a
        /// space, a fraction word and an inch mark. The fraction is truncated, not rounded: 3.7
        /// leaves 0.7, and 0.7 / 0.0625 = 11.2 is kept as 11, so the text reads 3 11/16ths followed
        /// by the inch mark.
        /// </summary>
        public static string toNearestSixteenth(double aDouble)
        {
            // The int cast truncates toward zero, so for a negative value the whole part moves up:
            // -1.3 gives a whole part of -1 and a fraction of -0.3.
            double whole = (int)aDouble;
            double frac = aDouble - whole;

            string sReturn = "";
            // Number of whole sixteenths in the fraction, 0 to 15 for non-negative input; 0.99
            // gives 15.84, stored as 15. A negative input gives 0 or a negative count here.
            frac = (int)(frac / 0.0625);

            // frac now holds a whole number, so the integer case labels compare exactly against
            // it.
            switch (frac)
            {
                case 1:
                    sReturn = "1/16th";
                    break;
                case 2:
                    sReturn = "1/8th";
                    break;
                case 3:
                    sReturn = "3/16ths";
                    break;
                case 4:
                    sReturn = "1/4"; //Quarter
                    break;
                case 5:
                    sReturn = "5/16ths";
                    break;
                case 6:
                    sReturn = "3/8ths";
                    break;
                case 7:
                    sReturn = "7/16ths";
                    break;
                case 8:
                    sReturn = "1/2"; //Half
                    break;
                case 9:
                    sReturn = "9/16ths";
                    break;
                case 10:
                    sReturn = "5/8ths";
                    break;
                case 11:
                    sReturn = "11/16ths";
                    break;
                case 12:
                    sReturn = "3/4"; //ThreeQuarters
                    break;
                case 13:
                    sReturn = "13/16ths";
                    break;
                case 14:
                    sReturn = "7/8ths";
                    break;
                case 15:
                    sReturn = "15/16ths";
                    break;
                // Zero and negative counts land here and leave the fraction text empty, so 5.0
                // formats as 5, a space and the inch mark, and -1.3 as -1, a space and the inch
                // mark.
                default:
                    break;
            }

            // The space between the whole part and the fraction is always written, even when the
            // fraction text is empty.
            string builtFractionString = whole.ToString() + " " + sReturn + "\"";

            return builtFractionString;
        }

        /// <summary>
        /// Intersects two pipes in plan and returns the points where they cross away from their
        /// ends. Both arguments must be PipeNetworkToolsCore.Objects.Pipe wrappers, because the as
        /// casts below feed straight into member access. Each pipe gets a helper curve chosen by
        /// its database class, gravity Pipe or PressurePipe, and by whether it is curved.
        /// </summary>
        public static Point3dCollection GetPipeCrossingPoints(
            IPipe pipe1,
            IPipe pipe2,
            double endpointTolerance = 0.05)
        {
            // Filled inside the transaction callback and handed back after it finishes; it is
            // empty when the pipes do not meet, or meet within the tolerance of an end.
            Point3dCollection intersectionPoints = new();

            // All helper lines and arcs are created, opened and tested inside this one transaction
            // on the active database.
            PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionAbort(PipeNetworkToolsCore.Classes.AutoCAD.Active.Database, trans =>
            {
                PipeNetworkToolsCore.Objects.Pipe pipe1_ = pipe1 as PipeNetworkToolsCore.Objects.Pipe;
                PipeNetworkToolsCore.Objects.Pipe pipe2_ = pipe2 as PipeNetworkToolsCore.Objects.Pipe;
                // An id stays Null when the pipe's object class is neither Pipe nor PressurePipe.
                ObjectId intPl1 = ObjectId.Null;
                ObjectId intPl2 = ObjectId.Null;

                // Pipe here is the Civil 3D gravity pipe class from the using directives, not the
                // wrapper; the id's runtime class must match it exactly.
                if (pipe1_.ObjectId.ObjectClass == RXObject.GetClass(typeof(Pipe)))
                {
                    var pipePart = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(pipe1_.ObjectId) as Pipe;

                    // Straight pipes become a line between the wrapper's start and end with Z
                    // forced to 0, so the test ignores elevation and only finds plan crossings.
                    if (!pipe1_.IsCurve)
                    {
                        intPl1 = GenACADFunctions.AddLine(new Point3d(pipe1_.StartPoint.X, pipe1_.StartPoint.Y, 0), new Point3d(pipe1_.EndPoint.X, pipe1_.EndPoint.Y, 0));
                    }
                    else
                    {
                        // Curved gravity pipes get their helper curve from GetCurveFromPipe, which
                        // receives the opened Civil object rather than the wrapper.
                        intPl1 = GenC3DFunctions.GetCurveFromPipe(pipePart);
                    }
                }

                // A separate test rather than an else: an id's class can equal only one of the two
                // classes, so at most one of these blocks runs for each pipe.
                if (pipe1_.ObjectId.ObjectClass == RXObject.GetClass(typeof(PressurePipe)))
                {
                    var pipePart = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(pipe1_.ObjectId) as PressurePipe;

                    if (!pipe1_.IsCurve)
                    {
                        intPl1 = GenACADFunctions.AddLine(new Point3d(pipe1_.StartPoint.X, pipe1_.StartPoint.Y, 0), new Point3d(pipe1_.EndPoint.X, pipe1_.EndPoint.Y, 0));
                    }
                    else
                    {
                        // Curved pressure pipes use an arc rebuilt from the Civil object's own
                        // start point, end point and bulge, not from the wrapper's flattened
                        // points.
                        intPl1 = PipeNetworkToolsCore.Classes.AutoCAD.CreateArc(pipePart.StartPoint, pipePart.EndPoint, pipePart.Bulge, null);
                    }
                }

                // Same selection as for the first pipe, filling the second helper id.
                if (pipe2_.ObjectId.ObjectClass == RXObject.GetClass(typeof(Pipe)))
                {
                    var pipePart = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(pipe2_.ObjectId) as Pipe;

                    if (!pipe2_.IsCurve)
                    {
                        intPl2 = GenACADFunctions.AddLine(new Point3d(pipe2_.StartPoint.X, pipe2_.StartPoint.Y, 0), new Point3d(pipe2_.EndPoint.X, pipe2_.EndPoint.Y, 0));
                    }
                    else
                    {
                        intPl2 = GenC3DFunctions.GetCurveFromPipe(pipePart);
                    }
                }

                if (pipe2_.ObjectId.ObjectClass == RXObject.GetClass(typeof(PressurePipe)))
                {
                    var pipePart = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(pipe2_.ObjectId) as PressurePipe;

                    if (!pipe2_.IsCurve)
                    {
                        intPl2 = GenACADFunctions.AddLine(new Point3d(pipe2_.StartPoint.X, pipe2_.StartPoint.Y, 0), new Point3d(pipe2_.EndPoint.X, pipe2_.EndPoint.Y, 0));
                    }
                    else
                    {
                        intPl2 = PipeNetworkToolsCore.Classes.AutoCAD.CreateArc(pipePart.StartPoint, pipePart.EndPoint, pipePart.Bulge, null);
                    }
                }

                if (!intPl1.IsNull || !intPl2.IsNull)
                {
                    // Opened for read only to learn each helper's runtime type; each branch below
                    // reopens the matching pair for write, which Erase needs.
                    Entity en1 = intPl1.GetObject(OpenMode.ForRead) as Entity;
                    // The type tests that follow are exact, so they cover the four pairings of
                    // Line and Arc only; a helper of any other type matches none of them and the
                    // result stays empty.
                    Entity en2 = intPl2.GetObject(OpenMode.ForRead) as Entity;

                    // Cases: https://adndevblog.typepad.com/autocad/2012/02/how-to-check-whether-autocad-entities-intersect.html
                    if (en1.GetType() == typeof(Line) & en2.GetType() == typeof(Line))
                    {
                        Line line1 = intPl1.GetObject(OpenMode.ForWrite) as Line;
                        Line line2 = intPl2.GetObject(OpenMode.ForWrite) as Line;
                        // OnBothOperands reports only points lying on both finite segments, so
                        // lines that would meet only if extended produce no point.
                        line1.IntersectWith(line2, Intersect.OnBothOperands, intersectionPoints, (IntPtr)0, (IntPtr)0);
                        // A point within the tolerance of either end of either curve means the
                        // pipes touch at an end, such as two pipes sharing a structure, rather
                        // than crossing. The whole list is cleared, not only that point. With the
                        // default 0.05, two lines sharing the end (10,0) give the point (10,0) at
                        // distance 0, so nothing is returned.
                        if (HasPointWithinEndPointTolerance(intersectionPoints, line1, endpointTolerance) || HasPointWithinEndPointTolerance(intersectionPoints, line2, endpointTolerance))
                        { intersectionPoints.Clear(); }
                        // The helper lines exist only for this test and are erased inside the same
                        // transaction.
                        line1.Erase();
                        line2.Erase();
                    }
                    else if (en1.GetType() == typeof(Line) & en2.GetType() == typeof(Arc))
                    {
                        // In this pairing the first pipe's helper is the line and the second
                        // pipe's is the arc.
                        Line line1 = intPl1.GetObject(OpenMode.ForWrite) as Line;
                        Arc line2 = intPl2.GetObject(OpenMode.ForWrite) as Arc;
                        // Line is the operand and arc the argument; the points land in the shared
                        // result collection, which the filtering below reads.
                        line1.IntersectWith(line2, Intersect.OnBothOperands, intersectionPoints, (IntPtr)0, (IntPtr)0);
                        if (HasPointWithinEndPointTolerance(intersectionPoints, line1, endpointTolerance) || HasPointWithinEndPointTolerance(intersectionPoints, line2, endpointTolerance))
                        { intersectionPoints.Clear(); }
                        // Points are found on both operands above, without extension.
                        // GetPointsOnCurve keeps only those lying on the arc. The list is replaced
                        // only when exactly one such point remains and it is not the origin.
                        // Otherwise the candidates stay as they are.
                        Point3dCollection goodPtColl = GenACADFunctions.GetPointsOnCurve(intersectionPoints, line2);
                        if (goodPtColl.Count == 1)
                        {
                            Point3d pointOnline2 = goodPtColl[0];
                            if (pointOnline2 != Point3d.Origin)
                            {
                                intersectionPoints.Clear();
                                intersectionPoints.Add(pointOnline2);
                            }
                        }
                        line1.Erase();
                        line2.Erase();
                    }
                    else if (en1.GetType() == typeof(Arc) & en2.GetType() == typeof(Line))
                    {
                        // Mirror of the line-arc case with the roles swapped: the first helper is
                        // the arc, so the filter checks points against it.
                        Arc line1 = intPl1.GetObject(OpenMode.ForWrite) as Arc;
                        Line line2 = intPl2.GetObject(OpenMode.ForWrite) as Line;
                        line1.IntersectWith(line2, Intersect.OnBothOperands, intersectionPoints, (IntPtr)0, (IntPtr)0);
                        if (HasPointWithinEndPointTolerance(intersectionPoints, line1, endpointTolerance) || HasPointWithinEndPointTolerance(intersectionPoints, line2, endpointTolerance))
                        { intersectionPoints.Clear(); }
                        // line1 is the arc in this branch, so candidates are tested against the
                        // curved helper.
                        Point3dCollection goodPtColl = GenACADFunctions.GetPointsOnCurve(intersectionPoints, line1);
                        if (goodPtColl.Count == 1)
                        {
                            Point3d pointOnline1 = goodPtColl[0];
                            if (pointOnline1 != Point3d.Origin)
                            {
                                intersectionPoints.Clear();
                                intersectionPoints.Add(pointOnline1);
                                // This return leaves only the transaction callback; the method
                                // still returns intersectionPoints, which now holds the single
                                // point.
                                return;
                            }
                        }
                    }
                    else if (en1.GetType() == typeof(Arc) & en2.GetType() == typeof(Arc))
                    {
                        Arc line1 = intPl1.GetObject(OpenMode.ForWrite) as Arc;
                        Arc line2 = intPl2.GetObject(OpenMode.ForWrite) as Arc;
                        // Two arcs can meet twice, and both points come back in the collection
                        // here.
                        line1.IntersectWith(line2, Intersect.OnBothOperands, intersectionPoints, (IntPtr)0, (IntPtr)0);
                        if (HasPointWithinEndPointTolerance(intersectionPoints, line1, endpointTolerance) || HasPointWithinEndPointTolerance(intersectionPoints, line2, endpointTolerance))
                        { intersectionPoints.Clear(); }
                        // Candidates are also filtered against both arcs.
                        // The same one-point, not-origin rule as the line-arc case decides whether
                        // the list is replaced.
                        Point3dCollection goodPtColl = GenACADFunctions.GetPointsOnCurves(intersectionPoints, line1, line2);
                        if (goodPtColl.Count == 1)
                        {
                            Point3d pointOnCurves = goodPtColl[0];
                            if (pointOnCurves != Point3d.Origin)
                            {
                                intersectionPoints.Clear();
                                intersectionPoints.Add(pointOnCurves);
                            }
                        }
                        line1.Erase();
                        line2.Erase();
                    }
                }

            });

            // Empty when the helpers matched none of the four pairings, did not meet, or met
            // within the end tolerance.
            return intersectionPoints;
        }

        /// <summary>
        /// Returns the crossing points of the two pipes with the given object ids
        /// </summary>
        public static Point3dCollection GetPipeCrossingPoints(
            ObjectId firstPipeId,
            ObjectId secondPipeId,
            double endpointTolerance = 0.05)
        {
            // Throwaway targets for the fuller overload's ref outputs. The flag and the two opened
            // pipes are dropped, and only the points, or null when a helper curve could not be
            // built, come back.
            bool ret = false;
            Pipe firstPipe = null;
            Pipe secondPipe = null;
            return GetPipeCrossingPoints(firstPipeId, secondPipeId, ref ret, ref firstPipe, ref secondPipe, endpointTolerance);
        }

        /// <summary>
        /// Overload of function - returns the two crossing pipes if needed for further validation - i.e. label creation where the exact crossing location is unneeded, but the two pipes are needed.
        /// </summary>
        public static Point3dCollection GetPipeCrossingPoints(
            ObjectId firstPipeId,
            ObjectId secondPipeId,
            ref bool ret,
            ref Pipe firstPipe,
            ref Pipe secondPipe,
            double endpointTolerance = 0.05)
        {
            // Works on the active document; its transaction manager supplies the transaction below
            // and its editor receives any warning.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            Point3dCollection retPtColl = new Point3dCollection();

            // Reset so that true afterwards means at least one pipe had a segment type other than
            // straight or curved and was reported on the command line.
            ret = false;

            // Committed only at the end. The early null return disposes it uncommitted, which
            // rolls back any helper curve made so far.
            using (Transaction Tx = acDoc.TransactionManager.StartTransaction())
            {
                // Opened first only to see whether the caller passed a profile view part instead
                // of a plan pipe.
                Entity en1 = firstPipeId.GetObject(OpenMode.ForRead) as Entity;
                Entity en2 = secondPipeId.GetObject(OpenMode.ForRead) as Entity;
                bool isPVPart = false;

                if (en1.GetType() == typeof(ProfileViewPart))
                {
                    // Swaps in the plan pipe id behind the profile view part, so the crossing is
                    // tested on plan geometry.
                    firstPipeId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(en1, ref isPVPart);
                }
                if (en2.GetType() == typeof(ProfileViewPart))
                {
                    secondPipeId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(en2, ref isPVPart);
                }

                // The as cast gives null for any object that is not a Civil gravity Pipe; a null
                // pipe leaves its helper id Null, which makes the method return null below.
                firstPipe = firstPipeId.GetObject(OpenMode.ForRead) as Pipe;
                secondPipe = secondPipeId.GetObject(OpenMode.ForRead) as Pipe;
                ObjectId intPl1 = ObjectId.Null;
                ObjectId intPl2 = ObjectId.Null;

                if (firstPipe != null)
                {
                    // Straight pipes become a line at Z 0 between start and end, so only plan
                    // position matters.
                    if (firstPipe.SubEntityType == PipeSubEntityType.Straight)
                    {
                        intPl1 = GenACADFunctions.AddLine(new Point3d(firstPipe.StartPoint.X, firstPipe.StartPoint.Y, 0), new Point3d(firstPipe.EndPoint.X, firstPipe.EndPoint.Y, 0));
                    }
                    else if (firstPipe.SubEntityType == PipeSubEntityType.Curved)
                    {
                        // Curved pipes become an arc through three plan points: the curve's start,
                        // the point it evaluates at parameter 0.5, and its end.
                        Curve2d curve2d = firstPipe.Curve2d;
                        intPl1 = GenACADFunctions.AddArcBy3Pts(new Point3d(curve2d.StartPoint.X, curve2d.StartPoint.Y, 0), new Point3d(curve2d.EvaluatePoint(0.5).X, curve2d.EvaluatePoint(0.5).Y, 0), new Point3d(curve2d.EndPoint.X, curve2d.EndPoint.Y, 0));
                    }
                    else
                    {
                        // Any other segment type gets a warning and no helper curve; ret lets the
                        // caller see why the result will be null.
                        acEd.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.StringResources.WarningNotImplementedForFlexSegPipe);
                        ret = true;
                    }
                }
                if (secondPipe != null)
                {
                    if (secondPipe.SubEntityType == PipeSubEntityType.Straight)
                    {
                        intPl2 = GenACADFunctions.AddLine(new Point3d(secondPipe.StartPoint.X, secondPipe.StartPoint.Y, 0), new Point3d(secondPipe.EndPoint.X, secondPipe.EndPoint.Y, 0));
                    }
                    else if (secondPipe.SubEntityType == PipeSubEntityType.Curved)
                    {
                        Curve2d curve2d = secondPipe.Curve2d;
                        intPl2 = GenACADFunctions.AddArcBy3Pts(new Point3d(curve2d.StartPoint.X, curve2d.StartPoint.Y, 0), new Point3d(curve2d.EvaluatePoint(0.5).X, curve2d.EvaluatePoint(0.5).Y, 0), new Point3d(curve2d.EndPoint.X, curve2d.EndPoint.Y, 0));
                    }
                    else
                    {
                        acEd.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.StringResources.WarningNotImplementedForFlexSegPipe);
                        ret = true;
                    }
                }

                // Null, not an empty collection, signals that a helper curve could not be built,
                // and callers such as CreateCrossingTable turn it into an empty collection
                // themselves. An empty collection instead means both curves were tested and no
                // crossing was kept.
                if (intPl1.IsNull || intPl2.IsNull) { return null; }
                en1 = intPl1.GetObject(OpenMode.ForRead) as Entity;
                en2 = intPl2.GetObject(OpenMode.ForRead) as Entity;

                // Cases: https://adndevblog.typepad.com/autocad/2012/02/how-to-check-whether-autocad-entities-intersect.html
                if (en1.GetType() == typeof(Line) & en2.GetType() == typeof(Line))
                {
                    Line line1 = intPl1.GetObject(OpenMode.ForWrite) as Line;
                    Line line2 = intPl2.GetObject(OpenMode.ForWrite) as Line;
                    // Only points lying on both segments are returned, as in the IPipe overload.
                    line1.IntersectWith(line2, Intersect.OnBothOperands, retPtColl, (IntPtr)0, (IntPtr)0);
                    // Clears every point when any lies within the end tolerance, treating pipes
                    // that meet at an end as not crossing.
                    if (HasPointWithinEndPointTolerance(retPtColl, line1, endpointTolerance) || HasPointWithinEndPointTolerance(retPtColl, line2, endpointTolerance))
                    { retPtColl.Clear(); }
                    // Erased inside the transaction, so the committed drawing keeps no helper
                    // geometry from this branch.
                    line1.Erase();
                    line2.Erase();
                }
                else if (en1.GetType() == typeof(Line) & en2.GetType() == typeof(Arc))
                {
                    Line line1 = intPl1.GetObject(OpenMode.ForWrite) as Line;
                    Arc line2 = intPl2.GetObject(OpenMode.ForWrite) as Arc;
                    // As in the overload taking IPipe, every case here intersects the curves
                    // without extension, so no filtering of off-curve points is needed.
                    line1.IntersectWith(line2, Intersect.OnBothOperands, retPtColl, (IntPtr)0, (IntPtr)0);
                    if (HasPointWithinEndPointTolerance(retPtColl, line1, endpointTolerance) || HasPointWithinEndPointTolerance(retPtColl, line2, endpointTolerance))
                    { retPtColl.Clear(); }
                    line1.Erase();
                    line2.Erase();
                }
                else if (en1.GetType() == typeof(Arc) & en2.GetType() == typeof(Line))
                {
                    Arc line1 = intPl1.GetObject(OpenMode.ForWrite) as Arc;
                    Line line2 = intPl2.GetObject(OpenMode.ForWrite) as Line;
                    line1.IntersectWith(line2, Intersect.OnBothOperands, retPtColl, (IntPtr)0, (IntPtr)0);
                    if (HasPointWithinEndPointTolerance(retPtColl, line1, endpointTolerance) || HasPointWithinEndPointTolerance(retPtColl, line2, endpointTolerance))
                    { retPtColl.Clear(); }
                    line1.Erase();
                    line2.Erase();
                }
                else if (en1.GetType() == typeof(Arc) & en2.GetType() == typeof(Arc))
                {
                    Arc line1 = intPl1.GetObject(OpenMode.ForWrite) as Arc;
                    Arc line2 = intPl2.GetObject(OpenMode.ForWrite) as Arc;
                    // Two arcs can yield two points; both stay unless one of them sits within the
                    // tolerance of an end, in which case the whole list is cleared.
                    line1.IntersectWith(line2, Intersect.OnBothOperands, retPtColl, (IntPtr)0, (IntPtr)0);
                    if (HasPointWithinEndPointTolerance(retPtColl, line1, endpointTolerance) || HasPointWithinEndPointTolerance(retPtColl, line2, endpointTolerance))
                    { retPtColl.Clear(); }
                    line1.Erase();
                    line2.Erase();
                }

                // Commits the erasure of both helper curves.
                Tx.Commit();
            }

            return retPtColl;
        }

        /// <summary>
        /// Reports whether any point lies within endPointTolerance of the curve's start or end,
        /// measured as 3D distance. An empty collection gives false. The loop keeps going after a
        /// hit, but the result is the same. With a tolerance of 0.05, a point 0.03 from the start
        /// gives true and one 0.06 from both ends gives false.
        /// </summary>
        private static bool HasPointWithinEndPointTolerance(Point3dCollection intPtColl, Curve lineOrArc, double endPointTolerance)
        {
            bool hasPointWithinEndPointTolerance = false;

            foreach (Point3d pt in intPtColl)
            {
                if (pt.DistanceTo(lineOrArc.StartPoint) <= endPointTolerance || pt.DistanceTo(lineOrArc.EndPoint) <= endPointTolerance)
                {
                    hasPointWithinEndPointTolerance = true;
                }
            }

            return hasPointWithinEndPointTolerance;
        }

        /// <summary>
        /// Returns the elevation of a pipe's centerline at a specified distance from the start of the pipe
        /// </summary>
        public static double GetPipeCrossingCenterlineElev(Pipe pipe, double dist)
        {
            // Linear estimate along the pipe: the start elevation moved by dist times the slope's
            // magnitude, downward when the start is the higher end. dist is a length from the pipe
            // start, which the table code gets from GetDistanceFromPointToPipeStart. Example:
            // start Z 100, end Z 98, slope 0.02 and dist 30 give 100 - 0.6 = 99.4.
            double pipeCrossCenterLineElev = 0;

            if (pipe != null)
            {
                // The sign of Slope is ignored; direction comes only from comparing the end
                // elevations, and equal ends take the upward branch.
                if (pipe.StartPoint.Z > pipe.EndPoint.Z)
                {
                    pipeCrossCenterLineElev = pipe.StartPoint.Z - (dist * Math.Abs(pipe.Slope));
                }
                else
                {
                    pipeCrossCenterLineElev = pipe.StartPoint.Z + (dist * Math.Abs(pipe.Slope));
                }
            }
            else
            {
                // A null pipe yields 0, which a caller cannot tell apart from a real elevation of
                // 0.
                pipeCrossCenterLineElev = 0;
            }

            return pipeCrossCenterLineElev;
        }

        /// <summary>
        /// Builds the text of a crossing label for two crossing pipes
        /// </summary>
        public static string GenerateLabelText(double firstPipeXElev, double secondPipeXElev, Pipe firstPipe,
            Pipe secondPipe, string surfText, string alignText, FlexAppData appData, SettingsCrossingPipeLabel settings,
            string count = "", bool pipesConflict = false)
        {
            // Built in one of two mirrored halves. In both, the pipe with the greater centerline
            // elevation takes the HighPipe mode and is written first, and the other takes LowPipe.
            // The elevations passed in are centerline values and are shifted here by mode before
            // being printed.
            string theCrossingLabelString = null;

            // Strict comparison: equal elevations go to the second half, where secondPipe counts
            // as the higher pipe.
            if (firstPipeXElev > secondPipeXElev)
            {
                // The centerline abbreviation stays when a mode matches none of the four cases
                // below, and the elevation then stays at the centerline.
                string abbrHigh = settings.AbbreviationCenterline;
                string abbrLow = settings.AbbreviationCenterline;

                // Outside invert: half the inner size down to the invert, then the wall thickness
                // down to the outside. A circular pipe at 100.00 with inner diameter 0.6 and wall
                // 0.05 gives 100.00 - 0.30 - 0.05 = 99.65.
                if (settings.HighPipe == AlignMode.ToOutsideInvert)
                {
                    // Replaced further down by the with-wall abbreviation, so only that one
                    // reaches the text.
                    abbrHigh = settings.AbbreviationInvert;

                    // Circular pipes use the inner diameter as their vertical size; every other
                    // shape uses InnerHeight.
                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerHeight / 2);
                    }

                    abbrHigh = settings.AbbreviationInvertWithWall;
                    firstPipeXElev = firstPipeXElev - firstPipe.WallThickness;
                }
                else if (settings.HighPipe == AlignMode.ToInvert)
                {
                    // Invert: half the inner size below the centerline, without the wall.
                    abbrHigh = settings.AbbreviationInvert;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerHeight / 2);
                    }

                }
                else if (settings.HighPipe == AlignMode.ToCrown)
                {
                    // Crown: half the inner size above the centerline; a box 1.2 high centred at
                    // 50.0 gives 50.6.
                    abbrHigh = settings.AbbreviationCrown;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerHeight / 2);
                    }

                }
                else if (settings.HighPipe == AlignMode.ToOutsideCrown)
                {
                    // Outside crown: up to the crown, then up by the wall thickness, with the
                    // with-wall abbreviation replacing this one.
                    abbrHigh = settings.AbbreviationCrown;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerHeight / 2);
                    }

                    abbrHigh = settings.AbbreviationCrownWithWall;
                    firstPipeXElev = firstPipeXElev + firstPipe.WallThickness;
                }

                // The lower pipe is shifted by the same four rules, driven by LowPipe instead of
                // HighPipe.
                if (settings.LowPipe == AlignMode.ToOutsideCrown)
                {
                    abbrLow = settings.AbbreviationCrown;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerHeight / 2);
                    }

                    abbrLow = settings.AbbreviationCrownWithWall;
                    secondPipeXElev = secondPipeXElev + secondPipe.WallThickness;
                }
                else if (settings.LowPipe == AlignMode.ToCrown)
                {
                    abbrLow = settings.AbbreviationCrown;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerHeight / 2);
                    }

                }
                else if (settings.LowPipe == AlignMode.ToInvert)
                {
                    abbrLow = settings.AbbreviationInvert;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerHeight / 2);
                    }

                }
                else if (settings.LowPipe == AlignMode.ToOutsideInvert)
                {
                    abbrLow = settings.AbbreviationInvert;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerHeight / 2);
                    }

                    abbrLow = settings.AbbreviationInvertWithWall;
                    secondPipeXElev = secondPipeXElev - secondPipe.WallThickness;
                }

                // An empty title falls back to the localized default label text. CrossingTitle
                // must not be null here, since its Length is read.
                if (settings.CrossingTitle.Length > 0)
                {
                    theCrossingLabelString = settings.CrossingTitle;
                }
                else
                {
                    theCrossingLabelString = MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingDefaultLabel;
                }

                // An empty count asks for automatic numbering; any other value is used as given.
                if (count == "")
                {
                    if (settings.CountCrossings == true)
                    {
                        // Scans every entity in the drawing for crossing label MLeaders to learn
                        // which numbers are already taken.
                        var crossingLabelList = GetAllCrossingLabels(appData);

                        bool canUseDefaultNumber = true;

                        // If the next counter value is already in use, the user is asked whether
                        // to use it anyway, with yes as the default answer.
                        if (crossingLabelList.Values.Contains(settings.LabelCounter) == true)
                        {
                            canUseDefaultNumber = GenSelectionPrompts.PromptBoolean(Application.DocumentManager.CurrentDocument, string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingCounterNumberExistsDuplicate, settings.LabelCounter), true);
                        }

                        if (canUseDefaultNumber == true)
                        {
                            count = settings.LabelCounter.ToString();
                        }
                        else
                        {
                            // Declined: take the smallest positive number not yet used. With
                            // labels numbered 1, 2 and 4 this gives 3.
                            int labelCount = 1;

                            while (crossingLabelList.Values.Contains(labelCount) == true)
                            {
                                labelCount++;
                            }

                            count = labelCount.ToString();
                        }

                        theCrossingLabelString = theCrossingLabelString + " " + settings.CountPrefix + count + settings.CountSuffix;
                        // Writes the next counter into the caller's settings object, one past the
                        // number just used, so the next label continues from there. Using 3 leaves
                        // LabelCounter at 4, even if it was higher before.
                        settings.LabelCounter = Convert.ToInt32(count) + 1;

                    }
                    else
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                }
                else
                {
                    // A count of -1 marks an uncounted crossing. Without AddUncountedCrossings the
                    // title stays bare; with it and CountCrossings on, -1 is appended like any
                    // number, so a prefix of # gives #-1 after the title.
                    if ((count == "-1") && (settings.AddUncountedCrossings == false))
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                    else if (settings.CountCrossings == true)
                    {
                        theCrossingLabelString = theCrossingLabelString + " " + settings.CountPrefix + count + settings.CountSuffix;
                    }
                    else
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                }
                // The title line ends here; station, surface and the two pipe lines follow.
                theCrossingLabelString += Environment.NewLine;

                // The station and surface texts are appended exactly as passed, with no separator
                // of their own, whenever their flag is set.
                if (settings.LabelAlignmentStation == true)
                {
                    theCrossingLabelString += alignText;
                }

                if (settings.LabelSurfaceElevation == true)
                {
                    theCrossingLabelString += surfText;
                }

                string descriptionFirstPipe = null;
                string descriptionSecondPipe = null;

                // mm is wrapped in brackets so the final replacements can restore it in lower case
                // after AllCaps: 300 mm PVC becomes 300 [mm] PVC, then 300 [MM] PVC, then 300 mm
                // PVC again.
                if (settings.UsePartSizeName == false)
                {
                    descriptionFirstPipe = firstPipe.Description.Replace("mm", "[mm]");
                    descriptionSecondPipe = secondPipe.Description.Replace("mm", "[mm]");
                }

                // With UsePartSizeName set, the part size name replaces the description as each
                // pipe's text.
                if (settings.UsePartSizeName == true)
                {
                    descriptionFirstPipe = firstPipe.PartSizeName.Replace("mm", "[mm]");
                    descriptionSecondPipe = secondPipe.PartSizeName.Replace("mm", "[mm]");
                }

                // Two lines, higher pipe first: pipe text, DescriptionSuffix, a space, the mode
                // abbreviation with no space after it, then the elevation at the configured
                // precision.
                theCrossingLabelString = theCrossingLabelString +
                    descriptionFirstPipe + settings.DescriptionSuffix + " " + abbrHigh + Formatting.CorrectPrecision(firstPipeXElev, Convert.ToInt32(settings.Precision)) + Environment.NewLine +
                    descriptionSecondPipe + settings.DescriptionSuffix + " " + abbrLow + Formatting.CorrectPrecision(secondPipeXElev, Convert.ToInt32(settings.Precision)) + Environment.NewLine;

                // Separation is taken from elevations rounded to the printed precision, so it
                // matches the printed values: 99.654 and 98.347 at 2 places give 99.65 - 98.35 =
                // 1.30, not the 1.31 the raw difference would round to.
                if (settings.IncludeSeparation == true)
                {
                    double firstElevRounded = Math.Round(firstPipeXElev, Convert.ToInt32(settings.Precision));
                    double secondElevRounded = Math.Round(secondPipeXElev, Convert.ToInt32(settings.Precision));

                    if (settings.LabelSeparationInFeet == false)
                    {
                        if (!pipesConflict)
                        {
                            // The drawing unit marker from GetDwgUnitsLength follows the number;
                            // its brackets are removed by the final replacements.
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " " + Formatting.CorrectPrecision(Math.Abs(firstElevRounded - secondElevRounded), Convert.ToInt32(settings.Precision)) + GetDwgUnitsLength();
                        }
                        else
                        {
                            // A conflict writes a minus sign before the absolute separation and
                            // adds ConflictText on its own line; whether the pipes conflict is
                            // decided by the caller.
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " -" + Formatting.CorrectPrecision(Math.Abs(firstElevRounded - secondElevRounded), Convert.ToInt32(settings.Precision)) + GetDwgUnitsLength() + Environment.NewLine + settings.ConflictText;
                        }
                    }
                    else
                    {
                        if (!pipesConflict)
                        {
                            // The feet-and-inches form carries its own units, so no unit marker is
                            // appended.
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " " + Formatting.ToFeetAndInches(Math.Abs(firstElevRounded - secondElevRounded));
                        }
                        else
                        {
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " -" + Formatting.ToFeetAndInches(Math.Abs(firstElevRounded - secondElevRounded)) + Environment.NewLine + settings.ConflictText;
                        }
                    }
                }

                // Caps are applied after the whole text is built, turning the bracketed markers
                // into [MM] and [M], which the replacements below turn back into lower case.
                if (settings.AllCaps == true)
                {
                    theCrossingLabelString = theCrossingLabelString.ToUpper();
                }

            }
            else
            {
                // Mirror half: secondPipe is the higher pipe, takes the HighPipe mode and is
                // written first.
                string strAbbrHigh = settings.AbbreviationCenterline;
                string strAbbrLow = settings.AbbreviationCenterline;

                // The same four HighPipe offsets as in the first half, applied to secondPipe.
                if (settings.HighPipe == AlignMode.ToOutsideInvert)
                {
                    strAbbrHigh = settings.AbbreviationInvert;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerHeight / 2);
                    }

                    strAbbrHigh = settings.AbbreviationInvertWithWall;
                    secondPipeXElev = secondPipeXElev - secondPipe.WallThickness;
                }
                else if (settings.HighPipe == AlignMode.ToInvert)
                {
                    strAbbrHigh = settings.AbbreviationInvert;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev - (secondPipe.InnerHeight / 2);
                    }

                }
                else if (settings.HighPipe == AlignMode.ToCrown)
                {
                    strAbbrHigh = settings.AbbreviationCrown;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerHeight / 2);
                    }

                }
                else if (settings.HighPipe == AlignMode.ToOutsideCrown)
                {
                    strAbbrHigh = settings.AbbreviationCrown;

                    if (secondPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        secondPipeXElev = secondPipeXElev + (secondPipe.InnerHeight / 2);
                    }

                    strAbbrHigh = settings.AbbreviationCrownWithWall;
                    secondPipeXElev = secondPipeXElev + secondPipe.WallThickness;
                }

                // The LowPipe offsets, applied to firstPipe.
                if (settings.LowPipe == AlignMode.ToOutsideCrown)
                {
                    strAbbrLow = settings.AbbreviationCrown;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerHeight / 2);
                    }

                    strAbbrLow = settings.AbbreviationCrownWithWall;
                    firstPipeXElev = firstPipeXElev + firstPipe.WallThickness;
                }
                else if (settings.LowPipe == AlignMode.ToCrown)
                {
                    strAbbrLow = settings.AbbreviationCrown;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev + (firstPipe.InnerHeight / 2);
                    }

                }
                else if (settings.LowPipe == AlignMode.ToInvert)
                {
                    strAbbrLow = settings.AbbreviationInvert;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerHeight / 2);
                    }

                }
                else if (settings.LowPipe == AlignMode.ToOutsideInvert)
                {
                    strAbbrLow = settings.AbbreviationInvert;

                    if (firstPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerDiameterOrWidth / 2);
                    }
                    else
                    {
                        firstPipeXElev = firstPipeXElev - (firstPipe.InnerHeight / 2);
                    }

                    strAbbrLow = settings.AbbreviationInvertWithWall;
                    firstPipeXElev = firstPipeXElev - firstPipe.WallThickness;
                }

                if (settings.CrossingTitle.Length > 0)
                {
                    theCrossingLabelString = settings.CrossingTitle;
                }
                else
                {
                    theCrossingLabelString = MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingDefaultLabel;
                }

                // Same numbering as in the first half, including the duplicate prompt and the
                // write-back to LabelCounter.
                if (count == "")
                {
                    if (settings.CountCrossings == true)
                    {
                        var crossingLabelList = GetAllCrossingLabels(appData);

                        bool canUseDefaultNumber = true;

                        if (crossingLabelList.Values.Contains(settings.LabelCounter) == true)
                        {
                            canUseDefaultNumber = GenSelectionPrompts.PromptBoolean(Application.DocumentManager.CurrentDocument, string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingCounterNumberExistsDuplicate, settings.LabelCounter), true);
                        }

                        if (canUseDefaultNumber == true)
                        {
                            count = settings.LabelCounter.ToString();
                        }
                        else
                        {
                            int labelCount = 1;

                            while (crossingLabelList.Values.Contains(labelCount) == true)
                            {
                                labelCount++;
                            }

                            count = labelCount.ToString();
                        }

                        theCrossingLabelString = theCrossingLabelString + " " + settings.CountPrefix + count + settings.CountSuffix;
                        settings.LabelCounter = Convert.ToInt32(count) + 1;

                    }
                    else
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                }
                else
                {
                    if ((count == "-1") && (settings.AddUncountedCrossings == false))
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                    else if (settings.CountCrossings == true)
                    {
                        theCrossingLabelString = theCrossingLabelString + " " + settings.CountPrefix + count + settings.CountSuffix;
                    }
                    else
                    {
                        theCrossingLabelString = theCrossingLabelString;
                    }
                }
                theCrossingLabelString += Environment.NewLine;

                // In this half the station text is also skipped when it equals the none keyword in
                // angle brackets.
                if (settings.LabelAlignmentStation == true && alignText != "<" + MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordNone + ">")
                {
                    theCrossingLabelString += alignText;
                }

                // Same check for the surface text.
                if (settings.LabelSurfaceElevation == true && surfText != "<" + MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordNone + ">")
                {
                    theCrossingLabelString += surfText;
                }

                string descriptionFirstPipe = null;
                string descriptionSecondPipe = null;

                if (settings.UsePartSizeName == false)
                {
                    descriptionFirstPipe = firstPipe.Description.Replace("mm", "[mm]");
                    descriptionSecondPipe = secondPipe.Description.Replace("mm", "[mm]");
                }

                if (settings.UsePartSizeName == true)
                {
                    descriptionFirstPipe = firstPipe.PartSizeName.Replace("mm", "[mm]");
                    descriptionSecondPipe = secondPipe.PartSizeName.Replace("mm", "[mm]");
                }

                // Higher pipe first, so the second pipe's line comes before the first pipe's.
                theCrossingLabelString = theCrossingLabelString +
                    descriptionSecondPipe + settings.DescriptionSuffix + " " + strAbbrHigh + Formatting.CorrectPrecision(secondPipeXElev, settings.Precision) + Environment.NewLine +
                    descriptionFirstPipe + settings.DescriptionSuffix + " " + strAbbrLow + Formatting.CorrectPrecision(firstPipeXElev, Convert.ToInt32(settings.Precision)) + Environment.NewLine;

                // In this half the separation uses the adjusted elevations without rounding them
                // first.
                if (settings.IncludeSeparation == true)
                {
                    if (settings.LabelSeparationInFeet == false)
                    {
                        if (!pipesConflict)
                        {
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " " + Formatting.CorrectPrecision(Math.Abs(secondPipeXElev - firstPipeXElev), settings.Precision) + GetDwgUnitsLength();
                        }
                        else
                        {
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " -" + Formatting.CorrectPrecision(Math.Abs(secondPipeXElev - firstPipeXElev), settings.Precision) + GetDwgUnitsLength() + Environment.NewLine + settings.ConflictText;
                        }
                    }
                    else
                    {
                        if (!pipesConflict)
                        {
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " " + Formatting.ToFeetAndInches(Math.Abs(secondPipeXElev - firstPipeXElev));
                        }
                        else
                        {
                            theCrossingLabelString = theCrossingLabelString + settings.SeparationPrefix + " -" + Formatting.ToFeetAndInches(Math.Abs(secondPipeXElev - firstPipeXElev)) + Environment.NewLine + settings.ConflictText;
                        }
                    }
                }

                if (settings.AllCaps == true)
                {
                    theCrossingLabelString = theCrossingLabelString.ToUpper();
                }
            }

            // Runs for both halves: [mm] and [MM] become mm, and [m] and [M] become m.
            theCrossingLabelString = theCrossingLabelString.Replace("[mm]", "mm");
            theCrossingLabelString = theCrossingLabelString.Replace("[MM]", "mm");
            theCrossingLabelString = theCrossingLabelString.Replace("[m]", "m");
            theCrossingLabelString = theCrossingLabelString.Replace("[M]", "m");
            // Every remaining bracket is removed, which turns the feet marker ['] into ' and also
            // strips brackets from titles, descriptions or any other passed text.
            theCrossingLabelString = theCrossingLabelString.Replace("[", "").Replace("]", "");

            return theCrossingLabelString;
        }

        /// <summary>
        /// Adjusts the pipe crossing elevation based on the label settings
        /// </summary>
        public static double AdjustElevationToInvertSelection(double pipeCrossingElev, Pipe pipe, AlignMode location, SettingsCrossingPipeTable settings, ref string abbrHigh, bool outWall = false)
        {
            // Only ToInvert and ToCrown change anything. Every other mode, ToOutsideInvert and
            // ToOutsideCrown included, returns the elevation unchanged with an empty abbreviation;
            // the wall offset comes only from outWall.
            abbrHigh = "";

            if (location == AlignMode.ToInvert)
            {
                abbrHigh = settings.AbbreviationInvert;

                // Inner diameter for circular sections, InnerHeight for every other shape.
                if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                {
                    pipeCrossingElev = pipeCrossingElev - (pipe.InnerDiameterOrWidth / 2);
                }
                else
                {
                    pipeCrossingElev = pipeCrossingElev - (pipe.InnerHeight / 2);
                }

                // outWall moves on by the wall thickness below the invert and switches to the
                // with-wall abbreviation.
                if (outWall == true)
                {
                    abbrHigh = settings.AbbreviationInvertWithWall;
                    pipeCrossingElev = pipeCrossingElev - pipe.WallThickness;
                }
            }
            else if (location == AlignMode.ToCrown)
            {
                // Crown example: 99.4 for a box of inner height 1.2, with outWall and a wall of
                // 0.1, gives 99.4 + 0.6 + 0.1 = 100.1.
                abbrHigh = settings.AbbreviationCrown;

                if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                {
                    pipeCrossingElev = pipeCrossingElev + (pipe.InnerDiameterOrWidth / 2);
                }
                else
                {
                    pipeCrossingElev = pipeCrossingElev + (pipe.InnerHeight / 2);
                }

                if (outWall == true)
                {
                    abbrHigh = settings.AbbreviationCrownWithWall;
                    pipeCrossingElev = pipeCrossingElev + pipe.WallThickness;
                }
            }

            return pipeCrossingElev;
        }

        /// <summary>
        /// Collects the crossing label MLeaders in the drawing with their stored counters, keyed
        /// and ordered by ObjectId. An empty list comes back when SelectAll finds nothing, with a
        /// command line message unless suppressErrorMessage is set. GenerateLabelText uses the
        /// values to find taken numbers, and the first CreateCrossingTable overload takes the list
        /// as its rows.
        /// </summary>
        public static SortedList<ObjectId, int> GetAllCrossingLabels(FlexAppData appData, bool suppressErrorMessage = false)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

            SortedList<ObjectId, int> crossingList = new SortedList<ObjectId, int>();

            // This transaction only reads and is disposed without a commit.
            using (Transaction Tx = acDoc.TransactionManager.StartTransaction())
            {
                // Select all entities in the drawing
                PromptSelectionResult psr = acEd.SelectAll();

                // SelectAll reports a non-OK status when nothing is selectable.
                if (psr.Status == PromptStatus.OK)
                {
                    foreach (ObjectId id in psr.Value.GetObjectIds())
                    {
                        Entity thisEnt = id.GetObject(OpenMode.ForRead) as Entity;

                        // Exact type test: only MLeader itself qualifies, and only when
                        // CheckForXData accepts its extended data.
                        if (thisEnt.GetType() == typeof(MLeader) && GenPipeNetworkFunctions.CheckForXData(id, true, false, false, false, false, appData) == true)
                        {
                            // A label without stored counter text comes back as the default pair,
                            // ObjectId.Null and 0; the key check lets at most one such entry into
                            // the list.
                            KeyValuePair<ObjectId, int> crossingResult = GetCrossingNumber(id, appData);
                            if (!crossingList.ContainsKey(crossingResult.Key))
                            {
                                // Duplicate keys are ignored here as well.
                                try
                                {
                                    crossingList.Add(crossingResult.Key, crossingResult.Value);
                                }
                                catch (ArgumentException)
                                {
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!suppressErrorMessage)
                    {
                        acEd.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingNoLabelsInDrawing);
                    }
                }
            }

            return crossingList;
        }

        /// <summary>
        /// Reads the counter text stored in the MLeader's extended data and pairs it with the
        /// MLeader id. Missing counter text gives the default pair, ObjectId.Null and 0; text that
        /// is not an integer makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public static KeyValuePair<ObjectId, int> GetCrossingNumber(ObjectId mlId, FlexAppData appData)
        {
            string labelCounterText = GenPipeNetworkFunctions.XDATAGetAssociatedCounter(mlId, appData);
            KeyValuePair<ObjectId, int> crossingNumber = new KeyValuePair<ObjectId, int>();

            if (labelCounterText != null)
            {
                // The counter text is read a second time for the conversion.
                crossingNumber = new KeyValuePair<ObjectId, int>(mlId,
                                                               Convert.ToInt32(GenPipeNetworkFunctions.XDATAGetAssociatedCounter(mlId, appData)));
            }

            return crossingNumber;
        }

        /// <summary>
        /// Returns the drawing's length unit marker for metres or feet
        /// </summary>
        public static string GetDwgUnitsLength()
        {
            // The bracketed markers let GenerateLabelText restore them after AllCaps. Units other
            // than metres and feet give null, which adds nothing when concatenated.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            string unitsText = null;

            if (civilDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Meters)
            {
                unitsText = "[m]";
            }
            else if (civilDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Feet)
            {
                unitsText = "[']";
            }

            return unitsText;
        }

        /// <summary>
        /// Uses the implied selection if available; otherwise prompts for crossing labels.
        /// </summary>
        public static void PickFirst()
        {
            // Works on the active document's editor. The result is left in
            // PipeNetworkToolsGlobals.acSSet for whatever runs next, not returned.
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptSelectionResult psr = null;

            // Objects already selected before the command count as the selection when present.
            psr = ed.SelectImplied();

            if (psr.Status == PromptStatus.OK)
            {
                ed.WriteMessage(Environment.NewLine + string.Format((psr.Value.Count == 1 ? MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageObjectSelectedCountSingle : MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageObjectSelectedCountMultiple), psr.Value.Count));
                PipeNetworkToolsGlobals.acSSet = psr.Value;
            }
            else
            {
                ObjectId[] collection = null;
                // Clears any implied selection before prompting.
                ed.SetImpliedSelection(collection);

                PromptSelectionOptions selectionOpts = new PromptSelectionOptions();
                selectionOpts.MessageForAdding = Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.PromptStrings.PromptSelectCrossingLabels + ": ";
                psr = ed.GetSelection(selectionOpts);
                if (psr.Status == PromptStatus.OK)
                {
                    ed.WriteMessage(Environment.NewLine + string.Format((psr.Value.Count == 1 ? MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageObjectSelectedCountSingle : MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageObjectSelectedCountMultiple), psr.Value.Count));
                    PipeNetworkToolsGlobals.acSSet = psr.Value;
                }
                else
                {
                    // A cancelled or failed prompt leaves the global set null, which later code
                    // has to check.
                    PipeNetworkToolsGlobals.acSSet = null;
                }
            }
        }

        /// <summary>
        /// Builds a table from label ids and counters, recomputing each crossing from the pipe,
        /// surface and alignment handles stored on the label. Row 0 holds the heading, row 1 the
        /// column headers and each later row one label. Returns ObjectId.Null when the user cancels
        /// the insertion point.
        /// </summary>
        public static ObjectId CreateCrossingTable(SortedList<ObjectId, int> labelList, SettingsCrossingPipeTable settings, FlexAppData appData)
        {

            ObjectId tableId = ObjectId.Null;

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            List<ArrayList> datalist = new List<ArrayList>();

            foreach (KeyValuePair<ObjectId, int> kp in labelList)
            {
                ObjectId mlId = kp.Key;
                // Row layout read below by index: 0 the label id, 1 the counter, 2 and 3 the two
                // pipe handles, 4 the surface handle, 5 the alignment handle.
                var crossing = new ArrayList
                {
                    kp.Key, kp.Value, GenPipeNetworkFunctions.XDATAGetAssociatedPipe1Handle(mlId, false, appData), GenPipeNetworkFunctions.XDATAGetAssociatedPipe2Handle(mlId, appData), GenPipeNetworkFunctions.XDATAGetAssociatedSurface(mlId, appData), GenAlignmentFunctions.XDATAGetAssociatedAlignHandle(mlId, appData.AppName)
                };
                datalist.Add(crossing);
            }

            // Ordered by the counter's text, so the order is lexical: 10 sorts before 2.
            datalist.Sort((x, y) => string.Compare(x[1].ToString(), y[1].ToString()));

            // Keys are the configured column positions, so columns appear in index order; two
            // columns with the same index make Add throw an ArgumentException.
            SortedList<int, string> columnList = new SortedList<int, string>();

            // Setup column list
            if (settings.ShowCounter.Value)
            {
                columnList.Add(settings.ShowCounterColumnIndex, settings.ShowCounterColumnHeader);
            }

            if (settings.ShowAlignment.Value)
            {
                columnList.Add(settings.ShowAlignmentColumnIndex, settings.ShowAlignmentColumnHeader);
            }

            if (settings.ShowOffset.Value)
            {
                columnList.Add(settings.ShowOffsetColumnIndex, settings.ShowOffsetColumnHeader);
            }

            if (settings.ShowSurface.Value)
            {
                columnList.Add(settings.ShowSurfaceColumnIndex, settings.ShowSurfaceColumnHeader);
            }

            if (settings.ShowSeparation.Value)
            {
                columnList.Add(settings.ShowSeparationColumnIndex, settings.ShowSeparationColumnHeader);
            }

            // The higher and lower pipe columns are added whatever the Show flags say.
            columnList.Add(settings.ShowHighPipeColumnIndex, settings.HigherPipeColumnHeader);
            columnList.Add(settings.ShowLowPipeColumnIndex, settings.LowerPipeColumnHeader);


            // Build the table
            double dwgScale = 1;
            // AllCaps must hold a value, since Value is read directly.
            bool allCaps = settings.AllCaps.Value;
            bool scaleTodwg = true;
            string tabelLayer = settings.TableLayer;
            string tabelStyle = settings.TableStyle;

            // A missing layer falls back to 0 and a missing table style to Standard, each with a
            // message.
            if (GenACADFunctions.doesLayerExist(settings.TableLayer) == true)
            {
                tabelLayer = settings.TableLayer;
            }
            else
            {
                acEd.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingLayerDoesntExist, settings.TableLayer));
                tabelLayer = "0";
            }

            if (GenACADFunctions.doesTableStyleExist(settings.TableStyle) == true)
            {
                tabelStyle = settings.TableStyle;
            }
            else
            {
                acEd.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingTableStyleDoesntExist, settings.TableStyle));
                tabelStyle = "Standard";
            }

            using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)Tx.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
                ObjectId acBlkRecId = acCurDb.CurrentSpaceId;
                BlockTableRecord acBlkTblRec = acBlkRecId.GetObject(OpenMode.ForWrite) as BlockTableRecord;

                // Grab the insertion point
                PromptPointResult pPtRes = acEd.GetPoint(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.PromptStrings.PromptPickTableInsertionPoint + ": ");
                // Cancelling returns Null; the transaction is disposed uncommitted, so nothing is
                // added.
                if (pPtRes.Status != PromptStatus.OK)
                {
                    return tableId;
                }

                acBlkTbl = (BlockTable)Tx.GetObject(acDoc.Database.BlockTableId, OpenMode.ForRead);
                Table acTable = new Table();
                acTable.SetDatabaseDefaults();

                var btestyleId = GenACADFunctions.GetTableStyleID(tabelStyle);
                TableStyle btestyle = btestyleId.GetObject(OpenMode.ForRead) as TableStyle;
                if (btestyle.ObjectId == ObjectId.Null)
                {
                    acTable.TableStyle = acCurDb.Tablestyle;
                }
                else
                {
                    acTable.TableStyle = btestyle.ObjectId;
                }
                acTable.Position = pPtRes.Value;

                acTable.TableStyle = btestyle.ObjectId;

                // One title row and one header row above one row per label.
                acTable.SetSize(labelList.Count + 2, columnList.Count);

                // With dwgScale fixed at 1, both branches give the style's title row text height.
                if (scaleTodwg == true)
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow) * dwgScale;
                }
                else
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow);
                }

                // The heading goes in the top-left cell with the style's title row text style.
                acTable.Cells[0, 0].TextString = ApplyCaps(settings.TableHeading, allCaps);
                acTable.Cells[0, 0].TextStyleId = btestyle.TextStyle(RowType.TitleRow);

                // Create a temp MText entity
                MText tempMText = new MText();
                // Hidden MText used to measure how wide each cell's text renders; it is appended
                // to the current space in this transaction and erased before the commit.
                tempMText.SetDatabaseDefaults();
                tempMText.Location = new Point3d(0, 0, 0);
                tempMText.Contents = "";
                tempMText.Visible = false;

                acBlkTblRec.AppendEntity(tempMText);
                Tx.AddNewlyCreatedDBObject(tempMText, true);

                // i is the table row: 1 is the header row, and each later row reads datalist[i -
                // 2].
                for (int i = 1; i <= datalist.Count + 1; i++)
                {
                    // Reset for every row, so a row whose crossing cannot be found keeps blanks,
                    // zeros and null pipes.
                    ObjectId alignId = ObjectId.Null;
                    ObjectId surfaceId = ObjectId.Null;
                    double surfaceElev = 0;
                    bool ret = false;
                    Pipe firstPipe = null;
                    Pipe secondPipe = null;
                    double station = 0;
                    double offset = 0;
                    string abbrHigh = "";
                    double highElev = 0;
                    string abbrLow = "";
                    double lowElev = 0;
                    string separationText = "";
                    Pipe pipeHigh = null;
                    Pipe pipeLow = null;

                    if (i > 1)
                    {
                        // Handles stored on the label are turned back into ids in the current
                        // drawing.
                        ObjectId firstPipeId = GenACADFunctions.GetObjectIdFromHandle(datalist[i - 2][2].ToString());
                        ObjectId secondPipeId = GenACADFunctions.GetObjectIdFromHandle(datalist[i - 2][3].ToString());
                        surfaceId = GenACADFunctions.GetObjectIdFromHandle(datalist[i - 2][4].ToString());
                        alignId = GenACADFunctions.GetObjectIdFromHandle(datalist[i - 2][5].ToString());

                        // A null result, when a helper curve could not be made, becomes an empty
                        // loop. With several crossing points each pass overwrites the row values,
                        // so the last point wins.
                        foreach (Point3d crossingPt in GetPipeCrossingPoints(firstPipeId, secondPipeId, ref ret, ref firstPipe, ref secondPipe, 0.05) ?? new Point3dCollection())
                        {
                            if (surfaceId != ObjectId.Null)
                            {
                                surfaceElev = GenSurfaceFunctions.GetSurfaceElevationAtPoint(surfaceId, crossingPt);
                            }

                            if (alignId != ObjectId.Null)
                            {
                                GenAlignmentFunctions.GetAlignmentStationAtPoint(alignId, crossingPt, ref station, ref offset);
                            }

                            // Plan distances from each pipe's start feed
                            // GetPipeCrossingCenterlineElev.
                            double firstDist = GenPipeNetworkFunctions.GetDistanceFromPointToPipeStart(firstPipe, new Point2d(crossingPt.X, crossingPt.Y));
                            double secondDist = GenPipeNetworkFunctions.GetDistanceFromPointToPipeStart(secondPipe, new Point2d(crossingPt.X, crossingPt.Y));
                            double firstCenterElev = GetPipeCrossingCenterlineElev(firstPipe, firstDist);
                            double secondCenterElev = GetPipeCrossingCenterlineElev(secondPipe, secondDist);
                            double highCenterElev;
                            double lowCenterElev;

                            // Strict test: equal centerline elevations make the second pipe the
                            // higher one.
                            if (firstCenterElev > secondCenterElev)
                            {
                                pipeHigh = firstPipe;
                                pipeLow = secondPipe;
                                highCenterElev = firstCenterElev;
                                lowCenterElev = secondCenterElev;
                            }
                            else
                            {
                                pipeHigh = secondPipe;
                                pipeLow = firstPipe;
                                highCenterElev = secondCenterElev;
                                lowCenterElev = firstCenterElev;
                            }

                            // Called without outWall, so the outside invert and outside crown
                            // modes leave the centerline value with an empty abbreviation.
                            highElev = AdjustElevationToInvertSelection(highCenterElev, pipeHigh, settings.HigherPipe, settings, ref abbrHigh);
                            lowElev = AdjustElevationToInvertSelection(lowCenterElev, pipeLow, settings.LowerPipe, settings, ref abbrLow);

                            // Separation comes from the rounded elevations, as in the first half
                            // of GenerateLabelText.
                            double highElevRounded = Math.Round(highElev, Convert.ToInt32(settings.Precision));
                            double lowElevRounded = Math.Round(lowElev, Convert.ToInt32(settings.Precision));

                            if (settings.ShowSeparationInFeet == false)
                            {
                                separationText = Formatting.CorrectPrecision(Math.Abs(highElevRounded - lowElevRounded), Convert.ToInt32(settings.Precision)) + GetDwgUnitsLength();
                            }
                            else
                            {
                                separationText = Formatting.ToFeetAndInches(Math.Abs(highElevRounded - lowElevRounded));
                            }
                        }
                    }

                    for (int x = 0; x <= columnList.Count - 1; x++)
                    {
                        if (i == 1)
                        {
                            // Header row cells take the column titles, with caps following the
                            // table's AllCaps setting.
                            acTable.Cells[i, x].TextString = ApplyCaps(columnList.Values[x], allCaps);
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.HeaderRow);
                        }
                        else
                        {
                            string text = columnList.Values[x];
                            string theText = "";

                            if (text != null)
                            {
                                // Columns are told apart by comparing header text; if two shown
                                // columns share a header, both take the first matching branch.
                                if (text == settings.ShowCounterColumnHeader)
                                {
                                    theText = datalist[i - 2][1].ToString();
                                }
                                else if (text == settings.ShowAlignmentColumnHeader)
                                {
                                    if (alignId == ObjectId.Null)
                                    {
                                        theText = "";
                                    }
                                    else
                                    {
                                        // Station and offset are written with default ToString
                                        // formatting, not the configured precision.
                                        theText = station.ToString();
                                    }
                                }
                                else if (text == settings.ShowOffsetColumnHeader)
                                {
                                    if (alignId == ObjectId.Null)
                                    {
                                        theText = "";
                                    }
                                    else
                                    {
                                        theText = offset.ToString();
                                    }
                                }
                                else if (text == settings.ShowSurfaceColumnHeader)
                                {
                                    if (surfaceId == ObjectId.Null)
                                    {
                                        theText = "";
                                    }
                                    else if (!double.IsNaN(surfaceElev))
                                    {
                                        theText = surfaceElev.ToString();
                                    }
                                    else
                                    {
                                        theText = "";
                                    }

                                }
                                else if (text == settings.ShowSeparationColumnHeader)
                                {
                                    theText = separationText;
                                }
                                else if (text == settings.HigherPipeColumnHeader)
                                {
                                    // Part size name wins when both flags are set; with neither,
                                    // the cell holds only a line break, the abbreviation and the
                                    // elevation.
                                    if (settings.UsePartSizename.Value)
                                    {
                                        theText = pipeHigh?.PartSizeName;
                                    }
                                    else if (settings.UseDescription.Value)
                                    {
                                        theText = pipeHigh?.Description;
                                    }

                                    // When no crossing was found pipeHigh is null, so the cell
                                    // shows a line break, an empty abbreviation and 0.
                                    theText = theText + Environment.NewLine + abbrHigh + highElev.ToString();
                                }
                                else if (text == settings.LowerPipeColumnHeader)
                                {
                                    if (settings.UsePartSizename.Value)
                                    {
                                        theText = pipeLow?.PartSizeName;
                                    }
                                    else if (settings.UseDescription.Value)
                                    {
                                        theText = pipeLow?.Description;
                                    }

                                    theText = theText + Environment.NewLine + abbrLow + lowElev.ToString();
                                }
                            }

                            acTable.Cells[i, x].TextString = ApplyCaps(theText, allCaps);
                            // Data cells use the style's data row text style.
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.DataRow);
                        }

                        // Columns only grow: when the measured width exceeds the column's, the
                        // column becomes 1.2 times that width, so 40 units of text in a 30-unit
                        // column give 48. A zero measured width leaves the column alone.
                        tempMText.Contents = acTable.Cells[i, x].Contents[0].TextString;
                        if (tempMText.ActualWidth > 0 && acTable.Columns[x].Width < tempMText.ActualWidth)
                        {
                            acTable.Columns[x].Width = tempMText.ActualWidth * 1.2;
                            tempMText.Contents = "";
                        }
                    }
                }

                // The measuring text is erased before the table is added, so only the table stays
                // in the drawing.
                tempMText.Erase();
                acTable.Layer = tabelLayer;
                // Layout is generated before the table is appended to the current space.
                acTable.GenerateLayout();

                acBlkTblRec.AppendEntity(acTable);
                Tx.AddNewlyCreatedDBObject(acTable, true);

                tableId = acTable.Id;

                Tx.Commit();
            }

            return tableId;
        }

        /// <summary>
        /// Builds the table straight from label objects, without recomputing crossings. It prompts
        /// for a point only when insertionPoint is null and returns ObjectId.Null when none is
        /// picked. Cell values come from each label's alignment, surface and crossing objects.
        /// </summary>
        public static ObjectId CreateCrossingTable(List<IPipeCrossingLabel> labelList, SettingsCrossingPipeTable settings, IPoint insertionPoint = null)
        {
            ObjectId retVal = ObjectId.Null;

            SortedList<int, string> columnList = new SortedList<int, string>();

            // Setup column list
            if (settings.ShowCounter.Value)
            {
                columnList.Add(settings.ShowCounterColumnIndex, settings.ShowCounterColumnHeader);
            }

            if (settings.ShowAlignment.Value)
            {
                columnList.Add(settings.ShowAlignmentColumnIndex, settings.ShowAlignmentColumnHeader);
            }

            if (settings.ShowOffset.Value)
            {
                columnList.Add(settings.ShowOffsetColumnIndex, settings.ShowOffsetColumnHeader);
            }

            if (settings.ShowSurface.Value)
            {
                columnList.Add(settings.ShowSurfaceColumnIndex, settings.ShowSurfaceColumnHeader);
            }

            if (settings.ShowSeparation.Value)
            {
                columnList.Add(settings.ShowSeparationColumnIndex, settings.ShowSeparationColumnHeader);
            }

            // The higher and lower pipe columns are added whatever the Show flags say.
            columnList.Add(settings.ShowHighPipeColumnIndex, settings.HigherPipeColumnHeader);
            columnList.Add(settings.ShowLowPipeColumnIndex, settings.LowerPipeColumnHeader);

            // Build the table
            double dwgScale = 1;
            bool allCaps = settings.AllCaps.Value;
            bool scaleTodwg = true;
            string tabelLayer = settings.TableLayer;
            string tabelStyle = settings.TableStyle;

            if (GenACADFunctions.doesLayerExist(settings.TableLayer) == true)
            {
                tabelLayer = settings.TableLayer;
            }
            else
            {
                PipeNetworkToolsCore.Classes.AutoCAD.Active.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingLayerDoesntExist, settings.TableLayer));
                tabelLayer = "0";
            }

            if (GenACADFunctions.doesTableStyleExist(settings.TableStyle) == true)
            {
                tabelStyle = settings.TableStyle;
            }
            else
            {
                PipeNetworkToolsCore.Classes.AutoCAD.Active.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingTableStyleDoesntExist, settings.TableStyle));
                tabelStyle = "Standard";
            }

            // Runs through UsingTransactionCommit; the early return below leaves the callback with
            // retVal still Null.
            PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(PipeNetworkToolsCore.Classes.AutoCAD.Active.Database, acTrans =>
            {
                BlockTable acBlkTbl = (BlockTable)acTrans.GetObject(PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord acBlkTblRec = PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite) as BlockTableRecord;

                // Grab the insertion point
                if (insertionPoint == null)
                {
                    PromptPointResult pPtRes = PipeNetworkToolsCore.Classes.AutoCAD.Active.Editor.GetPoint(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.PromptStrings.PromptPickTableInsertionPoint + ": ");
                    if (pPtRes.Status == PromptStatus.OK)
                    {
                        insertionPoint = new PipeNetworkToolsCore.Objects.Point(pPtRes.Value);
                    }
                }

                if (insertionPoint == null)
                {
                    return;
                }

                acBlkTbl = (BlockTable)acTrans.GetObject(PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.BlockTableId, OpenMode.ForRead);
                Table acTable = new Table();
                acTable.SetDatabaseDefaults();

                TableStyle btestyle = GenACADFunctions.GetTableStyleID(tabelStyle).GetObject(OpenMode.ForRead) as TableStyle;
                if (btestyle.ObjectId == ObjectId.Null)
                {
                    acTable.TableStyle = PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.Tablestyle;
                }
                else
                {
                    acTable.TableStyle = btestyle.ObjectId;
                }
                // insertionPoint must be a PipeNetworkToolsCore.Objects.Point here, or the cast
                // throws.
                acTable.Position = ((PipeNetworkToolsCore.Objects.Point)insertionPoint).AsPoint3d;

                acTable.TableStyle = btestyle.ObjectId;

                acTable.SetSize(labelList.Count + 2, columnList.Count);

                if (scaleTodwg == true)
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow) * dwgScale;
                }
                else
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow);
                }

                acTable.Cells[0, 0].TextString = ApplyCaps(settings.TableHeading, allCaps);
                acTable.Cells[0, 0].TextStyleId = btestyle.TextStyle(RowType.TitleRow);

                // Create a temp MText entity
                MText tempMText = new MText();
                tempMText.SetDatabaseDefaults();
                tempMText.Location = new Point3d(0, 0, 0);
                tempMText.Contents = "";
                tempMText.Visible = false;
                // The measuring MText starts with the data row style and height; it is switched
                // between header and data styles for each row so widths match the cell text.
                tempMText.TextStyleId = btestyle.TextStyle(RowType.DataRow);
                tempMText.TextHeight = btestyle.TextHeight(RowType.DataRow);

                acBlkTblRec.AppendEntity(tempMText);
                acTrans.AddNewlyCreatedDBObject(tempMText, true);

                for (int i = 1; i <= labelList.Count + 1; i++)
                {
                    for (int x = 0; x <= columnList.Count - 1; x++)
                    {
                        if (i == 1)
                        {
                            tempMText.TextStyleId = btestyle.TextStyle(RowType.HeaderRow);
                            tempMText.TextHeight = btestyle.TextHeight(RowType.HeaderRow);
                            acTable.Cells[i, x].TextString = ApplyCaps(columnList.Values[x], allCaps);
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.HeaderRow);
                        }
                        else
                        {
                            tempMText.TextStyleId = btestyle.TextStyle(RowType.DataRow);
                            tempMText.TextHeight = btestyle.TextHeight(RowType.DataRow);
                            string text = columnList.Values[x];
                            string theText = "";
                            // Each item must be a CrossingLabel; any other IPipeCrossingLabel
                            // becomes null through the as cast.
                            IPipeCrossingLabel label = labelList[i - 2] as PipeNetworkToolsCore.Objects.Labels.CrossingLabel;

                            if (text != null)
                            {
                                if (text == settings.ShowCounterColumnHeader)
                                {
                                    theText = label.CrossingNumber.ToString();
                                }
                                else if (text == settings.ShowAlignmentColumnHeader)
                                {
                                    // Labels that are not drawn show the override text only when
                                    // ShowNonCrossingLabelsInTable is on; otherwise the cell stays
                                    // blank.
                                    if (label.IsDrawn)
                                    {
                                        if (label.Alignment == null)
                                        {
                                            theText = "";
                                        }
                                        else if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // The station is the first item of
                                            // StationOffsetAtPoint at the crossing location,
                                            // formatted as a station.
                                            theText = Formatting.ConvertToStation(label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item1, settings.Precision);
                                        }
                                        else
                                        {
                                            theText = Formatting.ConvertToStation(label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item1, settings.Precision);
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideAlignmentInTableText;
                                    }
                                }
                                else if (text == settings.ShowOffsetColumnHeader)
                                {
                                    if (label.IsDrawn)
                                    {
                                        if (label.Alignment == null)
                                        {
                                            theText = "";
                                        }
                                        else if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // The offset is the second item. Positive offsets are
                                            // marked R, and zero or negative ones L, with the sign
                                            // kept in the number.
                                            theText = Formatting.CorrectPrecision(label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item2, settings.Precision) + " " +
                                                (label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item2 > 0 ? "R" : "L");
                                        }
                                        else
                                        {
                                            theText = Formatting.CorrectPrecision(label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item2, settings.Precision) + " " +
                                                (label.Alignment.StationOffsetAtPoint(label.PipeCrossing.CrossingLocation).Item2 > 0 ? "R" : "L");
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideAlignmentOffsetInTableText;
                                    }
                                }
                                else if (text == settings.ShowSurfaceColumnHeader)
                                {
                                    if (label.IsDrawn)
                                    {
                                        if (label.Surface == null)
                                        {
                                            theText = "";
                                        }
                                        else if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // Surface elevation at the crossing location, at the
                                            // table's precision.
                                            theText = Formatting.CorrectPrecision(label.Surface.ElevationAtLocation(label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                        else
                                        {
                                            theText = Formatting.CorrectPrecision(label.Surface.ElevationAtLocation(label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideSurfaceInTableText;
                                    }
                                }
                                else if (text == settings.ShowSeparationColumnHeader)
                                {
                                    if (label.IsDrawn)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // Separation is read from the crossing object rather
                                            // than computed here.
                                            theText = Formatting.CorrectPrecision(label.PipeCrossing.SeparationDistance, settings.Precision);
                                        }
                                        else
                                        {
                                            theText = Formatting.CorrectPrecision(label.PipeCrossing.SeparationDistance, settings.Precision);
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideSeparationInTableText;
                                    }
                                }
                                else if (text == settings.HigherPipeColumnHeader)
                                {
                                    if (label.IsDrawn)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // Higher pipe cell: description, a space, the mode
                                            // abbreviation from the table settings, then the
                                            // pipe's elevation for that mode at the crossing
                                            // location.
                                            theText = label.PipeCrossing.HigherPipe.Description + " " + GetElevationAbbreviation(settings.HigherPipe, settings) + Formatting.CorrectPrecision(label.PipeCrossing.HigherPipe.GetElevationAtPoint(settings.HigherPipe, label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                        else
                                        {
                                            theText = label.PipeCrossing.HigherPipe.Description + " " + GetElevationAbbreviation(settings.HigherPipe, settings) + Formatting.CorrectPrecision(label.PipeCrossing.HigherPipe.GetElevationAtPoint(settings.HigherPipe, label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideHigherPipeInTableText;
                                    }
                                }
                                else if (text == settings.LowerPipeColumnHeader)
                                {
                                    if (label.IsDrawn)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            theText = label.PipeCrossing.LowerPipe.Description + " " + GetElevationAbbreviation(settings.LowerPipe, settings) + Formatting.CorrectPrecision(label.PipeCrossing.LowerPipe.GetElevationAtPoint(settings.LowerPipe, label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                        else
                                        {
                                            theText = label.PipeCrossing.LowerPipe.Description + " " + GetElevationAbbreviation(settings.LowerPipe, settings) + Formatting.CorrectPrecision(label.PipeCrossing.LowerPipe.GetElevationAtPoint(settings.LowerPipe, label.PipeCrossing.CrossingLocation), settings.Precision);
                                        }
                                    }
                                    else if (settings.ShowNonCrossingLabelsInTable)
                                    {
                                        theText = settings.OverrideLowerPipeInTableText;
                                    }
                                }
                            }

                            if (settings.UseCrossingPipeLabelSettings.Value)
                            {
                                acTable.Cells[i, x].TextString = ApplyCaps(theText, settings.AllCaps ?? true);
                            }
                            else
                            {
                                acTable.Cells[i, x].TextString = ApplyCaps(theText, settings.AllCaps.Value);
                            }
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.DataRow);
                        }

                        // Same grow-only width rule as in the other table builders.
                        tempMText.Contents = acTable.Cells[i, x].Contents[0].TextString;
                        if (tempMText.ActualWidth > 0 && acTable.Columns[x].Width < tempMText.ActualWidth)
                        {
                            acTable.Columns[x].Width = tempMText.ActualWidth * 1.2;
                            tempMText.Contents = "";
                        }
                    }
                }

                tempMText.Erase();
                acTable.Layer = tabelLayer;
                acTable.GenerateLayout();

                acBlkTblRec.AppendEntity(acTable);
                acTrans.AddNewlyCreatedDBObject(acTable, true);

                // Set inside the callback and returned after it; it stays Null when no point was
                // picked.
                retVal = acTable.Id;
            });

            return retVal;
        }

        public static MELMEVEX_Resources.Interfaces.IAcadTable CreateCrossingTableObject(List<MELMEVEX_Resources.Interfaces.Labels.IPipeCrossingLabel> labelList, SettingsCrossingPipeTable settings, IPoint insertionPoint = null)
        {
            // Wraps whatever id CreateCrossingTable returns, including ObjectId.Null after a
            // cancelled pick.
            return new PipeNetworkToolsCore.Objects.AcadTable(CreateCrossingTable(labelList, settings, insertionPoint));
        }

        /// <summary>
        /// Builds the table from CrossingLabel objects, reading the values each label stores. Table
        /// settings choose the columns, layer and style. When UseCrossingPipeLabelSettings is on,
        /// precision, mode abbreviations and caps come from pipeSettings instead of the table
        /// settings.
        /// </summary>
        public static ObjectId CreateCrossingTable(List<PipeNetworkToolsCore.Objects.Labels.CrossingLabel> labelList, SettingsCrossingPipeTable settings, SettingsCrossingPipeLabel pipeSettings, FlexAppData appData, Point3d? insertionPoint = null)
        {

            ObjectId tableId = ObjectId.Null;

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            foreach (var X in labelList)
            {
                // Every label is handed pipeSettings before any value is read, so each label's
                // CrossingPipeLabelSettings below is pipeSettings itself; the caller's label
                // objects are changed.
                X.CrossingPipeLabelSettings = pipeSettings;
            }

            SortedList<int, string> columnList = new SortedList<int, string>();

            // Setup column list
            if (settings.ShowCounter.Value)
            {
                columnList.Add(settings.ShowCounterColumnIndex, settings.ShowCounterColumnHeader);
            }

            if (settings.ShowAlignment.Value)
            {
                columnList.Add(settings.ShowAlignmentColumnIndex, settings.ShowAlignmentColumnHeader);
            }

            if (settings.ShowOffset.Value)
            {
                columnList.Add(settings.ShowOffsetColumnIndex, settings.ShowOffsetColumnHeader);
            }

            if (settings.ShowSurface.Value)
            {
                columnList.Add(settings.ShowSurfaceColumnIndex, settings.ShowSurfaceColumnHeader);
            }

            if (settings.ShowSeparation.Value)
            {
                columnList.Add(settings.ShowSeparationColumnIndex, settings.ShowSeparationColumnHeader);
            }

            columnList.Add(settings.ShowHighPipeColumnIndex, settings.HigherPipeColumnHeader);
            columnList.Add(settings.ShowLowPipeColumnIndex, settings.LowerPipeColumnHeader);

            // Build the table
            double dwgScale = 1;
            bool allCaps = settings.AllCaps.Value;
            bool scaleTodwg = true;
            string tabelLayer = settings.TableLayer;
            string tabelStyle = settings.TableStyle;

            if (GenACADFunctions.doesLayerExist(settings.TableLayer) == true)
            {
                tabelLayer = settings.TableLayer;
            }
            else
            {
                acEd.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingLayerDoesntExist, settings.TableLayer));
                tabelLayer = "0";
            }

            if (GenACADFunctions.doesTableStyleExist(settings.TableStyle) == true)
            {
                tabelStyle = settings.TableStyle;
            }
            else
            {
                acEd.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageCrossingTableStyleDoesntExist, settings.TableStyle));
                tabelStyle = "Standard";
            }

            using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)Tx.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
                ObjectId acBlkRecId = acCurDb.CurrentSpaceId;
                BlockTableRecord acBlkTblRec = acBlkRecId.GetObject(OpenMode.ForWrite) as BlockTableRecord;

                // Grab the insertion point
                if (insertionPoint == null)
                {
                    PromptPointResult pPtRes = acEd.GetPoint(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.PromptStrings.PromptPickTableInsertionPoint + ": ");
                    if (pPtRes.Status != PromptStatus.OK)
                    {
                        // Cancelling returns Null before anything is added; the transaction is
                        // disposed uncommitted.
                        return tableId;
                    }

                    // A picked point replaces the missing argument, so the table placement below
                    // reads one point in both cases.
                    insertionPoint = pPtRes.Value;
                }

                acBlkTbl = (BlockTable)Tx.GetObject(acDoc.Database.BlockTableId, OpenMode.ForRead);
                Table acTable = new Table();
                acTable.SetDatabaseDefaults();

                var btestyleId = GenACADFunctions.GetTableStyleID(tabelStyle);
                TableStyle btestyle = btestyleId.GetObject(OpenMode.ForRead) as TableStyle;
                if (btestyle.ObjectId == ObjectId.Null)
                {
                    acTable.TableStyle = acCurDb.Tablestyle;
                }
                else
                {
                    acTable.TableStyle = btestyle.ObjectId;
                }
                acTable.Position = insertionPoint.Value;

                acTable.TableStyle = btestyle.ObjectId;

                // One title row and one header row above one row per label.
                acTable.SetSize(labelList.Count + 2, columnList.Count);

                if (scaleTodwg == true)
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow) * dwgScale;
                }
                else
                {
                    acTable.Cells[0, 0].TextHeight = btestyle.TextHeight(RowType.TitleRow);
                }

                acTable.Cells[0, 0].TextString = ApplyCaps(settings.TableHeading, allCaps);
                acTable.Cells[0, 0].TextStyleId = btestyle.TextStyle(RowType.TitleRow);

                // Create a temp MText entity
                MText tempMText = new MText();
                tempMText.SetDatabaseDefaults();
                tempMText.Location = new Point3d(0, 0, 0);
                tempMText.Contents = "";
                tempMText.Visible = false;
                tempMText.TextStyleId = btestyle.TextStyle(RowType.DataRow);
                tempMText.TextHeight = btestyle.TextHeight(RowType.DataRow);

                acBlkTblRec.AppendEntity(tempMText);
                Tx.AddNewlyCreatedDBObject(tempMText, true);

                for (int i = 1; i <= labelList.Count + 1; i++)
                {
                    for (int x = 0; x <= columnList.Count - 1; x++)
                    {
                        if (i == 1)
                        {
                            tempMText.TextStyleId = btestyle.TextStyle(RowType.HeaderRow);
                            tempMText.TextHeight = btestyle.TextHeight(RowType.HeaderRow);
                            acTable.Cells[i, x].TextString = ApplyCaps(columnList.Values[x], allCaps);
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.HeaderRow);
                        }
                        else
                        {
                            tempMText.TextStyleId = btestyle.TextStyle(RowType.DataRow);
                            tempMText.TextHeight = btestyle.TextHeight(RowType.DataRow);
                            string text = columnList.Values[x];
                            string theText = "";

                            if (text != null)
                            {
                                if (text == settings.ShowCounterColumnHeader)
                                {
                                    // Counter text exactly as the label formats it.
                                    theText = labelList[i - 2].CrossingNumberAsString;
                                }
                                else if (text == settings.ShowAlignmentColumnHeader)
                                {
                                    var X = labelList[i - 2];
                                    // Labels whose Exists is false get the override text only when
                                    // ShowNonCrossingLabelsInTable is on.
                                    if (X.Exists)
                                    {
                                        if (X.AlignmentId == ObjectId.Null)
                                        {
                                            theText = "";
                                        }
                                        else
                                        {
                                            // Precision comes from pipeSettings when
                                            // UseCrossingPipeLabelSettings is on, otherwise from
                                            // the table settings.
                                            if (settings.UseCrossingPipeLabelSettings.Value)
                                            {
                                                theText = Formatting.ConvertToStation(labelList[i - 2].AlignmentStation, pipeSettings.Precision);
                                            }
                                            else
                                            {
                                                theText = Formatting.ConvertToStation(labelList[i - 2].AlignmentStation, settings.Precision);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideAlignmentInTableText;
                                        }
                                    }
                                }
                                else if (text == settings.ShowOffsetColumnHeader)
                                {
                                    if (labelList[i - 2].Exists)
                                    {
                                        if (labelList[i - 2].AlignmentId == ObjectId.Null)
                                        {
                                            theText = "";
                                        }
                                        else
                                        {
                                            if (settings.UseCrossingPipeLabelSettings.Value)
                                            {
                                                // The offset is followed by a space and the side
                                                // text the label supplies.
                                                theText = Formatting.CorrectPrecision(labelList[i - 2].AlignmentOffset, pipeSettings.Precision) + " " + labelList[i - 2].AlignmentSide;
                                            }
                                            else
                                            {
                                                theText = Formatting.CorrectPrecision(labelList[i - 2].AlignmentOffset, settings.Precision) + " " + labelList[i - 2].AlignmentSide;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideAlignmentOffsetInTableText;
                                        }
                                    }
                                }
                                else if (text == settings.ShowSurfaceColumnHeader)
                                {
                                    if (labelList[i - 2].Exists)
                                    {
                                        if (labelList[i - 2].SurfaceId == ObjectId.Null)
                                        {
                                            theText = "";
                                        }
                                        else
                                        {
                                            if (settings.UseCrossingPipeLabelSettings.Value)
                                            {
                                                theText = Formatting.CorrectPrecision(labelList[i - 2].SurfaceElevation, pipeSettings.Precision);
                                            }
                                            else
                                            {
                                                theText = Formatting.CorrectPrecision(labelList[i - 2].SurfaceElevation, settings.Precision);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideSurfaceInTableText;
                                        }
                                    }
                                }
                                else if (text == settings.ShowSeparationColumnHeader)
                                {
                                    if (labelList[i - 2].Exists)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            theText = Formatting.CorrectPrecision(labelList[i - 2].SeparationDistance, pipeSettings.Precision);
                                        }
                                        else
                                        {
                                            theText = Formatting.CorrectPrecision(labelList[i - 2].SeparationDistance, settings.Precision);
                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideSeparationInTableText;
                                        }
                                    }
                                }
                                else if (text == settings.HigherPipeColumnHeader)
                                {
                                    if (labelList[i - 2].Exists)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // Converts the stored higher-pipe elevation from the
                                            // label's mode to the mode being shown. Because the
                                            // label settings were set to pipeSettings above, both
                                            // modes on this path are pipeSettings.HighPipe.
                                            theText = labelList[i - 2].HigherPipeDescription + " " + GetElevationAbbreviation(labelList[i - 2].CrossingPipeLabelSettings.HighPipe, labelList[i - 2].CrossingPipeLabelSettings) + Formatting.CorrectPrecision(GenPipeNetworkFunctions.ConvertPipeElevationByMode(labelList[i - 2].HigherPipeId, labelList[i - 2].HigherPipeElevation, labelList[i - 2].CrossingPipeLabelSettings.HighPipe, pipeSettings.HighPipe, false), pipeSettings.Precision);
                                        }
                                        else
                                        {
                                            // Table path: converts from the label's HighPipe mode
                                            // to the table's HigherPipe mode, with the table's
                                            // abbreviation and precision.
                                            theText = labelList[i - 2].HigherPipeDescription + " " + GetElevationAbbreviation(settings.HigherPipe, settings) + Formatting.CorrectPrecision(GenPipeNetworkFunctions.ConvertPipeElevationByMode(labelList[i - 2].HigherPipeId, labelList[i - 2].HigherPipeElevation, labelList[i - 2].CrossingPipeLabelSettings.HighPipe, settings.HigherPipe, false), settings.Precision);
                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideHigherPipeInTableText;
                                        }
                                    }
                                }
                                else if (text == settings.LowerPipeColumnHeader)
                                {
                                    if (labelList[i - 2].Exists)
                                    {
                                        if (settings.UseCrossingPipeLabelSettings.Value)
                                        {
                                            // Lower pipe: the same conversion with the LowPipe
                                            // modes.
                                            theText = labelList[i - 2].LowerPipeDescription + " " + GetElevationAbbreviation(labelList[i - 2].CrossingPipeLabelSettings.LowPipe, labelList[i - 2].CrossingPipeLabelSettings) + Formatting.CorrectPrecision(GenPipeNetworkFunctions.ConvertPipeElevationByMode(labelList[i - 2].LowerPipeId, labelList[i - 2].LowerPipeElevation, labelList[i - 2].CrossingPipeLabelSettings.LowPipe, pipeSettings.LowPipe, false), pipeSettings.Precision);
                                        }
                                        else
                                        {
                                            theText = labelList[i - 2].LowerPipeDescription + " " + GetElevationAbbreviation(settings.LowerPipe, settings) + Formatting.CorrectPrecision(GenPipeNetworkFunctions.ConvertPipeElevationByMode(labelList[i - 2].LowerPipeId, labelList[i - 2].LowerPipeElevation, labelList[i - 2].CrossingPipeLabelSettings.LowPipe, settings.LowerPipe, false), settings.Precision);
                                        }
                                    }
                                    else
                                    {
                                        if (settings.ShowNonCrossingLabelsInTable)
                                        {
                                            theText = settings.OverrideLowerPipeInTableText;
                                        }
                                    }
                                }
                            }

                            // Caps come from pipeSettings under the label-settings option, with a
                            // null there counting as on; otherwise they come from the table's
                            // AllCaps.
                            if (settings.UseCrossingPipeLabelSettings.Value)
                            {
                                acTable.Cells[i, x].TextString = ApplyCaps(theText, pipeSettings.AllCaps ?? true);
                            }
                            else
                            {
                                acTable.Cells[i, x].TextString = ApplyCaps(theText, settings.AllCaps.Value);
                            }
                            acTable.Cells[i, x].TextStyleId = btestyle.TextStyle(RowType.DataRow);
                        }

                        // Grow-only column widths, as in the other overloads.
                        tempMText.Contents = acTable.Cells[i, x].Contents[0].TextString;
                        if (tempMText.ActualWidth > 0 && acTable.Columns[x].Width < tempMText.ActualWidth)
                        {
                            acTable.Columns[x].Width = tempMText.ActualWidth * 1.2;
                            tempMText.Contents = "";
                        }
                    }
                }

                tempMText.Erase();
                acTable.Layer = tabelLayer;
                acTable.GenerateLayout();

                acBlkTblRec.AppendEntity(acTable);
                Tx.AddNewlyCreatedDBObject(acTable, true);

                tableId = acTable.Id;

                Tx.Commit();
            }

            return tableId;
        }

        /// <summary>
        /// Convert AlignMode into string text for display
        /// </summary>
        public static string GetElevationAbbreviation(AlignMode alignMode, SettingsCrossingPipeTable settings)
        {
            // ToAlignmentOrSurface maps to the centerline abbreviation; any mode not listed gives
            // an empty string.
            switch (alignMode)
            {
                case AlignMode.ToOutsideCrown:
                    return settings.AbbreviationCrownWithWall;
                case AlignMode.ToCrown:
                    return settings.AbbreviationCrown;
                case AlignMode.ToAlignmentOrSurface:
                    return settings.AbbreviationCenterline;
                case AlignMode.ToInvert:
                    return settings.AbbreviationInvert;
                case AlignMode.ToOutsideInvert:
                    return settings.AbbreviationInvertWithWall;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Convert AlignMode into string text for display
        /// </summary>
        public static string GetElevationAbbreviation(AlignMode alignMode, SettingsCrossingPipeLabel settings)
        {
            // Same mapping, read from label settings instead of table settings.
            switch (alignMode)
            {
                case AlignMode.ToOutsideCrown:
                    return settings.AbbreviationCrownWithWall;
                case AlignMode.ToCrown:
                    return settings.AbbreviationCrown;
                case AlignMode.ToAlignmentOrSurface:
                    return settings.AbbreviationCenterline;
                case AlignMode.ToInvert:
                    return settings.AbbreviationInvert;
                case AlignMode.ToOutsideInvert:
                    return settings.AbbreviationInvertWithWall;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Change text to allcaps if allCaps is true; otherwise, return text.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allCaps"></param>
        /// <returns></returns>
        public static string ApplyCaps(string value, bool allCaps)
        {
            // A null value comes back null when allCaps is false and throws when it is true;
            // ToUpper uses the current culture.
            string returnVal = value;

            if (allCaps == true)
            {
                returnVal = value.ToUpper();
            }

            return returnVal;
        }
    }
}
