/*
 * Builds a new Civil 3D feature line offset sideways from an existing one, with elevations changed
 * by a step rule. StepOffsetFL gets a flat offset polyline of the source through
 * getFeatureLineSourceGeometryAsPolyline and creates the new feature line from it. It then copies
 * heights from the source's PI points by index and inserts elevation points near the source's
 * elevation points, passing each height through calculateFLPtElev. Temporary polylines are erased
 * before the outer transaction commits.
 */
using System;
using System.Collections.Generic;
using static System.Environment;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Localization;

using CivilApplication = Autodesk.Civil.ApplicationServices.CivilApplication;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace PipeNetworkTools;

public class StepOffsetFeatureLine
    {
        /// <summary>
        /// Returns ObjectId.Null when srcFlId is not a feature line or no offset geometry could be
        /// built, and otherwise the new feature line's id. calcMethod and elevationFactor go
        /// unchanged to calculateFLPtElev, and appData only supplies the message box title.
        /// </summary>
        public static ObjectId StepOffsetFL(ObjectId srcFlId, string styleNm, string siteNm, string layNm, double offsetDistance, string calcMethod, double elevationFactor, FlexLicense.FlexAppData appData)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            var civDoc = CivilApplication.ActiveDocument;

            ObjectId offsetFlId = ObjectId.Null;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                FeatureLine srcFL = srcFlId.GetObject(OpenMode.ForRead) as FeatureLine;

                if (srcFL != null)
                {
                    //get points for source FL
                    Point3dCollection srcPtsAll = srcFL.GetPoints(FeatureLinePointType.AllPoints);
                    // PI points drive the index-based height copy below. Elevation points are
                    // projected separately and inserted afterwards.
                    Point3dCollection srcPtsCurveVertex = srcFL.GetPoints(FeatureLinePointType.PIPoint);
                    Point3dCollection srcPtsElev = srcFL.GetPoints(FeatureLinePointType.ElevationPoint);

                    //create a 2D copy of the FL as a polyline for offset distance calculations
                    ObjectId srcPlId = getFeatureLineSourceGeometryAsPolyline(doc, db, ed, srcFL.ObjectId, offsetDistance);

                    // The helper returns Null when exploding the source gave no Polyline, so there
                    // is nothing to build the new line from.
                    if (srcPlId == ObjectId.Null)
                    {
                        ed.WriteMessage(NewLine + ErrorMessages.ErrorGettingSourceGeometry + "; " + StringResources.CommandCancelled);
                        tr.Dispose();
                        return ObjectId.Null;
                    }

                    //draw offset polyline
                    ObjectId offsetPlId = GenACADFunctions.GetPolyOffset(db, srcPtsAll, offsetDistance);

                    // calculate offset points
                    FeatureLine offsetFL;
                    Point3dCollection offsetPts = new Point3dCollection();

                    // Makes one projected point per source elevation point, in the same order. The
                    // Z values of these points later go through calculateFLPtElev.
                    foreach (Point3d pt in srcPtsElev)
                    {
                        offsetPts.Add(GenACADFunctions.GetPtPerpToPolyAtDistance(db, pt, srcPlId, offsetDistance));
                    }

                    //create feature line from offset points
                    if (siteNm == "<Not Assigned>")
                    {
                        try
                        {
                            ObjectId id = srcFL.SiteId;

                            offsetFlId = FeatureLine.Create("", srcPlId, id);
                        }
                        catch (NullReferenceException)
                        {
                            offsetFlId = FeatureLine.Create("", srcPlId);
                        }
                    }
                    else if (siteNm != null)
                    {
                        offsetFlId = FeatureLine.Create("", srcPlId, GenSiteFunctions.getSiteId(siteNm)); //create FL with site
                    }
                    else
                    {
                        offsetFlId = FeatureLine.Create("", srcPlId); //create FL without site
                    }

                    offsetFL = offsetFlId.GetObject(OpenMode.ForWrite) as FeatureLine;

                    //apply FL Style
                    if (GenFeatureLines.doesFLStyleExist(civDoc, styleNm)) offsetFL.StyleName = styleNm;

                    // A bad layer name does not stop the command. The user is warned, and the
                    // feature line keeps the layer it was created on.
                    try
                    {
                        offsetFL.Layer = layNm;
                    }
                    catch (Exception e)
                    {
                        // Specified Layer Name not found, using preiously assigned layer for listbox 
                        MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.Show(appData.AppName,
                                                     e.Message + " " + 
                                                     string.Format(ErrorMessages.ErrorLayerNotFound, layNm),
                                                     null,
                                                     MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.MelmevexMessageBoxImages.Warning_Caution,
                                                     new List<MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.MelmevexMessageBoxResults>
                                                     { MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.MelmevexMessageBoxResults.OK },
                                                     MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.MelmevexMessageBoxResults.Yes,
                                                     MELMEVEX_AppCoreResources.Core.MelmevexMessageBox.MelmevexMessageBoxResults.None);
                    }

                    //assign elevations to FL points                    
                    for (int l = 0; l <= srcPtsCurveVertex.Count - 1; l++)
                    {
                        // Assumes point l of the new line matches PI point l of the source. Any
                        // index whose SetPointElevation throws ArgumentException is skipped and
                        // keeps its created height.
                        try
                        {
                            offsetFL.SetPointElevation(l, calculateFLPtElev(calcMethod, srcPtsCurveVertex[l].Z, offsetDistance, elevationFactor));
                        }
                        catch (System.ArgumentException) { }
                    }

                    // insert elevations points into polyline
                    for (int i = 0; i <= offsetPts.Count - 1; i++)
                    {
                        // The projected point is moved onto the new line, and extend true lets it
                        // land on the line's extension. It is then given a stepped height, and an
                        // insertion that throws ArgumentException is dropped.
                        Point3d closePt =  offsetFL.GetClosestPointTo(offsetPts[i], true);
                        Point3d elevPoint = new Point3d(closePt.X, closePt.Y, calculateFLPtElev(calcMethod, offsetPts[i].Z, offsetDistance, elevationFactor));

                        try
                        {
                            offsetFL.InsertElevationPoint(elevPoint);
                        }
                        catch (System.ArgumentException) { }
                    }

                    // Both temporary polylines are erased before commit so that only the new
                    // feature line remains. offsetPlId may be Null, so it is checked first.
                    Entity p2 = srcPlId.GetObject(OpenMode.ForWrite) as Entity;
                    p2.Erase();
                    if (!offsetPlId.IsNull) (offsetPlId.GetObject(OpenMode.ForWrite) as Entity)?.Erase();

                    tr.Commit();
                }
            }
            return offsetFlId;
        }

        /// <summary>
        /// Edits the source feature line in place: its heights are zeroed so the explosion is flat,
        /// then restored by index from allPts before commit. Returns the id of the curve made by
        /// offsetting an exploded Polyline at offsetDist, or Null if the explosion yields no
        /// Polyline.
        /// </summary>
        public static ObjectId getFeatureLineSourceGeometryAsPolyline(Document doc, Database db, Editor ed, ObjectId flid, double offsetDist)
        {
            ObjectId ofst = ObjectId.Null;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                FeatureLine fl = flid.GetObject(OpenMode.ForWrite) as FeatureLine;

                // reset elevation to zero to get 2D
                Point3dCollection allPts = fl.GetPoints(FeatureLinePointType.AllPoints);

                for (int i = 0; i <= fl.GetPoints(FeatureLinePointType.AllPoints).Count - 1; i++)
                {
                    try
                    {
                        fl.SetPointElevation(i, 0.0);
                    }
                    catch (System.ArgumentException) { }
                }

                DBObjectCollection flObjs = new DBObjectCollection();
                // Each exploded piece is added to the current space before its type is checked.
                // Pieces whose exact type is Polyline are offset and then erased.
                fl.Explode(flObjs);

                foreach (DBObject obj in flObjs)
                {
                    Entity ent = obj as Entity;
                    btr.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(obj, true);

                    if (ent.GetType() == typeof(Polyline))
                    {
                        Polyline p1 = (Polyline)ent;
                        DBObjectCollection plObjsOffset = p1.GetOffsetCurves(offsetDist);

                        foreach (DBObject obj2 in plObjsOffset)
                        {
                            Entity ent2 = obj2 as Entity;
                            btr.AppendEntity(ent2);
                            tr.AddNewlyCreatedDBObject(obj2, true);
                            // Overwritten for each offset curve, so when there are several, only
                            // the last curve's id is returned.
                            ofst = ent2.ObjectId;
                        }

                        ent.Erase();
                    }
                }

                // reset elevation to source values
                for (int i = 0; i <= fl.GetPoints(FeatureLinePointType.AllPoints).Count - 1; i++)
                {
                    try
                    {
                        fl.SetPointElevation(i, allPts[i].Z);
                    }
                    catch (System.ArgumentException) { }
                }
                
                tr.Commit();
            }
            
            return ofst;
        }

        /// <summary>
        /// Adds a height change to currentElev based on method, which must exactly match one of the
        /// three strings below. Any other method returns 0.0 rather than the unchanged height.
        /// </summary>
        public static double calculateFLPtElev(string method, double currentElev, double offset, double elevFactor)
        {
            if (method == "Elevation Difference")
            {
                // Fixed step: currentElev 100 with elevFactor 0.5 gives 100.5, whatever the
                // offset.
                return currentElev + elevFactor;
            }          
            else if (method == "Grade (%)")
            {
                // Grade in percent of the offset: offset 10 and elevFactor 2 give 10 * 0.02 = 0.2,
                // so 100 becomes 100.2. A negative offset reverses the sign.
                double temp = offset * (elevFactor / 100);
                return currentElev + temp;
            }
            else if (method == "Slope (X:1)")
            {
                // Run over rise of X:1: offset 10 and elevFactor 4 give 10 / 4 = 2.5, so 100
                // becomes 102.5. An elevFactor of 0 makes 1/0 infinite in double arithmetic.
                double temp = offset * (1 / elevFactor);
                return currentElev + temp;
            }
            else
            {
                return 0.0;
            }
        }
    }
