/*
 * Sets flow-analysis coefficients and sump settings on selected pipe network parts, and converts
 * pipe elevations between the centerline and an alignment reference (axis, soffit, invert, outside
 * crown or outside invert). The Modify commands each open the selected ids of the active drawing
 * in one transaction, change only parts of the exact matching type, report a count and commit. The
 * conversion helpers are arithmetic on a centerline Z, the inner diameter (circular) or inner
 * height (any other shape), and the wall thickness. AdjustPipeToSurface feeds surface elevations
 * through CalculatePipeInputElevationForSurface. Like RaiseLowerPipe, it then moves the pipe ends
 * and passes the end structures to UpdateStructures before it commits.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings.Enums;
using System;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// Writes one Manning value to every pipe in the collection within a single transaction.
        /// Ids of other entity types are still opened for write, but they are left unchanged.
        /// </summary>
        public static void ModifyManning(ObjectIdCollection objIdColl, double selValue)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument _civildoc = CivilApplication.ActiveDocument;


            // Counts only the pipes that were changed. This count, not the size of the collection,
            // is what the user sees in the message.
            int partCount = 0;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {

                    // Each id is opened through the transaction, so all edits are kept or dropped
                    // together when the transaction commits or is disposed.
                    foreach (ObjectId id in objIdColl)
                    {
                        Entity ent = id.GetObject(OpenMode.ForWrite) as Entity;

                        Type type = ent.GetType();

                        // The match is on the exact runtime type, so a class derived from Pipe
                        // would not match and would be skipped.
                        if (type == typeof(Pipe))
                        {
                            Pipe eachPipe = (Pipe)ent;

                            // The value is written to the part's flow-analysis data field.
                            eachPipe.PartData.GetDataFieldBy(Autodesk.Civil.DatabaseServices.PartContextType.FlowAnalysisManning).Value = selValue;

                            partCount++;
                        }
                    }


                // The message is written before Commit. If the commit failed, the reported count
                // would already have been shown.
                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageManningUpdates, partCount) + " ");
              
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Same pattern as ModifyManning, but it sets the Hazen-Williams coefficient, and the value
        /// arrives as an int.
        /// </summary>
        public static void ModifyHazenWilliams(ObjectIdCollection objIdColl, int selValue)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument _civildoc = CivilApplication.ActiveDocument;


            int partCount = 0;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {

                foreach (ObjectId id in objIdColl)
                {
                    Entity ent = id.GetObject(OpenMode.ForWrite) as Entity;

                    Type type = ent.GetType();

                    if (type == typeof(Pipe))
                    {
                        Pipe eachPipe = (Pipe)ent;

                        // The int parameter is stored as it is in the field's Value, so a
                        // fractional coefficient cannot reach this method.
                        eachPipe.PartData.GetDataFieldBy(Autodesk.Civil.DatabaseServices.PartContextType.FlowAnalysisHW).Value = selValue;

                        partCount++;
                    }
                }


                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageHazenWilliamsUpdates, partCount) + " ");

                acTrans.Commit();
            }
        }
        /// <summary>
        /// Same pattern as ModifyManning, but it sets the Darcy-Weisbach field from a double.
        /// </summary>
        public static void ModifyDarcyWeisbach(ObjectIdCollection objIdColl, double selValue)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument _civildoc = CivilApplication.ActiveDocument;


            int partCount = 0;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {

                foreach (ObjectId id in objIdColl)
                {
                    Entity ent = id.GetObject(OpenMode.ForWrite) as Entity;

                    Type type = ent.GetType();

                    if (type == typeof(Pipe))
                    {
                        Pipe eachPipe = (Pipe)ent;

                        eachPipe.PartData.GetDataFieldBy(Autodesk.Civil.DatabaseServices.PartContextType.FlowAnalysisDW).Value = selValue;

                        partCount++;
                    }
                }


                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageDarcyUpdates, partCount) + " ");

                acTrans.Commit();
            }
        }
        /// <summary>
        /// Sets how the sump of each selected structure is controlled, by depth or by elevation,
        /// and assigns depthElev to the matching property. Each structure is then resized from its
        /// pipes. The string type chooses the mode.
        /// </summary>
        public static void ModifyStructureSumpDepths(ObjectIdCollection objIdColl, String type, double depthElev)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument _civildoc = CivilApplication.ActiveDocument;


            int partCount = 0;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {

                foreach (ObjectId id in objIdColl)
                {
                    Entity ent = id.GetObject(OpenMode.ForWrite) as Entity;

                    Type typeEnt = ent.GetType();

                    if (typeEnt == typeof(Structure))
                    {
                        Structure pipeStruct = (Structure)ent;

                        // string.Compare with no options is case-sensitive, so "depth" or "DEPTH"
                        // matches neither branch.
                        if (string.Compare(type, "Depth") == 0)
                        {
                            pipeStruct.ControlSumpBy = StructureControlSumpType.ByDepth;

                            // In Depth mode the value is the sump depth below the lowest
                            // connected invert, which the resize below applies.
                            pipeStruct.SumpDepth = depthElev;

                            partCount++;
                        }

                        // This is a separate if rather than an else. A type value that matches
                        // neither literal leaves the control mode and both sump values untouched.
                        if (string.Compare(type, "Elevation") == 0)
                        {
                            pipeStruct.ControlSumpBy = StructureControlSumpType.ByElevation;

                            pipeStruct.SumpElevation = depthElev;

                            partCount++;
                        }



                        // The resize runs for every structure, even when the type string matched
                        // no branch and partCount was not increased.
                        pipeStruct.ResizeByPipeDepths();
                    }
                }


                // The count includes only structures where a mode was set. A structure that was
                // resized alone is not counted.
                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageSumpDepthUpdates, partCount) + " ");

                acTrans.Commit();
            }
        }
        /// <summary>
        /// Create connected pipe functions
        /// </summary>
        /// <param name="mainPipe"></param>
        /// <param name="connpipe"></param>
        /// <param name="centerlineElev"></param>
        /// <param name="alignmode"></param>
        /// <param name="mainPipeElev"></param>
        /// <returns></returns>
        public static double CalculateConnPipeElevation(Pipe mainPipe, Pipe connpipe, double centerlineElev, AlignMode alignmode, ref double mainPipeElev)
        {
            //Main Pipe Elevation
            if (mainPipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                // First step: turn the centerline elevation into the elevation of the chosen
                // reference on the main pipe. That value is written back through the ref
                // parameter, and it is the one the connecting pipe will share.
                if (alignmode == AlignMode.Axis)
                {
                    mainPipeElev = centerlineElev;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    // Example: a circular main pipe with centerline 100.00 and inner diameter 0.60
                    // gives a soffit of 100.30 under SoffitSoffit.
                    mainPipeElev = centerlineElev + mainPipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    mainPipeElev = centerlineElev - mainPipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    mainPipeElev = centerlineElev + mainPipe.InnerDiameterOrWidth / 2 + mainPipe.WallThickness;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    // The outside invert lies a half diameter plus one wall thickness below the
                    // centerline. For example, 100.00 - 0.30 - 0.05 = 99.65.
                    mainPipeElev = centerlineElev - mainPipe.InnerDiameterOrWidth / 2 - mainPipe.WallThickness;
                }
            }
            else
            {
                // Rectangular Pipes
                if (alignmode == AlignMode.Axis)
                {
                    mainPipeElev = centerlineElev;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    mainPipeElev = centerlineElev + mainPipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    mainPipeElev = centerlineElev - mainPipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    mainPipeElev = centerlineElev + mainPipe.InnerHeight / 2 + mainPipe.WallThickness;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    mainPipeElev = centerlineElev - mainPipe.InnerHeight / 2 - mainPipe.WallThickness;
                }
            }

            //Conn Pipe Elevation
            double connpipeElev = 0;
            // Second step: apply the inverse offset for the connecting pipe's own size, so that
            // its centerline puts its matching reference at mainPipeElev. A mode that matches no
            // branch leaves mainPipeElev unchanged, and this value stays 0.
            if (connpipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.Axis)
                {
                    connpipeElev = mainPipeElev;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    connpipeElev = mainPipeElev - connpipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    // Example: a main invert of 99.70 and a connecting diameter of 0.30 give a
                    // connecting centerline of 99.85. Its invert, 99.85 - 0.15, equals the main
                    // invert.
                    connpipeElev = mainPipeElev + connpipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    // Subtracting the half size and the wall puts the connecting pipe's outside
                    // crown at the main pipe's outside crown.
                    connpipeElev = mainPipeElev - connpipe.InnerDiameterOrWidth / 2 - connpipe.WallThickness;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    connpipeElev = mainPipeElev + connpipe.InnerDiameterOrWidth / 2 + connpipe.WallThickness;
                }
            }
            else
            {
                // Rectangular Pipes
                if (alignmode == AlignMode.Axis)
                {
                    connpipeElev = mainPipeElev;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    connpipeElev = mainPipeElev - connpipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    connpipeElev = mainPipeElev + connpipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    connpipeElev = mainPipeElev - connpipe.InnerHeight / 2 - connpipe.WallThickness;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    connpipeElev = mainPipeElev + connpipe.InnerHeight / 2 + connpipe.WallThickness;
                }
            }

            // This returns a centerline elevation for the connecting pipe. The main pipe's
            // reference elevation goes back through mainPipeElev.
            return connpipeElev;
        }

        /// <summary>
        /// Estimates the main pipe's centerline elevation at a plan point, working from whichever
        /// end is nearer in 2D. The point is not projected onto the pipe. The straight-line
        /// distance to that end is used as run.
        /// </summary>
        public static double GetElevOnMainAtPoint(Pipe mainPipe, Point2d pt)
        {
            double interpElev = 0;
            // Where is connpipe connecting on main pipe net
            //Calculate elevation on main pipe at intersection
            Point2d ptA = new Point2d(mainPipe.StartPoint.X, mainPipe.StartPoint.Y);
            Point2d ptB = new Point2d(mainPipe.EndPoint.X, mainPipe.EndPoint.Y);

            // When the two distances are equal, the else branch is taken and the end point is
            // used.
            if (pt.GetDistanceTo(ptA) < pt.GetDistanceTo(ptB))
            {
                double eleA = mainPipe.StartPoint.Z;
                // If the start is the lower end, elevation rises away from it. Otherwise it falls.
                // The sign comes from the end Z values, and the magnitude from Math.Abs of Slope.
                if (mainPipe.StartPoint.Z < mainPipe.EndPoint.Z)
                {
                    interpElev = eleA + pt.GetDistanceTo(ptA) * Math.Abs(mainPipe.Slope);
                }
                else
                {
                    // Example: start Z 100.00, end Z 98.00, |Slope| 0.02, and the point 10 from
                    // the start. The result is 100.00 - 10 × 0.02 = 99.80.
                    interpElev = eleA - pt.GetDistanceTo(ptA) * Math.Abs(mainPipe.Slope);
                }
            }
            else
            {
                double eleB = mainPipe.EndPoint.Z;
                if (mainPipe.EndPoint.Z < mainPipe.StartPoint.Z)
                {
                    // Same rule measured from the end point: rise from a lower end, fall from a
                    // higher one, by distance times the magnitude of Slope.
                    interpElev = eleB + pt.GetDistanceTo(ptB) * Math.Abs(mainPipe.Slope);
                }
                else
                {
                    interpElev = eleB - pt.GetDistanceTo(ptB) * Math.Abs(mainPipe.Slope);
                }
            }

            // A returned 0 is a real computed value here, not a missing-value marker, because
            // every path assigns interpElev.
            return interpElev;
        }

        /// <summary>
        /// Calculate pipe input based on align mode and surface over input offset
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="surfElev"></param>
        /// <param name="adj"></param>
        /// <param name="alignmode"></param>
        /// <returns></returns>
        public static double CalculatePipeInputElevationForSurface(Pipe pipe, double surfElev, double adj, AlignMode alignmode)
        {
            // Stays 0 if alignmode matches none of the five modes.
            double elev = 0;
            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    // Gives the centerline Z that puts the outside crown at surface plus adj.
                    // Example: surface 100.00, adj -1.50, inner diameter 0.60, wall 0.05 gives
                    // 98.50 - 0.35 = 98.15.
                    elev = surfElev + adj - (pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness);
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = surfElev + adj - pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.Axis)
                {
                    elev = surfElev + adj;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    // For invert modes the offset is added, so the invert, not the centerline,
                    // sits at surfElev + adj.
                    elev = surfElev + adj + pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = surfElev + adj + (pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness);
                }
            }

            // This is the complement of the circular test, so together the two blocks cover every
            // shape. Non-circular pipes measure with InnerHeight.
            if (pipe.CrossSectionalShape != SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    elev = surfElev + adj - (pipe.InnerHeight / 2 + pipe.WallThickness);
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = surfElev + adj - pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.Axis)
                {
                    elev = surfElev + adj;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    elev = surfElev + adj + pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = surfElev + adj + (pipe.InnerHeight / 2 + pipe.WallThickness);
                }
            }

            return elev;
        }

        /// <summary>
        /// Adjusts pipe to surface, and adjustment values 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pipeId"></param>
        /// <param name="surfId"></param>
        /// <param name="adjStart"></param>
        /// <param name="adjEnd"></param>
        /// <param name="alignmode"></param>
        public static int AdjustPipeToSurface(Document doc, ObjectId pipeId, ObjectId surfId, double adjStart, double adjEnd, AlignMode alignmode)
        {
            // Counts the pipe ends that were moved, from 0 to 2, and is returned to the caller.
            int surfCountAdj = 0;

            using (Transaction ts = doc.TransactionManager.StartTransaction())
            {
                var pipe = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                // The surface is only sampled, so it is opened for read. The pipe is opened for
                // write because both end points are reassigned.
                var surf = surfId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;

                double nextElevStart = 0;
                double nextElevEnd = 0;

                ObjectIdCollection objIds = new ObjectIdCollection();

                #region Adjust Pipe Start/End Elevations

                // Each end has its own try block. A failure at the start, such as a point off the
                // surface, still lets the end be adjusted, and the other way round.
                try
                {
                    // Adjust Pipe Start
                    nextElevStart = surf.FindElevationAtXY(pipe.StartPoint.X, pipe.StartPoint.Y);

                    //Elevation Based on Align Mode
                    double elevStartAdj = CalculatePipeInputElevationForSurface(pipe, nextElevStart, adjStart, alignmode);

                    // X and Y are kept, and only Z is replaced with the centerline elevation
                    // derived from the surface.
                    Point3d pipeStart = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, elevStartAdj);
                    pipe.StartPoint = pipeStart;

                    surfCountAdj++;
                }
                catch (Exception)
                {
                    // Any exception from the lookup or the point write ends up here. It is
                    // reported by the pipe name, that end keeps its old elevation, and the count
                    // is not increased.
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(ErrorMessages.ErrorPipeStartNotOnSurface, pipe.Name) + " ");
                }

                // The end's X and Y are read from the pipe after the start may already have been
                // moved.
                try
                {
                    // Adjust Pipe End
                    nextElevEnd = surf.FindElevationAtXY(pipe.EndPoint.X, pipe.EndPoint.Y);

                    //Elevation Based on Align Mode
                    double elevEndAdj = CalculatePipeInputElevationForSurface(pipe, nextElevEnd, adjEnd, alignmode);

                    Point3d pipeEnd = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, elevEndAdj);
                    pipe.EndPoint = pipeEnd;

                    surfCountAdj++;
                }
                catch (Exception)
                {
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(ErrorMessages.ErrorPipeEndNotOnSurface, pipe.Name) + " ");
                }

                #endregion

                #region Update Structures Connected To Pipe

                // Structures are refreshed only when the pipe has connected parts, and only when
                // at least one end was touched or attempted.
                if (pipe.ConnectedPartCount > 0)
                {
                    ObjectId idStartPipe = pipe.StartStructureId;
                    ObjectId idEndPipe = pipe.EndStructureId;

                    // Null ids are skipped, so a pipe connected at just one end passes a single
                    // structure.
                    if (idStartPipe != ObjectId.Null)
                    {
                        objIds.Add(idStartPipe);
                    }

                    if (idEndPipe != ObjectId.Null)
                    {
                        objIds.Add(idEndPipe);
                    }

                    // UpdateStructures is called while this transaction is still open, before the
                    // pipe edits are committed.
                    GenPipeNetworkFunctions.UpdateStructures(objIds);
                }

                #endregion

                ts.Commit();
            }

            // A result below 2 tells the caller that at least one end could not be placed on the
            // surface.
            return surfCountAdj;
        }


        /// <summary>
        /// Raise or lower pipe based only
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pipeId"></param>
        /// <param name="adj"></param>
        public static int RaiseLowerPipe(Document doc, ObjectId pipeId, double adj)
        {
            // Counts the end points written. When the method returns normally, this is 2.
            int adjCount = 0;

            using (Transaction ts = doc.TransactionManager.StartTransaction())
            {
                var pipe = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                // Both original Z values are read before either end is written. Each end is
                // shifted from its own starting elevation, which keeps the slope unchanged.
                double startEle = pipe.StartPoint.Z;
                double endEle = pipe.EndPoint.Z;
                var objIds = new ObjectIdCollection();

                #region Adjust Pipe Start/End Elevations

                //Change Pipe Elev Start
                double nextElevStart = startEle;
                // Example: adj -0.50 moves a start at 101.20 to 100.70. A positive adj raises the
                // pipe.
                Point3d pipeStart = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, nextElevStart + adj);
                pipe.StartPoint = pipeStart;

                adjCount++;

                //Change Pipe Elev End
                double nextElevEnd = endEle;
                Point3d pipeEnd = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, nextElevEnd + adj);
                pipe.EndPoint = pipeEnd;

                adjCount++;

                #endregion




                #region Update Structures Connected To Pipe

                // Both the start and end structure ids are added and handed to UpdateStructures
                // inside this transaction.
                if (pipe.ConnectedPartCount > 0)
                {
                    ObjectId idStartPipe = pipe.StartStructureId;
                    objIds.Add(idStartPipe);

                    ObjectId idEndPipe = pipe.EndStructureId;
                    objIds.Add(idEndPipe);

                    UpdateStructures(objIds);
                }

                #endregion

                ts.Commit();
            }

            return adjCount;
        }



        /// <summary>
        /// Returns the start end's centerline Z moved to the chosen alignment reference. This gives
        /// the same numbers as ConvertPipeCenterLineElevationToAlignMode with the pipe's own size
        /// and wall.
        /// </summary>
        public static double GetPipeStartElevation(Pipe pipe, AlignMode alignmode)
        {
            double elev = 0;

            // The shape decides only which dimension is halved: InnerDiameterOrWidth for circular
            // pipes and InnerHeight for the rest. An unmatched mode returns 0.
            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.Axis)
                {
                    elev = pipe.StartPoint.Z;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    elev = pipe.StartPoint.Z + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = pipe.StartPoint.Z + pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    elev = pipe.StartPoint.Z - pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = pipe.StartPoint.Z - pipe.InnerDiameterOrWidth / 2 - pipe.WallThickness;
                }
            }
            else
            {
                if (alignmode == AlignMode.Axis)
                {
                    elev = pipe.StartPoint.Z;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    elev = pipe.StartPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = pipe.StartPoint.Z + pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    elev = pipe.StartPoint.Z - pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = pipe.StartPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness;
                }
            }
            return elev;
        }

        /// <summary>
        /// Picks the lower centerline end and converts it to the alignment reference. GetPipeHeight
        /// supplies the dimension that is halved.
        /// </summary>
        public static double GetPipeLowElevation(Pipe pipe, AlignMode alignmode)
        {
            // On equal ends the start is used.
            if (pipe.StartPoint.Z <= pipe.EndPoint.Z)
            {
                return ConvertPipeCenterLineElevationToAlignMode(pipe.CrossSectionalShape, GetPipeHeight(pipe), pipe.WallThickness, alignmode, pipe.StartPoint.Z);
            }
            else
            {
                return ConvertPipeCenterLineElevationToAlignMode(pipe.CrossSectionalShape, GetPipeHeight(pipe), pipe.WallThickness, alignmode, pipe.EndPoint.Z);
            }
        }

        /// <summary>
        /// Picks the higher end, and on a tie the start. So for a level pipe, both
        /// GetPipeLowElevation and GetPipeHighElevation read the start point.
        /// </summary>
        public static double GetPipeHighElevation(Pipe pipe, AlignMode alignmode)
        {
            if (pipe.StartPoint.Z >= pipe.EndPoint.Z)
            {
                return ConvertPipeCenterLineElevationToAlignMode(pipe.CrossSectionalShape, GetPipeHeight(pipe), pipe.WallThickness, alignmode, pipe.StartPoint.Z);
            }
            else
            {
                return ConvertPipeCenterLineElevationToAlignMode(pipe.CrossSectionalShape, GetPipeHeight(pipe), pipe.WallThickness, alignmode, pipe.EndPoint.Z);
            }
        }

        /// <summary>
        /// Moves a centerline elevation to the chosen reference by adding or subtracting half the
        /// given height, plus the wall thickness for the outside modes.
        /// </summary>
        public static double ConvertPipeCenterLineElevationToAlignMode(SweptShapeType pipeShape, double pipeInnerDiameterHeight, double pipeWallThickness, AlignMode alignMode, double centerLineElev)
        {
            double elev = 0;

            // Both branches use the same formulas, so the shape does not change the result. What
            // differs between shapes is only the height value the caller passes.
            if (pipeShape == SweptShapeType.Circular)
            {
                if (alignMode == AlignMode.Axis)
                {
                    elev = centerLineElev;
                }

                if (alignMode == AlignMode.OtsideCrownOutside)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2 + pipeWallThickness;
                }

                if (alignMode == AlignMode.SoffitSoffit)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.InvertInvert)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.OutsideInvertOutside)
                {
                    // Example: centerline 100.00, height 0.60, wall 0.05, OutsideInvertOutside
                    // gives 100.00 - 0.30 - 0.05 = 99.65.
                    elev = centerLineElev - pipeInnerDiameterHeight / 2 - pipeWallThickness;
                }
            }
            else
            {
                if (alignMode == AlignMode.Axis)
                {
                    elev = centerLineElev;
                }

                if (alignMode == AlignMode.OtsideCrownOutside)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2 + pipeWallThickness;
                }

                if (alignMode == AlignMode.SoffitSoffit)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.InvertInvert)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.OutsideInvertOutside)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2 - pipeWallThickness;
                }
            }

            return elev;
        }

        /// <summary>
        /// The inverse of ConvertPipeCenterLineElevationToAlignMode: each offset is taken back off
        /// the elevation of the mode (given as centerLineElev) to reach the centerline.
        /// </summary>
        public static double ConvertPipeAlignModeElevToCenterLine(SweptShapeType pipeShape, double pipeInnerDiameterHeight, double pipeWallThickness, AlignMode alignMode, double centerLineElev)
        {
            // Stays 0 for a mode that matches no branch. Here centerLineElev holds the reference
            // elevation, not a centerline.
            double elev = 0;

            if (pipeShape == SweptShapeType.Circular)
            {
                if (alignMode == AlignMode.Axis)
                {
                    elev = centerLineElev;
                }

                if (alignMode == AlignMode.OtsideCrownOutside)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2 - pipeWallThickness;
                }

                if (alignMode == AlignMode.SoffitSoffit)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.InvertInvert)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.OutsideInvertOutside)
                {
                    // Example: an outside invert of 99.65 with height 0.60 and wall 0.05 gives
                    // 99.65 + 0.30 + 0.05 = 100.00, the centerline from the forward conversion.
                    elev = centerLineElev + pipeInnerDiameterHeight / 2 + pipeWallThickness;
                }
            }
            else
            {
                if (alignMode == AlignMode.Axis)
                {
                    elev = centerLineElev;
                }

                if (alignMode == AlignMode.OtsideCrownOutside)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2 - pipeWallThickness;
                }

                if (alignMode == AlignMode.SoffitSoffit)
                {
                    elev = centerLineElev - pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.InvertInvert)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2;
                }

                if (alignMode == AlignMode.OutsideInvertOutside)
                {
                    elev = centerLineElev + pipeInnerDiameterHeight / 2 + pipeWallThickness;
                }
            }

            return elev;
        }

        /// <summary>
        /// Returns the end point's centerline Z moved to the chosen alignment reference, with the
        /// same formulas as GetPipeStartElevation.
        /// </summary>
        public static double GetPipeEndElevation(Pipe pipe, AlignMode alignmode)
        {
            double elev = 0;

            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.Axis)
                {
                    elev = pipe.EndPoint.Z;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    elev = pipe.EndPoint.Z + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = pipe.EndPoint.Z + pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    elev = pipe.EndPoint.Z - pipe.InnerDiameterOrWidth / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = pipe.EndPoint.Z - pipe.InnerDiameterOrWidth / 2 - pipe.WallThickness;
                }
            }
            else
            {
                if (alignmode == AlignMode.Axis)
                {
                    elev = pipe.EndPoint.Z;
                }

                if (alignmode == AlignMode.OtsideCrownOutside)
                {
                    elev = pipe.EndPoint.Z + pipe.InnerHeight / 2 + pipe.WallThickness;
                }

                if (alignmode == AlignMode.SoffitSoffit)
                {
                    elev = pipe.EndPoint.Z + pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.InvertInvert)
                {
                    elev = pipe.EndPoint.Z - pipe.InnerHeight / 2;
                }

                if (alignmode == AlignMode.OutsideInvertOutside)
                {
                    elev = pipe.EndPoint.Z - pipe.InnerHeight / 2 - pipe.WallThickness;
                }
            }
            return elev;
        }

        /// <summary>
        /// Get Start Pipe Structure Width
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pipeId"></param>
        /// <returns></returns>
        public static double GetPipeStartStructureWidth(Document doc, ObjectId pipeId)
        {
            // Returns 0 when the pipe has no connections or no start structure.
            double structWidth = 0;

            using (Transaction ts = doc.TransactionManager.StartTransaction())
            {
                var pipe = pipeId.GetObject(OpenMode.ForRead) as Pipe;

                // Both checks must pass before the structure is opened. A pipe with parts
                // connected only at its end still returns 0.
                if (pipe.ConnectedPartCount > 0 && pipe.StartStructureId != ObjectId.Null)
                {
                    ObjectId idStartPipe = pipe.StartStructureId;

                    Structure structStart = idStartPipe.GetObject(OpenMode.ForRead) as Structure;

                    // The result is half of the structure's inner diameter or width, the distance
                    // from its center to its inner wall.
                    structWidth = (structStart.InnerDiameterOrWidth / 2);
                }
            }

            // The transaction only read objects, so it is disposed without a Commit.
            return structWidth;
        }

        /// <summary>
        /// Get End Pipe Structure Width
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pipeId"></param>
        /// <returns></returns>
        public static double GetPipeEndStructureWidth(Document doc, ObjectId pipeId)
        {
            // Mirrors GetPipeStartStructureWidth for the end structure, with 0 when there is no
            // connected end structure.
            double structWidth = 0;

            using (Transaction ts = doc.TransactionManager.StartTransaction())
            {
                var pipe = pipeId.GetObject(OpenMode.ForRead) as Pipe;

                if (pipe.ConnectedPartCount > 0 && pipe.EndStructureId != ObjectId.Null)
                {
                    ObjectId idEndPipe = pipe.EndStructureId;

                    Structure structend = idEndPipe.GetObject(OpenMode.ForRead) as Structure;

                    structWidth = (structend.InnerDiameterOrWidth / 2);
                }
            }

            return structWidth;
        }

        /// <summary>
        /// Pipe Size Name
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public static string GetPipeSize(Pipe pipe)
        {
            // Returns the part size name as stored on the pipe, with no formatting or lookup.
            return pipe.PartSizeName;
        }
    }
}
