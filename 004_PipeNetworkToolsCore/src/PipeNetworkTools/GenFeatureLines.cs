/*
 * Creates Civil 3D feature lines, either by converting an existing entity or as two-point lines
 * built along a pipe or across a structure, and converts feature lines back into 3D polylines.
 * CreateFeatureLinesOfParts walks an ordered list of part ids. Pipes go to
 * CreateFeatureLineFromPipe; other parts go to CreateFeatureLineAcrossStructure, together with
 * their list neighbours. Both compute two points, whose elevations come from
 * CalculatePipeOutputElevation and the settings' ElevationMode, draw a temporary polyline through
 * CreatePolyline3D, and pass it to createFeatureLineByObject, which converts it and erases it.
 * Each method starts its own transaction on the active document, so calls made while an outer
 * transaction is open are nested inside it.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Settings;
using PipeNetworkToolsCore;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_PipeNetworkResources.Localization;

namespace PipeNetworkTools
{
    /// <summary>
    /// Static helpers with no fields. Every method resolves the document, database and Civil
    /// document from the active MDI document at call time rather than taking them as parameters.
    /// </summary>
    public class GenFeatureLines
    {

        #region "FeatureLine"

        /// <summary>
        /// Converts the entity objId into a feature line named flName, placed in siteId when that
        /// id is not null. Returns ObjectId.Null when creation throws. The style is applied only
        /// when a feature-line style with exactly that name exists. The layer name is assigned
        /// without any check. The erase step does not depend on whether flId was produced.
        /// </summary>
        public static ObjectId createFeatureLineByObject(ObjectId objId, string flName, string layNm, string styleNm, bool eraseOrig, ObjectId siteId)
        {
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civdoc = CivilApplication.ActiveDocument;
            ObjectId flId = ObjectId.Null;
            using (Transaction Tx = dwg.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    // A null site id selects the overload without a site argument.
                    if(siteId.IsNull)
                    {
                        flId = FeatureLine.Create(flName, objId);
                    }
                    else
                    {
                        flId = FeatureLine.Create(flName, objId, siteId);
                    }
                }
                catch(System.Exception ex)
                {
                    // Only this exact message text produces a user-facing error. Any other
                    // exception is swallowed, flId stays Null, and the style and layer steps are
                    // skipped.
                    if(ex.Message == "The entity isn't planar to the World Coordinate System and can't be converted.")
                    {
                        UiUtility.ShowMessageBoxError(Product.PipeNetworkTools, ErrorMessages.ErrorCantConvertArcToFeatureLine);
                    }
                }
                if (! flId.IsNull)
                {
                    // GetObject without an explicit transaction opens the object through the top
                    // transaction, which is Tx here.
                    FeatureLine fl = flId.GetObject(OpenMode.ForWrite) as FeatureLine;
                    if (styleNm != null)
                    {
                        // doesFLStyleExist starts its own transaction, which nests inside Tx while
                        // Tx is open.
                        if(doesFLStyleExist(civdoc, styleNm))
                        {
                            fl.StyleName = styleNm;
                        }
                    }
                    if (layNm != null)
                    {
                        fl.Layer = layNm;
                    }
                }
                if (eraseOrig)
                {
                    GenACADFunctions.EraseObject(objId);
                }
                // Committing keeps the style and layer edits, and the erase; disposing Tx without
                // a commit would roll them back.
                Tx.Commit();
            }
            return flId;
        }

        /// <summary>
        /// Passing ObjectId.Null as the site sends creation down the branch without a site.
        /// </summary>
        public static ObjectId createFeatureLineByObject(ObjectId objId, string flName, string layNm, string styleNm, bool eraseOrig)
        {
            return createFeatureLineByObject(objId, flName, layNm,styleNm, eraseOrig, ObjectId.Null);
        }

        /// <summary>
        /// Scans every feature-line style in the Civil document and compares names with ==, which
        /// is ordinal and case-sensitive, so "Road" does not match "road". The loop does not stop
        /// at the first match. An empty style collection returns false. The transaction only reads,
        /// so it is disposed without a commit.
        /// </summary>
        public static bool doesFLStyleExist(CivilDocument civildoc, string styleNm)
        {
            bool styleExists = false;
            using (Transaction Tx = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                foreach (ObjectId flsId in civildoc.Styles.FeatureLineStyles)
                {
                    FeatureLineStyle flSt = flsId.GetObject(OpenMode.ForRead) as FeatureLineStyle;
                    if (flSt.Name == styleNm)
                    {
                        styleExists = true;
                    }
                }
            }
            return styleExists;
        }
        #endregion

        /// <summary>
        /// Explodes a feature line and appends the resulting objects to model space. Returns the id
        /// of the last one appended, or ObjectId.Null when featureLineId does not open as a
        /// FeatureLine. When layerName does not exist, each polyline keeps the layer it came out of
        /// the explode with.
        /// </summary>
        public static ObjectId Create3DPolyFromFeatureLine(ObjectId featureLineId, string layerName, bool eraseFeatureLine)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            ObjectId po3D_Id = ObjectId.Null;
            // An open-close transaction is used here, unlike the regular transactions elsewhere in
            // this class.
            using (Transaction Tx = doc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable BTab = Tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord MSRec = Tx.GetObject(BTab[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                Autodesk.Civil.DatabaseServices.FeatureLine fl = Tx.GetObject(featureLineId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine;
                DBObjectCollection dbObjs = new DBObjectCollection();
                if (fl != null)
                {
                    // Explode fills dbObjs with new objects that are not yet in the database. They
                    // have to be appended to a block table record and registered with the
                    // transaction, or they are not saved.
                    fl.Explode(dbObjs);
                    foreach (Autodesk.AutoCAD.DatabaseServices.DBObject ent in dbObjs)
                    {
                        Autodesk.AutoCAD.DatabaseServices.Polyline3d po3d = ent as Polyline3d;
                        if (GenACADFunctions.doesLayerExist(layerName))
                        {
                            po3d.Layer = layerName;
                        }
                        // po3D_Id is overwritten on each pass, so when the explode yields several
                        // objects only the last id is returned.
                        po3D_Id = MSRec.AppendEntity(po3d);
                        Tx.AddNewlyCreatedDBObject(ent, true);
                    }
                    if (eraseFeatureLine)
                    {
                        // fl was opened ForRead, so it must be upgraded to write before Erase.
                        fl.UpgradeOpen();
                        fl.Erase();
                    }
                }

                Tx.Commit();
            }
            return po3D_Id;

        }

        /// <summary>
        /// Builds a two-point feature line along one pipe and returns its id. Returns ObjectId.Null
        /// when pipeId is not exactly a Pipe. When trimming is on, each end is moved to where the
        /// pipe crosses the structure at that end, if GenMath returns one or two crossing points.
        /// </summary>
        internal static ObjectId CreateFeatureLineFromPipe(ObjectId pipeId, SettingsFeatureLineFromPipes settings, bool trimAtStructureInnerWalls = true)
        {
            ObjectId flId = ObjectId.Null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor edt = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = Tx.GetObject(pipeId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // An exact GetType comparison, so subclasses of Pipe do not qualify.
                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = (Autodesk.Civil.DatabaseServices.Pipe)ent;
                    // X and Y come from the pipe ends, and Z is recalculated for the configured
                    // elevation mode.
                    Point3d startPt = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, settings.ElevationMode));
                    Point3d endPt = new Point3d(pipe.EndPoint.X,pipe.EndPoint.Y, GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, settings.ElevationMode));
                    if(trimAtStructureInnerWalls)
                    {
                        //trimm at structure inner walls
                        ObjectId strtStId = ObjectId.Null;
                        ObjectId endStId = ObjectId.Null;
                        // The structure linked as the start is not assumed to sit at StartPoint.
                        // Example: the start structure is at (0,0), StartPoint is (10,0) and
                        // EndPoint is (0,0). The distances are 10 and 0, so strtStId becomes
                        // EndStructureId.
                        if (pipe.StartStructureId != ObjectId.Null)
                        {
                            Autodesk.Civil.DatabaseServices.Structure strStrt = Tx.GetObject(pipe.StartStructureId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                            if (strStrt.Location.DistanceTo(pipe.StartPoint) < strStrt.Location.DistanceTo(pipe.EndPoint))
                            {
                                strtStId = pipe.StartStructureId;
                            }
                            else
                            {
                                strtStId = pipe.EndStructureId;
                            }
                        }
                        // The same check for the end side, so endStId ends up as the structure
                        // nearer EndPoint.
                        if (pipe.EndStructureId != ObjectId.Null)
                        {
                            Autodesk.Civil.DatabaseServices.Structure endStrt = Tx.GetObject(pipe.EndStructureId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                            if (endStrt.Location.DistanceTo(pipe.EndPoint) < endStrt.Location.DistanceTo(pipe.StartPoint))
                            {
                                endStId = pipe.EndStructureId;
                            }
                            else
                            {
                                endStId = pipe.StartStructureId;
                            }
                        }

                        // A null result, or any count other than 1 or 2, leaves that end at the
                        // untrimmed pipe point.
                        Point3dCollection pipeStructIntseccolStrt = GenMath.GetPipeIntersectionsOfStructure(pipe.ObjectId, strtStId);
                        Point3dCollection pipeStructIntseccolEnd = GenMath.GetPipeIntersectionsOfStructure(pipe.ObjectId, endStId);
                        if (pipeStructIntseccolStrt != null )
                        {
                            // With a single crossing, its X and Y are used, and Z is taken from
                            // GetElevOnMainAtPoint at that spot and then adjusted for the
                            // elevation mode.
                            if (pipeStructIntseccolStrt.Count == 1)
                            {
                                startPt = new Point3d(pipeStructIntseccolStrt[0].X, pipeStructIntseccolStrt[0].Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolStrt[0].X, pipeStructIntseccolStrt[0].Y)), settings.ElevationMode));
                            }
                            else if (pipeStructIntseccolStrt.Count == 2)
                            {
                                // With two crossings, the one nearer the pipe's other end is kept.
                                // Example: the pipe runs from (0,0) to (100,0) and the crossings
                                // are at x=-1 and x=1. The distances to EndPoint are 101 and 99,
                                // so index 1 (x=1) is used. On a tie, index 0 is used.
                                if (pipeStructIntseccolStrt[0].DistanceTo(pipe.EndPoint) > pipeStructIntseccolStrt[1].DistanceTo(pipe.EndPoint))
                                {
                                    startPt = new Point3d(pipeStructIntseccolStrt[1].X, pipeStructIntseccolStrt[1].Y,
                                        GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolStrt[1].X, pipeStructIntseccolStrt[1].Y)), settings.ElevationMode));
                                }
                                else
                                {
                                    startPt = new Point3d(pipeStructIntseccolStrt[0].X, pipeStructIntseccolStrt[0].Y,
                                        GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolStrt[0].X, pipeStructIntseccolStrt[0].Y)), settings.ElevationMode));
                                }
                            }
                        } 
                        if (pipeStructIntseccolEnd != null)
                        {
                            if (pipeStructIntseccolEnd.Count == 1)
                            {
                                endPt = new Point3d(pipeStructIntseccolEnd[0].X, pipeStructIntseccolEnd[0].Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolEnd[0].X, pipeStructIntseccolEnd[0].Y)), settings.ElevationMode));
                            }
                            else if (pipeStructIntseccolEnd.Count == 2)
                            {
                                // Mirrors the start case: the crossing nearer StartPoint becomes
                                // the new end point.
                                if (pipeStructIntseccolEnd[0].DistanceTo(pipe.StartPoint) > pipeStructIntseccolEnd[1].DistanceTo(pipe.StartPoint))
                                {
                                    endPt = new Point3d(pipeStructIntseccolEnd[1].X, pipeStructIntseccolEnd[1].Y,
                                        GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolEnd[1].X, pipeStructIntseccolEnd[1].Y)), settings.ElevationMode));
                                }
                                else
                                {
                                    endPt = new Point3d(pipeStructIntseccolEnd[0].X, pipeStructIntseccolEnd[0].Y,
                                        GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccolEnd[0].X, pipeStructIntseccolEnd[0].Y)), settings.ElevationMode));
                                }
                            }
                        }
                    }

                    // Only the two points go into the boundary, so the resulting line is straight
                    // between the possibly trimmed ends.
                    Point3dCollection boundary = new Point3dCollection();
                    boundary.Add(startPt);
                    boundary.Add(endPt);
                    // This polyline is temporary: eraseOrig is true in both calls below, so it is
                    // erased after the conversion.
                    ObjectId trimmedBoundaryPolyId = CreatePolyline3D(boundary, false);
                    // A null or blank site name, or the keyword for none wrapped in angle
                    // brackets, means the feature line is created without a site. Any other name
                    // is resolved to an id through Civil3D.SiteIdByName.
                    if (settings.ObjectSite == null || string.IsNullOrWhiteSpace(settings.ObjectSite) || settings.ObjectSite == "<" +Keywords.KeywordNone + ">")
                    {
                        // The feature line name is the localized format string filled with the
                        // pipe name.
                        flId = createFeatureLineByObject(trimmedBoundaryPolyId, String.Format(MessageStrings.MessageFeatureLineFromPipeName, pipe.Name),
                              settings.ObjectLayer, settings.ObjectStyle, true);
                    }
                    else
                    {
                        flId = createFeatureLineByObject(trimmedBoundaryPolyId, String.Format(MessageStrings.MessageFeatureLineFromPipeName, pipe.Name),
                              settings.ObjectLayer, settings.ObjectStyle, true, Civil3D.SiteIdByName(settings.ObjectSite));
                    }
                }
                // The polyline and feature line are created in transactions nested inside Tx, so
                // their changes are kept only once this outer commit runs.
                Tx.Commit();
            }
            return flId;
        }
        /// <summary>
        /// Creates a 3D polyline in model space with one vertex per point, in collection order, and
        /// returns its id. An empty collection yields a polyline with no vertices.
        /// </summary>
        internal static ObjectId CreatePolyline3D(Point3dCollection boundary, bool closed)
        {
            Autodesk.AutoCAD.DatabaseServices.Database dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            Polyline3d po3d = null;
            using (Transaction Tx = dwg.TransactionManager.StartTransaction())
            {
                // GetObject without a transaction argument uses the top transaction, which is Tx.
                BlockTable BTab = dwg.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                BlockTableRecord MSpace = Tx.GetObject(BTab[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                Polyline3d poly = new Polyline3d();
                poly.SetDatabaseDefaults();
                // The polyline is appended to model space before any vertex is added. This makes
                // each appended vertex database-resident too, so it can be registered with
                // AddNewlyCreatedDBObject.
                MSpace.AppendEntity(poly);
                Tx.AddNewlyCreatedDBObject(poly, true);
                foreach (Point3d pt in boundary)
                {
                    PolylineVertex3d vert = new PolylineVertex3d(pt);
                    poly.AppendVertex(vert);
                    Tx.AddNewlyCreatedDBObject(vert, true);
                }
                poly.Closed = closed;
                po3d = poly;
                Tx.Commit();
            }
            // po3d is still usable after the using block because only its ObjectId is read, and
            // the commit has already made the id permanent.
            return po3d.ObjectId;
        }

        /// <summary>
        /// Creates feature lines for a selection of parts and returns the ids that were produced,
        /// so the result can be shorter than the input. Order matters: a non-pipe part treats the
        /// ids directly before and after it in the collection as its connecting pipes. Example: for
        /// [P1, S1, P2], S1 gets P1 as the previous pipe and P2 as the next. A structure at index 0
        /// gets ObjectId.Null as its previous id.
        /// </summary>
        public static ObjectIdCollection CreateFeatureLinesOfParts(ObjectIdCollection selPartIdColl, SettingsFeatureLineFromPipes settings, bool trimAtStructureInnerWalls = true)
        {
            ObjectIdCollection retObjIdCol = new ObjectIdCollection();
            for (int i = 0; i < selPartIdColl.Count; i++)
            {
                ObjectId flId = ObjectId.Null;
                if (GenPipeNetworkFunctions.IsPipe(selPartIdColl[i]))
                {
                    flId = CreateFeatureLineFromPipe(selPartIdColl[i], settings, trimAtStructureInnerWalls);
                }
                else
                {
                    // When trimming is off, non-pipe parts are skipped and produce no feature
                    // line.
                    if(trimAtStructureInnerWalls)
                    {
                        ObjectId beforeId = ObjectId.Null;
                        ObjectId afterId = ObjectId.Null;
                        if (i > 0)
                        {
                            beforeId = selPartIdColl[i - 1];
                        }
                        if (i < selPartIdColl.Count - 1)
                        {
                            afterId = selPartIdColl[i + 1];
                        }
                        flId = CreateFeatureLineAcrossStructure(selPartIdColl[i], beforeId, afterId, settings);

                    }
                }
                // ObjectId.Null results, for example from failed conversions, are left out of the
                // returned collection.
                if (flId != ObjectId.Null)
                {
                    retObjIdCol.Add(flId);
                }
            }

            return retObjIdCol;
        }

        /// <summary>
        /// Builds a two-point feature line through a structure: from where the previous pipe meets
        /// it to where the next pipe meets it. Both points start at the structure location, or at
        /// the origin when structureId is not exactly a Structure. A side whose neighbour is null
        /// or not a Pipe keeps that starting point.
        /// </summary>
        internal static ObjectId CreateFeatureLineAcrossStructure(ObjectId structureId, ObjectId previousPipeId, ObjectId nextPipeId, SettingsFeatureLineFromPipes settings)
        {
            ObjectId flId = ObjectId.Null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor edt = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity befEnt = null;
                if (previousPipeId != ObjectId.Null)
                {
                    befEnt = Tx.GetObject(previousPipeId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                }
                Autodesk.AutoCAD.DatabaseServices.Entity aftEnt = null;
                if (nextPipeId != ObjectId.Null)
                {
                    aftEnt = Tx.GetObject(nextPipeId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                }
                Autodesk.AutoCAD.DatabaseServices.Entity strRefEnt = Tx.GetObject(structureId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                Point3d structPt1 = Point3d.Origin;
                Point3d structPt2 = Point3d.Origin;
                // An exact type match is required. Any other part leaves both points at
                // Point3d.Origin, which also becomes the reference for choosing the pipe end
                // below.
                if (strRefEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                {
                    Autodesk.Civil.DatabaseServices.Structure structure = strRefEnt as Autodesk.Civil.DatabaseServices.Structure;
                    structPt1 = structure.Location;
                    structPt2 = structure.Location;
                }
                Point3dCollection boundary = new Point3dCollection();
                if (befEnt != null )
                {
                    if(befEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe pipe = (Autodesk.Civil.DatabaseServices.Pipe)befEnt;

                        bool isStartPt = false;
                        // Picks the pipe end nearer the structure as the fallback point. isStartPt
                        // records whether that end was StartPoint, for the two-crossing choice
                        // below.
                        if(structPt1.DistanceTo(pipe.StartPoint) < structPt1.DistanceTo(pipe.EndPoint))
                        {
                            structPt1 = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, settings.ElevationMode));
                            isStartPt = true;
                        }
                        else
                        {
                            structPt1 = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, settings.ElevationMode));
                        }
                        // The crossings are computed between this pipe and the current structure.
                        // A null result, or any count other than 1 or 2, leaves the fallback pipe
                        // end in place.
                        Point3dCollection pipeStructIntseccol= GenMath.GetPipeIntersectionsOfStructure(pipe.ObjectId, structureId);
                        if (pipeStructIntseccol != null)
                        {
                            if (pipeStructIntseccol.Count == 1)
                            {
                                structPt1 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                            }
                            else if (pipeStructIntseccol.Count == 2)
                            {
                                // With two crossings, the one nearer the pipe end that lies at the
                                // structure is kept. Example: with distances to that end of 1.5
                                // for index 0 and 0.5 for index 1, index 1 is used. On a tie,
                                // index 0 is used.
                                if(isStartPt)
                                {
                                    if (pipeStructIntseccol[0].DistanceTo(pipe.StartPoint) > pipeStructIntseccol[1].DistanceTo(pipe.StartPoint))
                                    {
                                        structPt1 = new Point3d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y,
                                             GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y)), settings.ElevationMode));
                                    }
                                    else
                                    {
                                        structPt1 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                                    }
                                }
                                else
                                {
                                    if (pipeStructIntseccol[0].DistanceTo(pipe.EndPoint) > pipeStructIntseccol[1].DistanceTo(pipe.EndPoint))
                                    {
                                        structPt1 = new Point3d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y)), settings.ElevationMode));
                                    }
                                    else
                                    {
                                        structPt1 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                                    }
                                }
                            }
                        }
                    }
                }
                // The previous-pipe point goes in first and the next-pipe point second, so the
                // line runs from the previous pipe toward the next one.
                boundary.Add(structPt1);
                if (aftEnt != null)
                {
                    if (aftEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                    {
                        bool isStartPt= false;
                        Autodesk.Civil.DatabaseServices.Pipe pipe = (Autodesk.Civil.DatabaseServices.Pipe)aftEnt;
                        // Same end choice for the next pipe, measured from structPt2, which is
                        // still the structure location at this point.
                        if (structPt2.DistanceTo(pipe.StartPoint) < structPt2.DistanceTo(pipe.EndPoint))
                        {
                            structPt2 = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, settings.ElevationMode));
                            isStartPt = true;
                        }
                        else
                        {
                            structPt2 = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, settings.ElevationMode));
                        }
                        Point3dCollection pipeStructIntseccol = GenMath.GetPipeIntersectionsOfStructure(pipe.ObjectId, structureId);
                        if (pipeStructIntseccol != null)
                        {
                            if (pipeStructIntseccol.Count == 1)
                            {
                                structPt2 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                    GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                            }
                            else if (pipeStructIntseccol.Count == 2)
                            {
                                // Same two-crossing rule as for the previous pipe: the crossing
                                // nearer the pipe end at the structure wins.
                                if (isStartPt)
                                {
                                    if (pipeStructIntseccol[0].DistanceTo(pipe.StartPoint) > pipeStructIntseccol[1].DistanceTo(pipe.StartPoint))
                                    {
                                        structPt2 = new Point3d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y)), settings.ElevationMode));
                                    }
                                    else
                                    {
                                        structPt2 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                                    }
                                }
                                else
                                {
                                    if (pipeStructIntseccol[0].DistanceTo(pipe.EndPoint) > pipeStructIntseccol[1].DistanceTo(pipe.EndPoint))
                                    {
                                        structPt2 = new Point3d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[1].X, pipeStructIntseccol[1].Y)), settings.ElevationMode));
                                    }
                                    else
                                    {
                                        structPt2 = new Point3d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y,
                                            GenPipeNetworkFunctions.CalculatePipeOutputElevation(pipe, GenPipeNetworkFunctions.GetElevOnMainAtPoint(pipe, new Point2d(pipeStructIntseccol[0].X, pipeStructIntseccol[0].Y)), settings.ElevationMode));
                                    }
                                }
                            }
                        }
                    }
                }
                boundary.Add(structPt2);
                // A temporary polyline, erased by createFeatureLineByObject because eraseOrig is
                // true in both calls below.
                ObjectId trimmedBoundaryPolyId = CreatePolyline3D(boundary, false);

                // Same site rule as for pipes. The name uses the same format string, filled with
                // the structure's name instead of a pipe name.
                if (settings.ObjectSite == null || string.IsNullOrWhiteSpace(settings.ObjectSite) || settings.ObjectSite == "<" + Keywords.KeywordNone + ">")
                {
                    flId = createFeatureLineByObject(trimmedBoundaryPolyId, string.Format(MessageStrings.MessageFeatureLineFromPipeName, GenPipeNetworkFunctions.GetStructureName( structureId)),
                          settings.ObjectLayer, settings.ObjectStyle, true);
                }
                else
                {
                    flId = createFeatureLineByObject(trimmedBoundaryPolyId, string.Format(MessageStrings.MessageFeatureLineFromPipeName, GenPipeNetworkFunctions.GetStructureName(structureId)),
                          settings.ObjectLayer, settings.ObjectStyle, true, Civil3D.SiteIdByName(settings.ObjectSite));
                }
                // Commits the outer transaction, which keeps the nested polyline and feature-line
                // changes.
                Tx.Commit();
            }
            return flId;
        }

        /// <summary>
        /// Reads the layer name from the drawing's object-layer settings for the feature-line
        /// object type.
        /// </summary>
        public static string GetDrawingFeatureLineLayer()
        {
            return CivilApplication.ActiveDocument.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.FeatureLine).LayerName;
        }

        /// <summary>
        /// Reads the default feature-line style name from the create-feature-lines command settings
        /// of the active Civil document.
        /// </summary>
        public static string GetDrawingFeatureLineStyle()
        {
            return CivilApplication.ActiveDocument.Settings.GetSettings<SettingsCmdCreateFeatureLines>().Styles.FeatureLineStyle.Value;
        }

    }
}
