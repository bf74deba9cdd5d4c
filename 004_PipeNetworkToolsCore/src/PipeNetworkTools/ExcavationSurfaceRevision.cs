/*
 * Turns Civil 3D pipe network selections into excavation linework: feature lines along pipes at
 * elevations set by an integer alignment mode, connector feature lines across structures, closed
 * 3D polylines under structures, and stepped offsets of a joined result. The entry methods walk
 * the selection in order and map profile view parts to plan parts. Each pipe goes to
 * DrawPipeExcavationLines and is linked to the entry two places on with
 * drawFeatureLineBetweenSegments. Pipe ends are pulled in by the connected structure widths
 * through the inner-wall helpers, and joinFeatureLines merges everything with a Civil 3D command.
 * Helper transactions nest inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using FlexLicense;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings;
using Autodesk.Civil.DatabaseServices;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls except the
    /// drawing itself and the static offsets read from ExcavationSurface.
    /// </summary>
    public class ExcavationSurfaceRevision
    {
        /// <summary>
        /// Maps an alignment choice to the integer mode read by
        /// convertPipeElevationToCorrectAlignment. Top gives 0 with walls or 1 without, Centre
        /// gives 2, and Invert gives 4 with walls or 3 without. With walls the elevation is moved
        /// by the wall thickness as well as by half the inner size.
        /// </summary>
        public static int controlMode(Settings.Enums.AlignMode alignMode, bool walls)
        {
            // Any AlignMode value not handled below keeps mode 3, the inner invert.
            int mode = 3;
            switch (alignMode)
            {
                case Settings.Enums.AlignMode.Top:
                    if (walls)
                        mode = 0;
                    else
                        mode = 1;
                    break;
                case Settings.Enums.AlignMode.Centre:
                    mode = 2;
                    break;
                case Settings.Enums.AlignMode.Invert:
                    if (walls)
                        mode = 4;
                    else
                        mode = 3;
                    break;
            }

            return mode;
        }
        
        /// <summary>
        /// Builds one feature line per pipe in the selection. When connectFeatureLines is true it
        /// also builds a connector from each pipe to the entry two places on, then joins them all
        /// into one feature line through joinFeatureLines; with connectFeatureLines false the
        /// separate ids are returned instead. Selection order matters: neighbours are looked up at
        /// index i - 2 and i + 2, so a list that alternates pipe, structure, pipe makes them the
        /// pipes on either side of each structure. In the joining case the returned collection
        /// holds the single joined id, which is ObjectId.Null when the join fails or nothing was
        /// drawn.
        /// </summary>
        public static ObjectIdCollection CreateFeatureLines(ObjectIdCollection objectIdColl, SettingsCollection settingsCollection, 
            FlexAppData appData, bool connectFeatureLines = true, bool trimLinesAtStructure = true)
        {
            var settingsGeneral = (SettingsGeneral)settingsCollection.GetSettingsByType(typeof(SettingsGeneral));
            var settingsFlFromPipes = (SettingsFeatureLineFromPipes)settingsCollection
                .GetSettingsByType(typeof(SettingsFeatureLineFromPipes));

            var doc = Application.DocumentManager.MdiActiveDocument;
            // Walls is passed as false, so only modes 1, 2 and 3 can occur here: inner top, centre
            // or inner invert.
            int mode = controlMode(settingsFlFromPipes.ElevationMode, false);

            var objIdReturnedColl = new ObjectIdCollection();
            var fLId = new ObjectIdCollection();
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // Entries are read in selection order inside one transaction that is committed
                // only after the join, so every helper transaction started below is nested in it.
                for (int i = 0; i <= objectIdColl.Count - 1; i++)
                {
                    var acEnt = objectIdColl[i].GetObject(OpenMode.ForRead) as Entity;

                    var elemId = ObjectId.Null;
                    // A part picked in a profile view is swapped for the plan part it shows, so
                    // the type tests that follow see the plan pipe or structure.
                    if (acEnt.GetType() == typeof(ProfileViewPart))
                    {
                        var planViewPartFound = false;
                        elemId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(acEnt, ref planViewPartFound);
                    }
                    else
                        elemId = objectIdColl[i];

                    var ment = elemId.GetObject(OpenMode.ForRead) as Entity;
                    // Structures add nothing in this method; their widths come in only through the
                    // trimming helpers of the pipes on either side.
                    if (ment.GetType() == typeof(Structure)) { }
                    else
                    {
                        if (ment.GetType() == typeof(Pipe))
                        {
                            var selectedPipe = (Pipe)ment;

                            Pipe pipeb4 = null;
                            Pipe pipeinfr = null;

                            // The previous pipe is looked for two entries back, past the structure
                            // between them; an entry that is not a pipe there leaves pipeb4 null.
                            int pos = i - 2;

                            if (pos >= 0)
                            {
                                var acPrev = objectIdColl[pos].GetObject(OpenMode.ForRead) as Entity;

                                var elemPrev = ObjectId.Null;
                                if (acPrev.GetType() == typeof(ProfileViewPart))
                                {
                                    var planViewPartFound = false;
                                    elemPrev = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(acPrev, ref planViewPartFound);
                                }
                                else
                                    elemPrev = objectIdColl[pos];

                                var entPrev = elemPrev.GetObject(OpenMode.ForRead) as Entity;
                                if (entPrev.GetType() == typeof(Pipe))
                                    pipeb4 = (Pipe)entPrev;
                                else
                                    pipeb4 = null;
                            }

                            // The same lookup runs two entries ahead for the following pipe.
                            int nAfter = i + 2;
                            if (nAfter <= objectIdColl.Count - 1)
                            {
                                var acNext = objectIdColl[nAfter].GetObject(OpenMode.ForRead) as Entity;

                                var elemNext = ObjectId.Null;
                                if (acNext.GetType() == typeof(ProfileViewPart))
                                {
                                    var planViewPartFound = false;
                                    elemNext = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(acNext, ref planViewPartFound);
                                }
                                else
                                    elemNext = objectIdColl[nAfter];

                                var entNext = elemNext.GetObject(OpenMode.ForRead) as Entity;
                                if (entNext.GetType() == typeof(Pipe))
                                    pipeinfr = (Pipe)entNext;
                                else
                                    pipeinfr = null;
                            }

                            // Only plan coordinates are used; ends are matched by 2D distance.
                            var ptStartPipe = new Point2d(selectedPipe.StartPoint.X, selectedPipe.StartPoint.Y);
                            var ptEndPipe = new Point2d(selectedPipe.EndPoint.X, selectedPipe.EndPoint.Y);

                            bool PipeB4IsNull = (pipeb4 == null);
                            bool PipeInFrtIsNull = (pipeinfr == null);
                            var b4StartPt = Point2d.Origin;
                            var b4EndPt = Point2d.Origin;
                            var infrtStartPt = Point2d.Origin;
                            var infrtEndPt = Point2d.Origin;
                            
                            // 500000 is the distance limit for the end matching below: an end of a
                            // neighbour pipe within that plan distance of the matching end of this
                            // pipe counts as near.
                            double distToPipe = 500000.0;

                            var nearestb4Pt = 0;
                            var nearestAftPt = 0;

                            double distB4Pipe = distToPipe;
                            double distAftPipe = distToPipe;

                            if (!PipeB4IsNull)
                            {
                                b4StartPt = new Point2d(pipeb4.StartPoint.X, pipeb4.StartPoint.Y);
                                b4EndPt = new Point2d(pipeb4.EndPoint.X, pipeb4.EndPoint.Y);
                                
                                // Both tests run in turn, so when both pass the end test wins. For
                                // example, neighbour ends 3 and 40 units from this pipe's start
                                // and end set nearestb4Pt to 1, then to 2, and the neighbour's end
                                // elevation is used. Start is compared only with start and end
                                // only with end.
                                if (b4StartPt.GetDistanceTo(ptStartPipe) < distB4Pipe)
                                    nearestb4Pt = 1;
                                if (b4EndPt.GetDistanceTo(ptEndPipe) < distB4Pipe)
                                    nearestb4Pt = 2;
                            }
                            if (!PipeInFrtIsNull)
                            {
                                infrtStartPt = new Point2d(pipeinfr.StartPoint.X, pipeinfr.StartPoint.Y);
                                infrtEndPt = new Point2d(pipeinfr.EndPoint.X, pipeinfr.EndPoint.Y);
                                // The following pipe is matched by the same rule into
                                // nearestAftPt.
                                if (infrtStartPt.GetDistanceTo(ptStartPipe) < distAftPipe)
                                    nearestAftPt = 1;
                                if (infrtEndPt.GetDistanceTo(ptEndPipe) < distAftPipe)
                                    nearestAftPt = 2;
                            }

                            // -10000 marks the absence of a neighbour pipe. The inner-wall helpers
                            // compare these values with pipe end elevations by exact equality, so
                            // the marker only matches a pipe end lying at exactly -10000.
                            double elevAtb4Inv = -10000.0;
                            double elevAtafterInv = -10000.0;

                            // The matched neighbour end's Z is converted with the current mode,
                            // treating that Z as the centreline; for example, a circular neighbour
                            // with inner diameter 0.6 at Z 50 gives 49.7 in mode 3.
                            switch (nearestb4Pt)
                            {
                                case 0: elevAtb4Inv = -10000.0; break;
                                case 1: elevAtb4Inv = 
                                        convertPipeElevationToCorrectAlignment(pipeb4, pipeb4.StartPoint.Z, mode); 
                                        break;
                                case 2: elevAtb4Inv = 
                                        convertPipeElevationToCorrectAlignment(pipeb4, pipeb4.EndPoint.Z, mode); 
                                        break;
                            }
                            switch (nearestAftPt)
                            {
                                case 0: elevAtafterInv = -10000.0; break;
                                case 1: elevAtafterInv = 
                                        convertPipeElevationToCorrectAlignment(pipeinfr, pipeinfr.StartPoint.Z, mode); 
                                        break;
                                case 2: elevAtafterInv = 
                                        convertPipeElevationToCorrectAlignment(pipeinfr, pipeinfr.EndPoint.Z, mode); 
                                        break;
                            }

                            var fLId2 = ObjectId.Null;

                            var layer = settingsFlFromPipes.ObjectLayer;
                            var style = settingsFlFromPipes.ObjectStyle;
                            var site = settingsFlFromPipes.ObjectSite;
                            var as3dplines = settingsFlFromPipes.CreateAs3DPoly;
                            // With UseCivilSettings the layer and style come from the drawing's
                            // own feature line defaults, while the site and the 3D polyline flag
                            // still come from these settings.
                            if (settingsFlFromPipes.UseCivilSettings)
                            {
                                layer = GenFeatureLines.GetDrawingFeatureLineLayer();
                                style = GenFeatureLines.GetDrawingFeatureLineStyle();
                            }
                            // The neighbour elevations let the trimming helpers keep an unmodified
                            // pipe end when that end has no structure width and its Z equals one
                            // of them.
                            fLId2 = DrawPipeExcavationLines(elemId, mode, elevAtb4Inv, elevAtafterInv, layer, style, site, as3dplines,
                                    trimLinesAtStructure);
                            // A null id means nothing was drawn, for example for a pipe that is
                            // neither straight nor curved, so no connector is attempted.
                            if (fLId2 != ObjectId.Null)
                            {
                                objIdReturnedColl.Add(fLId2);
                                // A connector is only considered when an entry exists two places
                                // on; drawFeatureLineBetweenSegments returns the input id
                                // unchanged when that entry is not a pipe.
                                if (i + 2 <= objectIdColl.Count - 1)
                                {
                                    if (connectFeatureLines)
                                        fLId2 = drawFeatureLineBetweenSegments(settingsCollection, fLId2, objectIdColl[i + 2], mode,
                                            elevAtb4Inv, elevAtafterInv);
                                    if (fLId2 != ObjectId.Null)
                                        objIdReturnedColl.Add(fLId2);
                                }
                            }
                        }
                    }
                }

                // All collected ids, connectors included, are merged into one feature line; if the
                // join fails the collection holds ObjectId.Null.
                if (connectFeatureLines)
                    fLId.Add(joinFeatureLines(objIdReturnedColl, appData));
                else
                {
                    foreach (ObjectId fLIdItem in objIdReturnedColl)
                        fLId.Add(fLIdItem);
                }
                    

                tr.Commit();
            }

            return fLId;

        }

        /// <summary>
        /// Draws excavation linework for the whole selection: a closed 3D polyline under each
        /// structure, a feature line per pipe trimmed at the structure inner walls, and connectors
        /// to the pipe two places on. These are then joined into one feature line that is offset
        /// four times. Unlike CreateFeatureLines it always connects and always trims, uses the
        /// settings layer, style and site directly, and passes zero for both neighbour elevations.
        /// </summary>
        public static void CreateExcavationLinework(ObjectIdCollection objectIdColl, SettingsCollection settingsCollection, FlexAppData appData)
        {
            var settingsGeneral = (SettingsGeneral)settingsCollection.GetSettingsByType(typeof(SettingsGeneral));
            var settingsFlFromPipes = (SettingsFeatureLineFromPipes)settingsCollection
                .GetSettingsByType(typeof(SettingsFeatureLineFromPipes));

            var doc = Application.DocumentManager.MdiActiveDocument;

            var objIdReturnedColl = new ObjectIdCollection();

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                for (int i = 0; i <= objectIdColl.Count - 1; i++)
                {
                    var acEnt = objectIdColl[i].GetObject(OpenMode.ForRead) as Entity;

                    var elemId = ObjectId.Null;
                    if (acEnt.GetType() == typeof(ProfileViewPart))
                    {
                        bool planViewPartFound = false;
                        elemId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(acEnt, ref planViewPartFound);
                    }
                    else
                        elemId = objectIdColl[i];

                    var ment = elemId.GetObject(OpenMode.ForRead) as Entity;
                    if (ment.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                    {
                        // Structures produce only their footprint polyline; nothing from it is
                        // collected for the join.
                        DrawStructExcavationLines(elemId);
                    }
                    else if (ment.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                    {
                        var fLId = ObjectId.Null;
                        // Both neighbour elevations are 0.0, so the exact-end fallback in the
                        // trimming helpers applies only to a pipe end lying at Z 0.
                        var invElB4 = 0.0;
                        var invElAft = 0.0;
                        var sMode = controlMode(settingsFlFromPipes.ElevationMode, false);

                        fLId = DrawPipeExcavationLines(elemId, sMode, 
                            invElB4, invElAft,
                            settingsFlFromPipes.ObjectLayer, settingsFlFromPipes.ObjectStyle, settingsFlFromPipes.ObjectSite, 
                            settingsFlFromPipes.CreateAs3DPoly, true);
                        // The id is added without a null test, so a pipe that yields no feature
                        // line puts ObjectId.Null into the join list.
                        objIdReturnedColl.Add(fLId);
                        if (i + 2 <= objectIdColl.Count - 1)
                        {
                            fLId = drawFeatureLineBetweenSegments(settingsCollection, fLId, objectIdColl[i + 2], sMode, 
                                invElB4, invElAft);
                            objIdReturnedColl.Add(fLId);
                        }
                    }
                }

                

                tr.Commit();
            }


            // The join runs after the transaction above has been committed, and its single id
            // feeds all four offsets.
            var joinedFId = joinFeatureLines(objIdReturnedColl, appData);

            // Four stepped offsets are made from the joined line: offsets of -5 and -10 on one
            // side and 5 and 10 on the other. The nearer ones use an elevation difference of 0.0
            // and the farther ones a slope value of 4.0. The three leading strings are passed as
            // literals.
            StepOffsetFeatureLine.StepOffsetFL(joinedFId, "Standard", "Test", "0", -5.0, "Elevation Difference",
                0.0, appData);
            StepOffsetFeatureLine.StepOffsetFL(joinedFId, "Standard", "Test", "0", -10.0, "Slope (X:1)",
                4.0, appData);
            StepOffsetFeatureLine.StepOffsetFL(joinedFId, "Standard", "Test", "0", 5.0, "Elevation Difference",
                0.0, appData);
            StepOffsetFeatureLine.StepOffsetFL(joinedFId, "Standard", "Test", "0", 10.0, "Slope (X:1)",
                4.0, appData);
        }

        /// <summary>
        /// Creates one feature line along a pipe and returns its id, or ObjectId.Null for a pipe
        /// that is neither straight nor curved. The line runs between the pipe ends, or between
        /// points moved in by the connected structure widths when trimAtInnerWall is true, at
        /// elevations set by mode. It is made from a temporary 3D polyline or arc-derived polyline
        /// that is erased afterwards. prevElev and nextElev are only passed on to the trimming
        /// helpers.
        /// </summary>
        public static ObjectId DrawPipeExcavationLines(ObjectId objid, int mode, double prevElev, double nextElev, string flLayer, string flStyle, string flSite, bool createAs3DPoly = false, bool trimAtInnerWall = true)
        {

            var doc = Application.DocumentManager.MdiActiveDocument;
            var fLId = ObjectId.Null;
            var polyLineId = ObjectId.Null;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The id must refer to a Pipe; it is opened read-only because only its geometry is
                // read.
                var selPipe = objid.GetObject(OpenMode.ForRead) as Pipe;

                var points = new Point3dCollection();

                // Straight pipe: two points, start then end, so the feature line keeps the pipe
                // direction.
                if (selPipe.SubEntityType == PipeSubEntityType.Straight)
                {
                    if (trimAtInnerWall)
                    {
                        // dirAdj 0 at the start and Math.PI at the end step each end along the
                        // pipe bearing in opposite directions.
                        points.Add(GetPipeStartPointatStructureInnerWall(doc, selPipe, prevElev, nextElev, mode, 0.0));
                        points.Add(GetPipeEndPointatStructureInnerWall(doc, selPipe, prevElev, nextElev, mode, Math.PI));
                    }
                    else
                    {
                        points.Add(GenPipeNetworkFeatureLineFunctions.GetPipeStartElev(mode, selPipe));
                        points.Add(GenPipeNetworkFeatureLineFunctions.GetPipeEndElev(mode, selPipe));
                    }

                    var polyline = CreatePolyline3D(points, false);
                    // A null or blank site name, or KeywordNone in angle brackets, creates the
                    // feature line without a site; any other name is looked up with
                    // GenSiteFunctions.getSiteId.
                    if (flSite == null || string.IsNullOrWhiteSpace(flSite) || flSite == "<" + Keywords.KeywordNone + ">")
                        fLId = GenFeatureLines.createFeatureLineByObject(polyline.ObjectId, "", flLayer, flStyle, true);
                    else
                    { 
                        var objSiteId = GenSiteFunctions.getSiteId(flSite);
                        fLId = GenFeatureLines.createFeatureLineByObject(polyline.ObjectId, "", flLayer, flStyle, true, objSiteId);
                    }

                    // The temporary polyline is erased once the feature line has been made from
                    // it.
                    polyline.Erase();
                }
                else if (selPipe.SubEntityType == PipeSubEntityType.Curved)
                {
                    Point3d ptFirst, ptMid, ptLast;
                    if (trimAtInnerWall)
                    {
                        // The trimmed curved path is built from flat points at Z 0; elevations are
                        // applied afterwards to the feature line's points.
                        ptFirst = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, selPipe, prevElev, nextElev);
                        ptMid = GetCurvedPipeMidPointReturnFlat(doc, selPipe);
                        ptLast = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, selPipe, prevElev, nextElev);
                    }
                    else
                    {
                        // Without trimming, the arc runs through the real 3D end points and the
                        // mid point is lifted to their average Z; for example, ends at 50 and 51
                        // give 50.5.
                        ptFirst = selPipe.StartPoint;
                        ptMid = GetCurvedPipeMidPointReturnFlat(doc, selPipe);
                        ptLast = selPipe.EndPoint;

                        var midElev = (ptFirst.Z + ptLast.Z) / 2;
                        ptMid = new Point3d(ptMid.X, ptMid.Y, midElev);
                    }


                    // An arc is drawn through the three points and converted to a polyline, and
                    // that polyline becomes the feature line.
                    ObjectId arcId = GenACADFunctions.AddArcBy3Pts(ptFirst, ptMid, ptLast);
                    var curveLine = arcId.GetObject(OpenMode.ForRead) as Arc;

                    var normal = curveLine.Normal;
                    var polylineArc = GenACADFunctions.PolylineFromArc(arcId);

                    if (curveLine != null)
                    {
                        var createFLId = ObjectId.Null;
                        // Site resolution follows the straight case; ObjectId.Null is passed on
                        // when no site applies.
                        if (flSite != null && !string.IsNullOrWhiteSpace(flSite) &&
                            flSite != "<" + Keywords.KeywordNone + ">")
                        {
                            createFLId = GenSiteFunctions.getSiteId(flSite);
                        }

                        fLId = GenFeatureLines.createFeatureLineByObject(polylineArc.ObjectId, "", flLayer, flStyle, true, createFLId);
                        
                        if (fLId != ObjectId.Null)
                        {
                            var fL = fLId.GetObject(OpenMode.ForWrite) as FeatureLine;
                            Point3d ptS;
                            Point3d ptE;
                            
                            // The end elevations come from the same helpers as in the straight
                            // case; only their Z is used, while X and Y stay on the arc.
                            if (trimAtInnerWall)
                            {
                                ptS = GetPipeStartPointatStructureInnerWall(doc, selPipe, prevElev, nextElev, mode,
                                    0.0);
                                ptE = GetPipeEndPointatStructureInnerWall(doc, selPipe, prevElev, nextElev, mode, Math.PI);
                            }
                            else
                            {
                                ptS = GenPipeNetworkFeatureLineFunctions.GetPipeStartElev(mode, selPipe);
                                ptE = GenPipeNetworkFeatureLineFunctions.GetPipeEndElev(mode, selPipe);
                            }

                            // The code treats an arc with a downward normal as running from the
                            // pipe end to the pipe start, so the start elevation goes to point 1
                            // and the end elevation to point 0.
                            if (normal.Z < 0)
                            {
                                fL.SetPointElevation(1, ptS.Z);
                                fL.SetPointElevation(0, ptE.Z);
                            }
                            else
                            {
                                fL.SetPointElevation(0, ptS.Z);
                                fL.SetPointElevation(1, ptE.Z);
                            }
                        }
                        else
                            doc.Editor.WriteMessage(System.Environment.NewLine + 
                                                    ErrorMessages.ErrorSettingElevationsFromCurvedPipe + ": " + selPipe.Name);
                    }

                    // The temporary polyline is erased whether or not the feature line was made.
                    polylineArc.Erase();
                }

                tr.Commit();
            }

            return fLId;
        }

        /// <summary>
        /// Draws a closed 3D polyline around one structure at a single elevation below its sump.
        /// The polyline is offset outward from the outer walls by the ExcavationSurface structure
        /// offsets and turned to the pipe bearing chosen by selectBestStructureAngle. Only
        /// structures of part type 102 with a cylinder or box bounding shape are drawn. Anything
        /// else returns with the transaction disposed uncommitted.
        /// </summary>
        public static void DrawStructExcavationLines(ObjectId objid)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                
                var selStruct = objid.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                var strucPartData = selStruct.PartData;
                var strucFloorDepth = 0.0;
                var strucWallThick = 0.0;
                var strucWallInnerHalf = 0.0;
                var strucAnotherHalf = 0.0;
                var strucRimToSumpDepth = 0.0;
                var strucRimElevation = 0.0;
                var strucWidOffset = 0.0;
                var strucLenOffset = 0.0;

                if (selStruct.PartType == (Autodesk.Civil.DatabaseServices.PartType)102)
                {
                    strucFloorDepth = selStruct.FloorThickness;
                    strucWallThick = selStruct.WallThickness;
                    strucRimToSumpDepth = selStruct.RimToSumpHeight;
                    strucRimElevation = selStruct.RimElevation;

                    // A cylinder uses half its inner diameter for both half-extents. For example,
                    // inner diameter 1.2 and wall 0.1 give 0.7 plus structDiaWidOffset across and
                    // 0.7 plus structLenOffset along.
                    if (selStruct.BoundingShape ==
                        Autodesk.Civil.DatabaseServices.BoundingShapeType.Cylinder)
                    {
                        strucWallInnerHalf = selStruct.InnerDiameterOrWidth / 2;
                        strucAnotherHalf = selStruct.InnerDiameterOrWidth / 2;
                        strucWidOffset = strucWallInnerHalf + strucWallThick + ExcavationSurface.structDiaWidOffset;
                        strucLenOffset = strucWallInnerHalf + strucWallThick + ExcavationSurface.structLenOffset;
                    }
                    else if (selStruct.BoundingShape ==
                             Autodesk.Civil.DatabaseServices.BoundingShapeType.Box)
                    {
                        // A box uses half its inner length along one axis and half its inner width
                        // across the other, each widened by the wall and its own offset.
                        strucWallInnerHalf = selStruct.InnerLength / 2;
                        strucAnotherHalf = selStruct.InnerDiameterOrWidth / 2;
                        strucWidOffset = strucAnotherHalf + strucWallThick + ExcavationSurface.structDiaWidOffset;
                        strucLenOffset = strucWallInnerHalf + strucWallThick + ExcavationSurface.structLenOffset;
                    }
                    else
                    {
                        // Disposing without Commit aborts the transaction, and no linework is
                        // drawn.
                        tr.Dispose();
                        return;
                    }

                
                }
                else
                {
                    tr.Dispose();
                    return;
                }

                // The footprint elevation is the rim minus the rim-to-sump height, the floor
                // thickness and depthBelowStructure; for example, rim 100, sump height 3, floor
                // 0.2 and depth 0.5 give 96.3.
                var elevCalc = strucRimElevation - (strucRimToSumpDepth + strucFloorDepth +
                                                ExcavationSurface.depthBelowStructure);
                
                var points = new Point3dCollection();


                // The footprint is aligned with the pipe bearing chosen by
                // selectBestStructureAngle; with no connected pipes the angle is 0.
                var angleToUse = selectBestStructureAngle(selStruct);

                // Each corner takes two polar steps a quarter turn apart from the structure
                // location. In the frame turned by angleToUse, with w = strucWidOffset and l =
                // strucLenOffset, the corners are (+w,+l), (-w,+l), (-w,-l) and (+w,-l), one lap
                // around the structure. 2π plus the angle points the same way as the angle.
                var pt1 = GenACADFunctions.PolarPoints3D(GenACADFunctions
                        .PolarPoints3D(selStruct.Location, (Math.PI * 2) + angleToUse, strucWidOffset), 
                    (Math.PI / 2) + angleToUse, strucLenOffset);
                var pt2 = GenACADFunctions.PolarPoints3D(GenACADFunctions
                        .PolarPoints3D(selStruct.Location, (Math.PI / 2) + angleToUse, strucLenOffset),
                    Math.PI + angleToUse, strucWidOffset);
                var pt3 = GenACADFunctions.PolarPoints3D(GenACADFunctions
                        .PolarPoints3D(selStruct.Location, Math.PI + angleToUse, strucWidOffset),
                    (Math.PI * 1.5) + angleToUse, strucLenOffset);
                var pt4 = GenACADFunctions.PolarPoints3D(GenACADFunctions
                        .PolarPoints3D(selStruct.Location, (Math.PI * 1.5) + angleToUse, strucLenOffset),
                    (Math.PI * 2) + angleToUse, strucWidOffset);

                // All four corners share elevCalc in place of the location's Z.
                points.Add(new Point3d(pt1.X, pt1.Y, elevCalc));
                points.Add(new Point3d(pt2.X, pt2.Y, elevCalc));
                points.Add(new Point3d(pt3.X, pt3.Y, elevCalc));
                points.Add(new Point3d(pt4.X, pt4.Y, elevCalc));
            
                // The polyline is closed, so the last corner joins the first; the returned object
                // is not kept.
                CreatePolyline3D(points, true);

                tr.Commit();
            }
        }

        /// <summary>
        /// Converts a centreline elevation to the elevation selected by alignmode. Mode 0 adds half
        /// the inner size and the wall, 1 adds half the inner size, 2 keeps the value, 3 subtracts
        /// half the inner size, and 4 subtracts half and the wall. Circular pipes use
        /// InnerDiameterOrWidth. A circular pipe of inner diameter 0.6 and wall 0.05 at 50 gives
        /// 50.35, 50.3, 50, 49.7 and 49.65 for modes 0 to 4. Any other mode returns 0.0.
        /// </summary>
        public static double convertPipeElevationToCorrectAlignment(Autodesk.Civil.DatabaseServices.Pipe pipe,
            double inputElev, int alignmode)
        {
            var elevation = 0.0;

            if (pipe.CrossSectionalShape == Autodesk.Civil.DatabaseServices.SweptShapeType.Circular)
            {
                switch (alignmode)
                {
                    case 0:
                        elevation = inputElev + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                        break;
                    case 1:
                        elevation = inputElev + pipe.InnerDiameterOrWidth / 2;
                        break;
                    case 2:
                        elevation = inputElev;
                        break;
                    case 3:
                        elevation = inputElev - pipe.InnerDiameterOrWidth / 2;
                        break;
                    case 4:
                        elevation = inputElev - pipe.InnerDiameterOrWidth / 2 - pipe.WallThickness;
                        break;
                }
            }
            else
            {
                // Non-circular sections use half the inner height instead.
                switch (alignmode)
                {
                    case 0:
                        elevation = inputElev + pipe.InnerHeight / 2 + pipe.WallThickness;
                        break;
                    case 1:
                        elevation = inputElev + pipe.InnerHeight / 2;
                        break;
                    case 2:
                        elevation = inputElev;
                        break;
                    case 3:
                        elevation = inputElev - pipe.InnerHeight / 2;
                        break;
                    case 4:
                        elevation = inputElev - pipe.InnerHeight / 2 - pipe.WallThickness;
                        break;
                }
            }

            return elevation;
        }

        /// <summary>
        /// Gives the trench top or bottom for a centreline elevation. Top adds half the inner size,
        /// the wall and heigthAbovePipe; Invert subtracts half the inner size, the wall and
        /// depthBelowPipe. Centre and any other value return 0.0. For example, a circular pipe of
        /// inner diameter 0.6 and wall 0.05 at 50, with depthBelowPipe 0.15, gives 49.5 for Invert.
        /// </summary>
        public static double CalculatePipeElevation(Autodesk.Civil.DatabaseServices.Pipe pipe, double inputElev, 
            Settings.Enums.AlignMode location)
        {
            double elevation = 0.0;
            if (pipe.CrossSectionalShape == Autodesk.Civil.DatabaseServices.SweptShapeType.Circular)
            {
                if (location == Settings.Enums.AlignMode.Top)
                {
                    elevation = inputElev + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness + ExcavationSurface.heigthAbovePipe;
                }
                if (location == Settings.Enums.AlignMode.Invert)
                {
                    elevation = inputElev - pipe.InnerDiameterOrWidth / 2 - pipe.WallThickness - ExcavationSurface.depthBelowPipe;
                }
            }
            else
            {
                if (location == Settings.Enums.AlignMode.Top)
                {
                    elevation = inputElev + pipe.InnerHeight / 2 + pipe.WallThickness + ExcavationSurface.heigthAbovePipe;
                }
                if (location == Settings.Enums.AlignMode.Invert)
                {
                    elevation = inputElev - pipe.InnerHeight / 2 - pipe.WallThickness - ExcavationSurface.depthBelowPipe;
                }
            }

            return elevation;
        }

        /// <summary>
        /// Returns wid plus half of InnerDiameterOrWidth plus the wall thickness, the same for
        /// every cross-section shape; for example, wid 1.0, inner width 0.6 and wall 0.05 give
        /// 1.35.
        /// </summary>
        public static double CalculatePipeExcavationTrench(Autodesk.Civil.DatabaseServices.Pipe pipe, double wid)
        {
            double trenchWidth = 0.0;
            if (pipe.CrossSectionalShape == Autodesk.Civil.DatabaseServices.SweptShapeType.Circular)
            {
                trenchWidth = wid + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
            }
            else
            {
                trenchWidth = wid + pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
            }

            return trenchWidth;
        }

        /// <summary>
        /// Gives the elevation at plan distance dist from the pipe start, moving by dist times
        /// Slope, up when the end is higher and down otherwise. For example, start 50, end 51,
        /// slope 0.02 and dist 10 give 50.2. Slope is used as stored, sign included.
        /// </summary>
        public static double CalculateCurvePipeElevationAtDist(Autodesk.Civil.DatabaseServices.Pipe selPipe, double dist)
        {
            var curveElev = dist * selPipe.Slope;

            if (selPipe.StartPoint.Z < selPipe.EndPoint.Z)
                curveElev = selPipe.StartPoint.Z + curveElev;
            else
                curveElev = selPipe.StartPoint.Z - curveElev;

            return curveElev;
            
        }

        /// <summary>
        /// Offsets a point chain in plan and carries each original vertex's Z onto the offset
        /// vertex with the same index. A temporary open lightweight polyline is built from the XY
        /// of Boundary and added to model space, and its offset curves are read; only Polyline
        /// results contribute points. The offset polyline must have no more vertices than Boundary,
        /// since vertex k takes Boundary[k].Z.
        /// </summary>
        public static Point3dCollection Get3DOffsetPoints(Point3dCollection Boundary, double offset)
        {
            Point3dCollection Pnts3DNew = new Point3dCollection();
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            using (Transaction acTrans =
                acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl;
                acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec;
                acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Lightweight polyline vertices are 2D, so Z is dropped here and restored from
                // Boundary afterwards.
                Polyline pline = new Polyline();
                pline.SetDatabaseDefaults();

                for (int PntCNT = 0; PntCNT <= Boundary.Count - 1; PntCNT++)
                {
                    pline.AddVertexAt(PntCNT, new Point2d(Boundary[PntCNT].X, Boundary[PntCNT].Y), 0, 0, 0);
                }

                acBlkTblRec.AppendEntity(pline);
                acTrans.AddNewlyCreatedDBObject(pline, true);

                // The side of the offset follows the sign of offset relative to the polyline
                // direction, as GetOffsetCurves defines it; the curves it returns are not added to
                // the database.
                DBObjectCollection offsetCurves = pline.GetOffsetCurves(offset);

                foreach (Entity ent in offsetCurves)
                {
                    if (ent.GetType() == typeof(Polyline))
                    {
                        Polyline offsetPline = (Polyline)ent;

                        for (int PntCNT = 0; PntCNT <= offsetPline.NumberOfVertices - 1; PntCNT++)
                        {
                            Point3d offsetPnt = offsetPline.GetPoint3dAt(PntCNT);
                            Pnts3DNew.Add(new Point3d(offsetPnt.X, offsetPnt.Y, Boundary[PntCNT].Z));
                        }
                    }
                }
                // The transaction is disposed without Commit, which aborts it, so the temporary
                // polyline does not stay in model space.
                acTrans.Dispose();
            }
 
            return Pnts3DNew;
        }
        
        /// <summary>
        /// Appends a 3D polyline through the given points to model space in its own transaction,
        /// commits before returning, and returns the polyline object; callers use its ObjectId and
        /// may erase it. The vertices keep the order of the points, and closed joins the last
        /// vertex back to the first.
        /// </summary>
        public static Polyline3d CreatePolyline3D(Point3dCollection Boundary, bool closed)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            Polyline3d pline3d = null;
            using (Transaction acTrans =
                acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl;
                acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec;
                acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pline = new Polyline3d();
                pline.SetDatabaseDefaults();
                acBlkTblRec.AppendEntity(pline);
                acTrans.AddNewlyCreatedDBObject(pline, true);

                //Vertices
                foreach (Point3d pnt in Boundary)
                {
                    PolylineVertex3d vertex = new PolylineVertex3d(pnt);
                    pline.AppendVertex(vertex);
                    // Each new vertex is registered with the transaction after it is appended, as
                    // every new database object must be.
                    acTrans.AddNewlyCreatedDBObject(vertex, true);
                }
                pline.Closed = closed;
                
                pline3d = pline;
                acTrans.Commit();


            }
            return pline3d;
        }

        /// <summary>
        /// Returns the bearing of the first pipe in the cyclically adjacent connected-pipe pair
        /// whose bearings differ least. For example, bearings 0.2, 1.0 and 3.0 give differences
        /// 0.8, 2.0 and 2.8, so the result is 0.2. With no pipes the result is 0; with a single
        /// pipe it is that pipe's bearing.
        /// </summary>
        public static double selectBestStructureAngle(Autodesk.Civil.DatabaseServices.Structure structure)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var listOfAngles = new List<double>();
            // Bearings are read in connected-pipe index order, and that order decides which pairs
            // count as adjacent.
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                for (int i = 0; i <= structure.ConnectedPipesCount - 1; i++)
                {
                    var selPipe = structure.get_ConnectedPipe(i).GetObject(OpenMode.ForRead) as Pipe;

                    listOfAngles.Add(selPipe.Bearing);

                }
            }

            var listOfAngleVals = new List<double>();
            // Pair i compares bearing i with bearing i + 1, and the last bearing wraps round to
            // the first; a single pipe is compared with itself and gives 0.
            for (var i = 0; i <= listOfAngles.Count - 1; i++)
            {
                if (i + 1 <= listOfAngles.Count - 1)
                    listOfAngleVals.Add(Math.Abs(listOfAngles[i] - listOfAngles[i + 1]));
                else
                    listOfAngleVals.Add(Math.Abs(listOfAngles[i] - listOfAngles[0]));
            }

            var resultingAngle = 0.0;

            // Every pair equal to the smallest difference overwrites the result, so on a tie the
            // last pair wins. Bearings 0.5, 1.0 and 1.5 give differences 0.5, 0.5 and 1.0, and the
            // result is 1.0. Differences are plain absolute values with no wrap at a full turn.
            for (var i = 0; i <= listOfAngles.Count - 1; i++)
            {
                // ReSharper disable once PossibleMultipleEnumeration
                if (i + 1 <= listOfAngles.Count - 1)
                {
                    // ReSharper disable once PossibleMultipleEnumeration
                    if (Math.Abs(listOfAngles[i] - listOfAngles[i + 1]) == listOfAngleVals.Min())
                        resultingAngle = listOfAngles[i];
                }
                else
                {
                    if (Math.Abs(listOfAngles[i] - listOfAngles[0]) == listOfAngleVals.Min())
                        resultingAngle = listOfAngles[i];
                }
                
            }

            return resultingAngle;
        }

        /// <summary>
        /// Gives the start point of a straight pipe's feature line, moved along the pipe by the
        /// width of the structure at its start. The plan point is stepped from the start by
        /// structWidth in the bearing-plus-dirAdj direction. The elevation moves from the mode
        /// start elevation toward the mode end elevation by structWidth times the absolute slope.
        /// Without a structure width, the raw start point is returned when its Z equals prevElev or
        /// nextElev; otherwise the point is stepped by 0.01 in the same way.
        /// </summary>
        private static Point3d GetPipeStartPointatStructureInnerWall(Document doc, Pipe pipe, double prevElev, double nextElev, int mode, double dirAdj)
        {
            var ptCalc = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
            // Both elevations come from the mode-adjusted end points; only their order decides
            // whether the elevation goes up or down.
            var selElevation = GenPipeNetworkFeatureLineFunctions.GetPipeStartElev(mode, pipe).Z;
            var nonSelElevation = GenPipeNetworkFeatureLineFunctions.GetPipeEndElev(mode, pipe).Z;

            var structWidth = GenPipeNetworkFunctions.GetPipeStartStructureWidth(doc, pipe.ObjectId);

            var actualElev = 0.0;
            
            if (structWidth > 0)
            {
                // Atan2 keeps the quadrant of the direction from start to end, measured from +Y
                // as GenMath.PolarPoint takes it.
                var bearingOfPipe = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X,
                                              pipe.EndPoint.Y - pipe.StartPoint.Y);
                var ptSpec = GenMath.PolarPoint(ptCalc, bearingOfPipe + dirAdj, structWidth);
                // For example, mode elevations of 50 at the start and 52 at the end, width 0.75
                // and slope 0.02 give 50 + 0.015 = 50.015.
                if (selElevation < nonSelElevation)
                    actualElev = selElevation + structWidth * Math.Abs(pipe.Slope);
                else
                    actualElev = selElevation - structWidth * Math.Abs(pipe.Slope);
                
                return new Point3d(ptSpec.X, ptSpec.Y, actualElev);
            }

            var checkElev = false;
            // This is an exact double comparison with the neighbour elevations; when it holds, the
            // unmodified StartPoint is returned rather than a mode-adjusted one.
            if (pipe.StartPoint.Z == prevElev)
                checkElev = true;
            if (pipe.StartPoint.Z == nextElev)
                checkElev = true;
            if (checkElev)
                return pipe.StartPoint;

            var bearingOfPipeDef = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X,
                                           pipe.EndPoint.Y - pipe.StartPoint.Y);
            // The fixed plan step 0.01 takes the place of a structure width.
            var ptSpecDef = GenMath.PolarPoint(ptCalc, bearingOfPipeDef + dirAdj, 0.01);
            if (selElevation < nonSelElevation)
                actualElev = selElevation + 0.01 * Math.Abs(pipe.Slope);
            else
                actualElev = selElevation - 0.01 * Math.Abs(pipe.Slope);

            return new Point3d(ptSpecDef.X, ptSpecDef.Y, actualElev);
        }

        /// <summary>
        /// Gives the start point for a curved pipe's trimmed feature line, in plan at Z 0. It
        /// builds a flat arc through the start, the Curve2d point at parameter 0.5 and the end, and
        /// finds that arc's apex. It then rebuilds an arc through start, apex and end and measures
        /// structWidth along it from its start. The transaction ends without Commit. The caller
        /// sets the elevation later.
        /// </summary>
        private static Point3d GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(Document doc, Pipe selPrt, double prevElev, double nextElev)
        {
            var ptReturn = Point3d.Origin;
            using (var tr = doc.TransactionManager.StartTransaction())
            {

                var selCurve2d = selPrt.Curve2d;
                var ptOnCurve2dT25 = selCurve2d.EvaluatePoint(0.5);
                var ptOnCurve2dT75 = new Point3d(ptOnCurve2dT25.X, ptOnCurve2dT25.Y, 0.0);

                var ptStartP3d = new Point3d(selPrt.StartPoint.X, selPrt.StartPoint.Y, 0.0);
                var ptMid3d = new Point3d(ptOnCurve2dT75.X, ptOnCurve2dT75.Y, 0.0);
                var ptEndP3d = new Point3d(selPrt.EndPoint.X, selPrt.EndPoint.Y, 0.0);

                var arcId = GenACADFunctions.AddArcBy3Pts(ptStartP3d, ptMid3d, ptEndP3d);
                var curveLine = arcId.GetObject(OpenMode.ForWrite) as Arc;

                var chordLength = Math.Sqrt(Math.Pow((selPrt.StartPoint.X - selPrt.EndPoint.X), 2) +
                                            Math.Pow((selPrt.StartPoint.Y - selPrt.EndPoint.Y), 2));
                var chordCentreX = selPrt.StartPoint.X / 2 + selPrt.EndPoint.X / 2;
                var chordCentreY = selPrt.StartPoint.Y / 2 + selPrt.EndPoint.Y / 2;
                // A line from the arc centre to the chord midpoint gives the outward direction.
                // For an arc under a half circle, stepping from the chord midpoint by the radius
                // minus that line's length lands on the arc midway between its ends. For example,
                // radius 10 and chord 12 put the centre 8 from the chord, so the apex lies 2
                // beyond it.
                var lineId = GenACADFunctions.AddLine(curveLine.Center, new Point3d(chordCentreX, chordCentreY, 0.0));
                var line = lineId.GetObject(OpenMode.ForWrite) as Line;

                var maxPt = GenACADFunctions.PolarPoints3D(new Point3d(chordCentreX, chordCentreY, 0.0), line.Angle,
                    curveLine.Radius - line.Length);

                var ptStart = new Point3d(selPrt.StartPoint.X, selPrt.StartPoint.Y, 0.0);
                var ptMax = new Point3d(maxPt.X, maxPt.Y, 0.0);
                var ptEnd = new Point3d(selPrt.EndPoint.X, selPrt.EndPoint.Y, 0.0);

                var arcId1 = GenACADFunctions.AddArcBy3Pts(ptStart, ptMax, ptEnd);
                var curveLine1 = arcId1.GetObject(OpenMode.ForWrite) as Arc;

                var structWidth = GenPipeNetworkFunctions.GetPipeStartStructureWidth(doc, selPrt.ObjectId);

                // convert distance into elevation
                if (structWidth > 0)
                {
                    // The point lies structWidth along the rebuilt arc from its start point.
                    ptReturn = curveLine1.GetPointAtDist(structWidth);
                }
                else
                {
                    var checkElev = false;
                    if (selPrt.StartPoint.Z == prevElev)
                        checkElev = true;
                    if (selPrt.StartPoint.Z == nextElev)
                        checkElev = true;

                    // Without a structure width, the result is the flat pipe start when its Z
                    // equals a neighbour elevation, else a point 0.01 along the arc.
                    if (checkElev)
                        ptReturn = new Point3d(selPrt.StartPoint.X, selPrt.StartPoint.Y, 0.0);
                    else
                        ptReturn = curveLine1.GetPointAtDist(0.01);
                    
                }
                
            }

            return ptReturn;

        }

        /// <summary>
        /// Returns the plan apex of a curved pipe, using the same centre-to-chord construction as
        /// the trimming helpers and starting from the chord midpoint at Z 0.
        /// DrawPipeExcavationLines uses it as the middle point of its three-point arc.
        /// </summary>
        private static Point3d GetCurvedPipeMidPointReturnFlat(Document doc, Pipe selPrt)
        {
            var ptReturn = Point3d.Origin;
            using (var tr = doc.TransactionManager.StartTransaction())
            {

                var selCurve2d = selPrt.Curve2d;
                var ptOnCurve2dT25 = selCurve2d.EvaluatePoint(0.5);
                var ptOnCurve2dT75 = new Point3d(ptOnCurve2dT25.X, ptOnCurve2dT25.Y, 0.0);


                var arcId = GenACADFunctions.AddArcBy3Pts(new Point3d(selPrt.StartPoint.X,
                        selPrt.StartPoint.Y, 0.0), new Point3d(ptOnCurve2dT75.X,
                        ptOnCurve2dT75.Y, 0.0),
                    new Point3d(selPrt.EndPoint.X,
                        selPrt.EndPoint.Y, 0.0));
                var curveLine = arcId.GetObject(OpenMode.ForWrite) as Arc;

                var chordLength = Math.Sqrt(Math.Pow((selPrt.StartPoint.X - selPrt.EndPoint.X), 2) +
                                            Math.Pow((selPrt.StartPoint.Y - selPrt.EndPoint.Y), 2));
                var chordCentreX = selPrt.StartPoint.X / 2 + selPrt.EndPoint.X / 2;
                var chordCentreY = selPrt.StartPoint.Y / 2 + selPrt.EndPoint.Y / 2;
                var lineId = GenACADFunctions.AddLine(curveLine.Center, new Point3d(chordCentreX, chordCentreY, 0.0));
                var line = lineId.GetObject(OpenMode.ForWrite) as Line;

                var maxPt = GenACADFunctions.PolarPoints3D(new Point3d(chordCentreX, chordCentreY, 0.0), line.Angle,
                    curveLine.Radius - line.Length);

                ptReturn = maxPt;
            }

            return ptReturn;

        }

        /// <summary>
        /// Works like the straight start helper, but for the end: it steps from EndPoint by the end
        /// structure width in the bearing-plus-dirAdj direction, and callers pass Math.PI. The mode
        /// end elevation moves toward the mode start elevation by the width times the absolute
        /// slope.
        /// </summary>
        private static Point3d GetPipeEndPointatStructureInnerWall(Document doc, Pipe pipe, double prevElev, double nextElev, int mode, double dirAdj)
        {
            var ptCalc = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
            // selElevation still holds the start elevation and nonSelElevation the end, so the Z
            // of this end point is built from nonSelElevation.
            var selElevation = GenPipeNetworkFeatureLineFunctions.GetPipeStartElev(mode, pipe).Z;
            var nonSelElevation = GenPipeNetworkFeatureLineFunctions.GetPipeEndElev(mode, pipe).Z;

            var structWidth = GenPipeNetworkFunctions.GetPipeEndStructureWidth(doc, pipe.ObjectId);

            var actualElev = 0.0;

            if (structWidth > 0)
            {
                var bearingOfPipe = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X,
                                               pipe.EndPoint.Y - pipe.StartPoint.Y);
                var ptSpec = GenMath.PolarPoint(ptCalc, bearingOfPipe + dirAdj, structWidth);
                // For example, a mode end of 52, a start of 50, width 0.75 and slope 0.02 give 52
                // - 0.015 = 51.985.
                if (nonSelElevation < selElevation)
                    actualElev = nonSelElevation + structWidth * Math.Abs(pipe.Slope);
                else
                    actualElev = nonSelElevation - structWidth * Math.Abs(pipe.Slope);

                return new Point3d(ptSpec.X, ptSpec.Y, actualElev);
            }

            // The same exact-equality test is made on EndPoint.Z; when it holds, the unmodified
            // end point is returned, otherwise a point stepped by 0.01.
            var checkElev = false;
            if (pipe.EndPoint.Z == prevElev)
                checkElev = true;
            if (pipe.EndPoint.Z == nextElev)
                checkElev = true;
            if (checkElev)
                return pipe.EndPoint;

            var bearingOfPipeDef = Math.Atan2(pipe.StartPoint.X - pipe.EndPoint.X,
                                           pipe.EndPoint.Y - pipe.StartPoint.Y);
            var ptSpecDef = GenMath.PolarPoint(ptCalc, bearingOfPipeDef + dirAdj, 0.01);
            if (nonSelElevation < selElevation)
                actualElev = nonSelElevation + 0.01 * Math.Abs(pipe.Slope);
            else
                actualElev = nonSelElevation - 0.01 * Math.Abs(pipe.Slope);

            return new Point3d(ptSpecDef.X, ptSpecDef.Y, actualElev);
        }

        /// <summary>
        /// Works like the curved start helper, but for the end: it rebuilds the same apex arc and
        /// measures back from its end, returning a flat point at the arc length minus structWidth.
        /// For example, an arc 25.1 long and a width of 0.6 give the point 24.5 along it.
        /// </summary>
        private static Point3d GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(Document doc, Pipe selPrt, double prevElev, double nextElev)
        {
            var ptReturn = Point3d.Origin;
            using (var tr = doc.TransactionManager.StartTransaction())
            {

                var selCurve2d = selPrt.Curve2d;
                var ptOnCurve2dT25 = selCurve2d.EvaluatePoint(0.5);
                var ptOnCurve2dT75 = new Point3d(ptOnCurve2dT25.X, ptOnCurve2dT25.Y, 0.0);

                var ptStartP3d = new Point3d(selPrt.StartPoint.X, selPrt.StartPoint.Y, 0.0);
                var ptMid3d = new Point3d(ptOnCurve2dT75.X, ptOnCurve2dT75.Y, 0.0);
                var ptEndP3d = new Point3d(selPrt.EndPoint.X, selPrt.EndPoint.Y, 0.0);
                var arcId = GenACADFunctions.AddArcBy3Pts(ptStartP3d, ptMid3d, ptEndP3d);
                var curveLine = arcId.GetObject(OpenMode.ForWrite) as Arc;

                var chordLength = Math.Sqrt(Math.Pow((selPrt.StartPoint.X - selPrt.EndPoint.X), 2) +
                                            Math.Pow((selPrt.StartPoint.Y - selPrt.EndPoint.Y), 2));
                var chordCentreX = selPrt.StartPoint.X / 2 + selPrt.EndPoint.X / 2;
                var chordCentreY = selPrt.StartPoint.Y / 2 + selPrt.EndPoint.Y / 2;
                var lineId = GenACADFunctions.AddLine(curveLine.Center, new Point3d(chordCentreX, chordCentreY, 0.0));
                var line = lineId.GetObject(OpenMode.ForWrite) as Line;

                var maxPt = GenACADFunctions.PolarPoints3D(new Point3d(chordCentreX, chordCentreY, 0.0), line.Angle,
                    curveLine.Radius - line.Length);

                var ptStart = new Point3d(selPrt.StartPoint.X, selPrt.StartPoint.Y, 0.0);
                var ptMax = new Point3d(maxPt.X, maxPt.Y, 0.0);
                var ptEnd = new Point3d(selPrt.EndPoint.X, selPrt.EndPoint.Y, 0.0);

                var arcId1 = GenACADFunctions.AddArcBy3Pts(ptStart, ptMax, ptEnd);
                var curveLine1 = arcId1.GetObject(OpenMode.ForWrite) as Arc;

                var structWidth = GenPipeNetworkFunctions.GetPipeEndStructureWidth(doc, selPrt.ObjectId);

                // convert distance into elevation
                if (structWidth > 0)
                {
                    ptReturn = curveLine1.GetPointAtDist(curveLine1.Length - structWidth);
                }
                else
                {
                    // The fallback compares the pipe's StartPoint.Z with the neighbour elevations
                    // and picks either the flat end point or a point 0.01 before the arc end.
                    var checkElev = false;
                    if (selPrt.StartPoint.Z == prevElev)
                        checkElev = true;
                    if (selPrt.StartPoint.Z == nextElev)
                        checkElev = true;

                    if (checkElev)
                        ptReturn = new Point3d(selPrt.EndPoint.X, selPrt.EndPoint.Y, 0.0);
                    else
                        ptReturn = curveLine1.GetPointAtDist(curveLine1.Length - 0.01);
                }

            }

            return ptReturn;

        }

        /// <summary>
        /// Appends a simple 3D polyline into the current space, from the trimmed flat start point
        /// to the trimmed flat end point of a pipe, then commits and returns its id. Only the two
        /// end points go into the polyline, so it is a straight chord in plan.
        /// </summary>
        private static ObjectId Polyline3dFromPipe(ObjectId selPipe, double prevElev, double nextElev)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var polyline3dId = ObjectId.Null;

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var createPolyLinesFromPipes = selPipe.GetObject(OpenMode.ForRead) as Pipe;

                var ptStartFlat = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, createPolyLinesFromPipes, 
                    prevElev, nextElev);
                var ptMidFlat = GetCurvedPipeMidPointReturnFlat(doc, createPolyLinesFromPipes);
                var ptEndFlat = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, createPolyLinesFromPipes, 
                    prevElev, nextElev);

                var tempObject = ObjectId.Null;

                doc.Database.BlockTableId.GetObject(OpenMode.ForRead);
                // The polyline goes into the current space, whereas CreatePolyline3D always uses
                // model space.
                var newCurSpce = (BlockTableRecord)doc.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite);

                var objId = ObjectId.Null;
                var points = new Point3dCollection();

                points.Add(ptStartFlat);
                points.Add(ptEndFlat);


                var polyline3d = new Polyline3d(Poly3dType.SimplePoly, points, false);
                newCurSpce.AppendEntity(polyline3d);
                tr.AddNewlyCreatedDBObject(polyline3d, true);
                tr.Commit();
                polyline3dId = polyline3d.ObjectId;
            }

            return polyline3dId;
        }

        /// <summary>
        /// Draws a connector feature line from an existing feature line to the nearer end of
        /// nextPipe and returns the connector's id. If nextPipe is not a pipe, the input id comes
        /// back unchanged. If it is a pipe that is neither straight nor curved, the result is
        /// ObjectId.Null. The connector is a two-point 3D polyline made into a feature line with
        /// the layer, style and site from SettingsFeatureLineFromPipes.
        /// </summary>
        public static ObjectId drawFeatureLineBetweenSegments(SettingsCollection settingsCollection,
            ObjectId flId, ObjectId nextPipe, int mode, double prevElev, double nextElev)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var selFl = flId.GetObject(OpenMode.ForRead) as FeatureLine;
                var nextNonFL = nextPipe.GetObject(OpenMode.ForRead) as Entity;
                
                // Returning inside the using block disposes the transaction without Commit.
                if (nextNonFL.GetType() != typeof(Pipe))
                {
                    tr.Dispose();
                    return flId;
                }
                else
                {
                    var nextPip = nextPipe.GetObject(OpenMode.ForRead) as Pipe;
                    var startPoint1 = new Point2d(selFl.StartPoint.X, selFl.StartPoint.Y);
                    var startPoint2 = new Point2d(nextPip.StartPoint.X, nextPip.StartPoint.Y);
                    var endPoint1 = new Point2d(selFl.EndPoint.X, selFl.EndPoint.Y);
                    var endPoint2 = new Point2d(nextPip.EndPoint.X, nextPip.EndPoint.Y);

                    // Plan distances are listed in the order start-start, start-end, end-start,
                    // end-end, pairing an end of the feature line with an end of the pipe. IndexOf
                    // takes the first of equal minima, so a tie picks the lower case.
                    var distBetweenPoints = new List<double>() { startPoint1.GetDistanceTo(startPoint2), 
                        startPoint1.GetDistanceTo(endPoint2), endPoint1.GetDistanceTo(startPoint2), 
                        endPoint1.GetDistanceTo(endPoint2) };

                    var minRes = distBetweenPoints.Min();
                    var minPos = distBetweenPoints.IndexOf(minRes);

                    var points = new Point3dCollection();
                    Polyline3d polyline3d;
                    // Cases 0 and 2 connect to the pipe start and cases 1 and 3 to its end; cases
                    // 0 and 1 begin at the feature line's start, 2 and 3 at its end.
                    switch (minPos)
                    {
                        case 0:
                            points.Add(selFl.StartPoint);
                            if (nextPip.SubEntityType == PipeSubEntityType.Straight)
                            {
                                // A straight pipe gives its trimmed start point, stepped with
                                // dirAdj 0 as in DrawPipeExcavationLines.
                                var innerCoordAdd = GetPipeStartPointatStructureInnerWall(doc, nextPip, prevElev, nextElev, mode, 0.0);
                                points.Add(innerCoordAdd);
                            }
                            else if (nextPip.SubEntityType == PipeSubEntityType.Curved)
                            {
                                var ptStartFlat = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);

                                var ptMidFlat = GetCurvedPipeMidPointReturnFlat(doc, nextPip);
                                var ptEndFlat = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);
                                var curvePipeID = ObjectId.Null;
                                // For a curved pipe, an arc is drawn through the flat trimmed
                                // start, apex and end, and its start is taken in plan. The
                                // elevation is the pipe start Z moved by the start structure
                                // width, then converted by mode. The arc is erased once it has
                                // been read.
                                curvePipeID = GenACADFunctions.AddArcBy3Pts(ptStartFlat, ptMidFlat, ptEndFlat);
                                var curvePip = curvePipeID.GetObject(OpenMode.ForWrite) as Arc;
                                points.Add(new Point3d(curvePip.StartPoint.X, curvePip.StartPoint.Y, 
                                    convertPipeElevationToCorrectAlignment(nextPip, 
                                        getPipeStartElevAfterStructureWidth(doc, nextPip), mode)));

                                curvePip.Erase();
                            }
                            else
                                return ObjectId.Null;

                            break;
                        case 1:
                            points.Add(selFl.StartPoint);
                            if (nextPip.SubEntityType == PipeSubEntityType.Straight)
                            {
                                // At the pipe end, the trimmed end point is stepped with dirAdj
                                // Math.PI.
                                var innerCoordAdd = GetPipeEndPointatStructureInnerWall(doc, nextPip, prevElev, nextElev, mode, Math.PI);
                                points.Add(innerCoordAdd);
                            }
                            else if (nextPip.SubEntityType == PipeSubEntityType.Curved)
                            {
                                var ptStartFlat = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);

                                var ptMidFlat = GetCurvedPipeMidPointReturnFlat(doc, nextPip);
                                var ptEndFlat = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);
                                var curvePipeID = ObjectId.Null;
                                curvePipeID = GenACADFunctions.AddArcBy3Pts(ptStartFlat, ptMidFlat, ptEndFlat);
                                var curvePip = curvePipeID.GetObject(OpenMode.ForWrite) as Arc;
                                // The arc end is taken in plan, with the end elevation after the
                                // end structure width converted by mode.
                                points.Add(new Point3d(curvePip.EndPoint.X, curvePip.EndPoint.Y, 
                                    convertPipeElevationToCorrectAlignment(nextPip, 
                                        getPipeEndElevAfterStructureWidth(doc, nextPip), mode)));

                                curvePip.Erase();
                            }
                            else
                                return ObjectId.Null;

                            break;
                        case 2:
                            points.Add(selFl.EndPoint);
                            if (nextPip.SubEntityType == PipeSubEntityType.Straight)
                            {
                                var innerCoordAdd = GetPipeStartPointatStructureInnerWall(doc, nextPip, prevElev, nextElev, mode, 0.0);
                                points.Add(innerCoordAdd);
                            }
                            else if (nextPip.SubEntityType == PipeSubEntityType.Curved)
                            {
                                var ptStartFlat = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);

                                var ptMidFlat = GetCurvedPipeMidPointReturnFlat(doc, nextPip);
                                var ptEndFlat = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);
                                var curvePipeID = ObjectId.Null;
                                curvePipeID = GenACADFunctions.AddArcBy3Pts(ptStartFlat, ptMidFlat, ptEndFlat);
                                var curvePip = curvePipeID.GetObject(OpenMode.ForWrite) as Arc;
                                points.Add(new Point3d(curvePip.StartPoint.X, curvePip.StartPoint.Y, 
                                    convertPipeElevationToCorrectAlignment(nextPip, 
                                        getPipeStartElevAfterStructureWidth(doc, nextPip), mode)));

                                curvePip.Erase();
                            }
                            else
                                return ObjectId.Null;

                            break;
                        case 3:
                            points.Add(selFl.EndPoint);
                            if (nextPip.SubEntityType == PipeSubEntityType.Straight)
                            {
                                var innerCoordAdd = GetPipeEndPointatStructureInnerWall(doc, nextPip, prevElev, nextElev, mode, Math.PI);
                                points.Add(innerCoordAdd);
                            }
                            else if (nextPip.SubEntityType == PipeSubEntityType.Curved)
                            {

                                var ptStartFlat = GetPipeStartPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);

                                var ptMidFlat = GetCurvedPipeMidPointReturnFlat(doc, nextPip);
                                var ptEndFlat = GetPipeEndPointatStructureInnerWallCurvedPipeReturnFlat(doc, 
                                    nextPip, prevElev, nextElev);
                                var curvePipeID = ObjectId.Null;
                                curvePipeID = GenACADFunctions.AddArcBy3Pts(ptStartFlat, ptMidFlat, ptEndFlat);
                                var curvePip = curvePipeID.GetObject(OpenMode.ForWrite) as Arc;
                                points.Add(new Point3d(curvePip.EndPoint.X, curvePip.EndPoint.Y, 
                                    convertPipeElevationToCorrectAlignment(nextPip, 
                                        getPipeEndElevAfterStructureWidth(doc, nextPip), mode)));

                                curvePip.Erase();
                            }
                            else
                                return ObjectId.Null;

                            break;
                    }

                    // The connector is an open two-point 3D polyline from the feature line end to
                    // the pipe point.
                    polyline3d = CreatePolyline3D(points, false);
                  
                    var settingsObject =
                        settingsCollection.GetSettingsByType(typeof(Settings.SettingsFeatureLineFromPipes));
                    var settingsFlFromPipes = (SettingsFeatureLineFromPipes)settingsObject;

                    // The site rule matches DrawPipeExcavationLines: a null or blank name, or
                    // KeywordNone in angle brackets, means no site.
                    if (settingsFlFromPipes.ObjectSite == null || string.IsNullOrWhiteSpace(settingsFlFromPipes.ObjectSite) ||
                        settingsFlFromPipes.ObjectSite == "<" + Keywords.KeywordNone + ">")
                    {
                        flId = GenFeatureLines.createFeatureLineByObject(polyline3d.ObjectId, "", settingsFlFromPipes.ObjectLayer, settingsFlFromPipes.ObjectStyle,
                            true);
                    }
                    else
                    {
                        var objSiteId = GenSiteFunctions.getSiteId(settingsFlFromPipes.ObjectSite);
                        flId = GenFeatureLines.createFeatureLineByObject(polyline3d.ObjectId, "", settingsFlFromPipes.ObjectLayer, settingsFlFromPipes.ObjectStyle,
                            true, objSiteId);
                    }

                    tr.Commit();
                }
            }

            return flId;
        }

        /// <summary>
        /// Joins feature lines by running the AeccJoinFeatures command, with the first id as the
        /// base selection and the rest as the second selection. The joined result is read back as
        /// the last created object, and its first id is returned. An empty collection, a failed
        /// read-back or an ArgumentException gives ObjectId.Null; the exception message is shown in
        /// a warning box titled with appData.AppName.
        /// </summary>
        public static ObjectId joinFeatureLines(ObjectIdCollection flIdColl, FlexAppData appData)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                if (flIdColl.Count > 0)
                {
                    // SelectionSet.FromObjectIds takes an array, so each group is copied out of
                    // its ObjectIdCollection first.
                    var objidb = new ObjectIdCollection { flIdColl[0] };
                    var objids1 = new ObjectId[objidb.Count];
                    objidb.CopyTo(objids1, 0);
                    var selb = SelectionSet.FromObjectIds(objids1);

                    var objidaft = new ObjectIdCollection();

                    for (int i = 1; i <= flIdColl.Count - 1; i++)
                    {
                        objidaft.Add(flIdColl[i]);
                    }

                    var objids2 = new ObjectId[objidaft.Count];
                    objidaft.CopyTo(objids2, 0);
                    var selaft = SelectionSet.FromObjectIds(objids2);

                    // CMDECHO is saved and set to 0 around the command, then restored to the saved
                    // value.
                    var v = Application.GetSystemVariable("CMDECHO");
                    Application.SetSystemVariable("CMDECHO", 0);
                    // The keyword M follows the base selection, then come the other feature lines,
                    // and two empty strings answer the remaining prompts; with a single id the
                    // second selection set is empty.
                    doc.Editor.Command("_AeccJoinFeatures", selb, "M", selaft, "", "");
                    doc.Editor.SelectLast();
                    // Only the result of the second SelectLast call is checked and used.
                    var selOH = doc.Editor.SelectLast();
                    Application.SetSystemVariable("CMDECHO", v);


                    if (selOH.Status != PromptStatus.OK)
                    {
                        doc.Editor.WriteMessage(
                            Environment.NewLine + "Error returning Joined feature line");
                        return ObjectId.Null;
                    }

                    // Only the first id of the last-object selection is returned.
                    return selOH.Value.GetObjectIds()[0];

                }

                return ObjectId.Null;
            }
            catch (ArgumentException e)
            {
                // Only ArgumentException is caught here; its message is shown and the join yields
                // no id.
                UiUtility.ShowMessageBoxWarning(appData.AppName, e.Message);
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Returns the start elevation shifted by the start structure width times the absolute
        /// slope, up when the pipe rises from start to end and down otherwise. For example, start
        /// 50, end 51, width 0.6 and slope 0.02 give 50.012. The value is a raw elevation, which
        /// drawFeatureLineBetweenSegments converts by mode.
        /// </summary>
        public static double getPipeStartElevAfterStructureWidth(Document doc, Pipe selPrt)
        {
            double elev = 0.0;
            if (selPrt.StartPoint.Z < selPrt.EndPoint.Z)
                elev = selPrt.StartPoint.Z + GenPipeNetworkFunctions.GetPipeStartStructureWidth(doc, selPrt.ObjectId)
                    * Math.Abs(selPrt.Slope);
            else
                elev = selPrt.StartPoint.Z - GenPipeNetworkFunctions.GetPipeStartStructureWidth(doc, selPrt.ObjectId)
                    * Math.Abs(selPrt.Slope);

            return elev;
        }

        /// <summary>
        /// Returns the end elevation shifted by the end structure width times the absolute slope,
        /// following the same direction rule as the start version: up when the start is lower than
        /// the end, down otherwise. For example, start 50, end 51, width 0.6 and slope 0.02 give
        /// 51.012.
        /// </summary>
        public static double getPipeEndElevAfterStructureWidth(Document doc, Pipe selPrt)
        {
            double elev = 0.0;
            if (selPrt.StartPoint.Z < selPrt.EndPoint.Z)
                elev = selPrt.EndPoint.Z + GenPipeNetworkFunctions.GetPipeEndStructureWidth(doc, selPrt.ObjectId)
                    * Math.Abs(selPrt.Slope);
            else
                elev = selPrt.EndPoint.Z - GenPipeNetworkFunctions.GetPipeEndStructureWidth(doc, selPrt.ObjectId)
                    * Math.Abs(selPrt.Slope);

            return elev;
        }
    }
}
