/*
 * Static helpers over the AutoCAD .NET database API. They open tables and records, create entities
 * such as polylines, lines, MText, multileaders, tables and arcs, and convert units, lineweights
 * and colors to and from text. Most methods take an optional Database and fall back to
 * Active.Database, the drawing of the active document. Writes go through the UsingTransaction
 * wrappers, which lock the active document, run a delegate inside a transaction, then commit or
 * abort; an exception that escapes the delegate is swallowed before Commit, so disposing the
 * transaction rolls its changes back. Creation methods return the new ObjectId, or ObjectId.Null
 * when something fails, and Graphics keeps one shared static collection of transient markers.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using PipeNetworkToolsCore.Objects;
using Exception = System.Exception;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using LayerTableRecord = Autodesk.AutoCAD.DatabaseServices.LayerTableRecord;
using Table = Autodesk.AutoCAD.DatabaseServices.Table;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using DBDictionary = Autodesk.AutoCAD.DatabaseServices.DBDictionary;
using MText = Autodesk.AutoCAD.DatabaseServices.MText;
using MLeader = Autodesk.AutoCAD.DatabaseServices.MLeader;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Autodesk.AutoCAD.Colors;

namespace PipeNetworkToolsCore.Classes;

public static class AutoCAD
{
    /// <summary>
    /// Builds the text from only the major and minor parts of the running application's version.
    /// For example, major 5 and minor 2 give "5.2". CreateMLeader checks this text for "19.0".
    /// </summary>
    public static string GetAcadVersion()
    {
        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        System.Version version = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;
        return $"{version.Major}.{version.Minor}";
    }

    /// <summary>
    /// Opens the linetype table for read inside an open-close transaction and then aborts it.
    /// Nothing was written, so aborting only ends the transaction. LineTypeId enumerates the
    /// returned table to get the ids of the linetype records.
    /// </summary>
    public static LinetypeTable LinetypeTable(Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        LinetypeTable linetypeTable = null;

        using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            linetypeTable = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
            tr.Abort();
        }

        return linetypeTable;
    }

    /// <summary>
    /// Reads the block table, then opens the record stored under the model space name in the
    /// requested mode. Pass OpenMode.ForWrite when the caller will append entities. Both opens go
    /// through GetDBObject, so each one runs in its own short open-close transaction.
    /// </summary>
    public static BlockTableRecord ModelSpace(Database db = null,
        OpenMode mode = OpenMode.ForRead)
    {
        {
            if (db == null)
            {
                db = Active.Database;
            }

            BlockTable blockTable = GetDBObject(db.BlockTableId, OpenMode.ForRead, db) as BlockTable;

            return GetDBObject(blockTable[BlockTableRecord.ModelSpace], mode, db) as BlockTableRecord;
        }
    }

    /// <summary>
    /// Returns the record for db.CurrentSpaceId, the same record CurrentSpace returns. Which space
    /// that is depends on what is current in the drawing when the call is made.
    /// </summary>
    public static BlockTableRecord CurrentPaperSpace(Database db = null,
        OpenMode mode = OpenMode.ForRead)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        GetDBObject(db.BlockTableId, OpenMode.ForRead, db);

        return GetDBObject(db.CurrentSpaceId, mode, db) as BlockTableRecord;
    }

    /// <summary>
    /// Opens the block table record of whichever space is current in db, in the requested mode.
    /// CreateMText uses this as its default target, and it uses this again as a fallback when a
    /// record cannot be written.
    /// </summary>
    public static BlockTableRecord CurrentSpace(Database db = null,
        OpenMode mode = OpenMode.ForRead)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        GetDBObject(db.BlockTableId, OpenMode.ForRead, db);

        return GetDBObject(db.CurrentSpaceId, mode, db) as BlockTableRecord;
    }

    /// <summary>
    /// The record is read inside UsingTransactionAbort, so the active document is locked during the
    /// read and the transaction is aborted afterwards. An id that is not a linetype record makes
    /// the as-cast give null. An exception during the read is swallowed by the wrapper, so null
    /// comes back in that case too.
    /// </summary>
    public static LinetypeTableRecord Linetype(Autodesk.AutoCAD.DatabaseServices.ObjectId linetypeId, Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        {
            LinetypeTableRecord retObj = null;

            UsingTransactionAbort(db, tr => retObj = tr.GetObject(linetypeId, OpenMode.ForRead) as LinetypeTableRecord);

            return retObj;
        }
    }

    /// <summary>
        /// Get the LineType ObjectID
        /// </summary>
        /// <param name="lineTypeName">LineType Name</param>
        /// <returns>LineType ObjectID</returns>
        public static ObjectId LineTypeId(string lineTypeName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId lidReturn = ObjectId.Null;

            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

            using (tr)
            {
                // Linear scan with an exact, case-sensitive name comparison. It stops at the first
                // match and leaves ObjectId.Null when no record has that name.
                foreach (ObjectId Id in LinetypeTable())
                {
                    LinetypeTableRecord rec = tr.GetObject(Id, OpenMode.ForRead) as LinetypeTableRecord;

                    if (rec!.Name == lineTypeName)
                    {
                        lidReturn = Id;

                        break;
                    }
                }

                tr.Abort();
            }

            return lidReturn;
        }

    /// <summary>
    /// Maps the drawing's INSUNITS value to a short suffix for labels. For example, Millimeters
    /// gives "mm", and both Feet and USSurveyFeet give "'". Several units share one suffix, so the
    /// text cannot be mapped back to a unit. Any value without a case, such as Undefined, returns
    /// an empty string.
    /// </summary>
    public static string InsertUnits(Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        switch (db.Insunits)
        {
            case UnitsValue.Inches:
                return "\"";
            case UnitsValue.Feet:
                return "'";
            case UnitsValue.Meters:
                return "m";
            case UnitsValue.Millimeters:
                return "mm";
            case UnitsValue.Centimeters:
                return "cm";
            case UnitsValue.Miles:
                return "mi";
            case UnitsValue.Kilometers:
                return "km";
            case UnitsValue.MicroInches:
                return "μinch";
            case UnitsValue.Mils:
                return "mil";
            case UnitsValue.Yards:
                return "yd";
            case UnitsValue.Angstroms:
                return "Å";
            case UnitsValue.Nanometers:
                return "nm";
            case UnitsValue.Microns:
                return "µm";
            case UnitsValue.Decimeters:
                return "dm";
            case UnitsValue.Dekameters:
                return "dam";
            case UnitsValue.Hectometers:
                return "hm";
            case UnitsValue.Gigameters:
                return "G";
            case UnitsValue.Astronomical:
                return "au";
            case UnitsValue.LightYears:
                return "ly";
            case UnitsValue.Parsecs:
                return "pc";
            case UnitsValue.USSurveyFeet:
                return "'";
            case UnitsValue.USSurveyInch:
                return "\"";
            case UnitsValue.USSurveyYard:
                return "yd";
            case UnitsValue.USSurveyMile:
                return "mi";
            default:
                return "";
        }
    }
    
    /// <summary>
    /// Opens the object through a short open-close transaction. If that throws, it tries again with
    /// ObjectId.GetObject, which relies on the top transaction of the object's database and lets
    /// its own exception escape from this method. A null id returns null without opening anything.
    /// </summary>
    public static DBObject GetDBObject(this ObjectId objectId, 
        OpenMode mode = OpenMode.ForRead, Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        DBObject retObj = null;

        if (objectId != ObjectId.Null)
        {
            try
            {
                using Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

                retObj = tr.GetObject(objectId, mode);
            }
            catch (Exception)
            {
                retObj = objectId.GetObject(mode);
            }
        }

        return retObj;
    }

    /// <summary>
    /// Works like the extension overload, but opens the object through the caller's transaction, so
    /// the object stays open for as long as that transaction lives. If that open fails, it falls
    /// back to ObjectId.GetObject in the same way.
    /// </summary>
    public static DBObject GetDBObject(Transaction tr, ObjectId objectId, 
        OpenMode mode = OpenMode.ForRead, Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        DBObject retObj = null;

        if (objectId != ObjectId.Null)
        {
            try
            {
                retObj = tr.GetObject(objectId, mode);
            }
            catch (Exception)
            {
                retObj = objectId.GetObject(mode);
            }
        }

        return retObj;
    }

    #region ModifyObject

    /// <summary>
        /// Adds new entity to current drawing
        /// </summary>
        /// <param name="blockTable">BlockTableRecord as ModelSpace,PaperSpace etc</param>
        /// <param name="entity">Entity</param>
        public static void AddEntityToDrawing(BlockTableRecord blockTable, 
            Entity entity)
        {
            // The entity is appended in its own committed transaction on the database of the block
            // record. When IsReadEnabled is true, the record is upgraded to write in place;
            // otherwise it is reopened for write through this transaction. Any failure is
            // swallowed inside the delegate, so the entity stays outside the database and the
            // caller gets no signal.
            var db = blockTable.Database;

            UsingTransactionCommit(db, a =>
            {
                try
                {
                    if (blockTable.IsReadEnabled)
                    {
                        blockTable.UpgradeOpen();
                    }
                    else
                    {
                        blockTable = a.GetObject(blockTable.ObjectId, OpenMode.ForWrite) as BlockTableRecord;
                    }

                    blockTable.AppendEntity(entity);
                    // AddNewlyCreatedDBObject must follow AppendEntity. That call hands the new
                    // entity to the transaction, which then closes it on commit.
                    a.AddNewlyCreatedDBObject(entity, true);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Remove entity from the drawing
        /// </summary>
        /// <param name="entity"></param>
        public static void RemoveEntityFromDrawing(Entity entity, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            // Erases the entity in a committed transaction. An open entity is upgraded in place;
            // otherwise it is reopened by ObjectId for write. This delegate has no catch, so a
            // failure reaches UsingTransactionCommit, which swallows it and rolls the transaction
            // back.
            UsingTransactionCommit(db, a =>
            {
                if (entity.IsReadEnabled)
                {
                    entity.UpgradeOpen();
                }
                else
                {
                    entity = a.GetObject(entity.ObjectId, OpenMode.ForWrite) as Entity;
                }

                entity.Erase();
            });
        }

        public static void RemoveFromDrawing(ObjectId objectId, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            // Opens the object by id for write and erases it. An id that is not an Entity makes
            // the as-cast null, so the Erase call throws. The wrapper swallows that exception, and
            // the drawing is left unchanged.
            UsingTransactionCommit(db, a => (a.GetObject(objectId, OpenMode.ForWrite) as Entity).Erase());
        }

    #endregion

    /// <summary>
    /// Looks up the handle with false as the first argument, so the lookup does not create an id
    /// when none exists. Any exception from the lookup is caught, so a handle the database rejects
    /// yields ObjectId.Null.
    /// </summary>
    public static ObjectId GetObjectId(Handle handle, Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        ObjectId retObj = ObjectId.Null;
        try
        {
            retObj = db.GetObjectId(false, handle, 0);
        }
        catch (Exception)
        {
        }

        return retObj;
    }

    /// <summary>
    /// Does the same lookup from a raw handle value, which is first wrapped in a Handle. For
    /// example, 680 is the handle written 2A8 in hexadecimal. Any failure, including while building
    /// the Handle, returns ObjectId.Null.
    /// </summary>
    public static ObjectId GetObjectId(long handle, Database db = null)
    {
        if (db == null)
        {
            db = Active.Database;
        }

        ObjectId retObj = ObjectId.Null;
        try
        {
            Handle h = new Handle(handle);
            retObj = db.GetObjectId(false, h, 0);
        }
        catch (Exception)
        {
        }

        return retObj;
    }

    /// <summary>
    /// Drops Z, so points at different elevations with the same X and Y map to the same 2D point.
    /// </summary>
    public static Point2d ConvertPoint3dTo2d(Point3d point)
    {
        return new Point2d(point.X, point.Y);
    }

    /// <summary>
    /// Z is always set to 0, so a 3D to 2D to 3D round trip flattens the point onto the XY plane.
    /// </summary>
    public static Point3d ConvertPoint2dTo3d(Point2d point)
    {
        return new Point3d(point.X, point.Y, 0);
    }

    /// <summary>
    /// Converts the points in order, so index i of the result matches index i of the input. An
    /// empty collection gives an empty collection.
    /// </summary>
    public static Point3dCollection ConvertPoint2dCollectionTo3d(Point2dCollection points)
    {
        Point3dCollection retVal = new Point3dCollection();

        Point2dCollectionEnumerator pEnum = points.GetEnumerator();

        while (pEnum.MoveNext())
        {
            Point2d p = pEnum.Current;

            retVal.Add(ConvertPoint2dTo3d(p));
        }

        return retVal;
    }

    /// <summary>
    /// Same order-preserving conversion in the other direction, with each Z dropped.
    /// </summary>
    public static Point2dCollection ConvertPoint3dCollectionTo2d(Point3dCollection points)
    {
        Point2dCollection retVal = new Point2dCollection();

        foreach (Point3d p in points)
        {
            retVal.Add(ConvertPoint3dTo2d(p));
        }

        return retVal;
    }

    /// <summary>
    /// Copies the vertex positions of a Polyline3d into a new Polyline2d placed in model space of
    /// the active drawing. All segments are straight, because bulge and widths are all 0. Any
    /// failure is swallowed, ObjectId.Null is returned, and the source polyline is never modified.
    /// </summary>
    public static ObjectId ConvertPolyline3dTo2d(ObjectId poly3dId, Database db = null)
    {
        ObjectId retVal = ObjectId.Null;

        if (db == null)
        {
            db = Active.Database;
        }

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                Point3dCollection vertices = new Point3dCollection();

                // Enumerating a Polyline3d yields the ids of its vertices in drawing order. Each
                // vertex is opened to read its position.
                foreach (ObjectId item in tr.GetObject(poly3dId, OpenMode.ForRead) as Polyline3d)
                {
                    Entity e = tr.GetObject(item, OpenMode.ForRead) as Entity;

                    // Only objects whose runtime type is exactly PolylineVertex3d contribute a
                    // position. Anything else met during enumeration is skipped.
                    if (e.GetType() == typeof(PolylineVertex3d))
                    {
                        PolylineVertex3d p = e as PolylineVertex3d;

                        vertices.Add(p.Position);
                    }
                }

                Polyline2d pline;

                pline = new Polyline2d();

                pline.SetDatabaseDefaults();

                // The polyline is added to the database through AddEntityToDrawing before any
                // vertex is appended, because AppendVertex needs a polyline that is already in the
                // database. Each new Vertex2d is then handed to this transaction.
                AddEntityToDrawing(ModelSpace(), pline);

                foreach (Point3d item in vertices)
                {
                    Vertex2d verex = new Vertex2d(item, 0, 0, 0, 0);

                    pline.AppendVertex(verex);
                    tr.AddNewlyCreatedDBObject(verex, true);
                }

                retVal = pline.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    #region CreateAutoCadObjects

    /// <summary>
    /// Builds a 3D polyline through the given points, in blockTable or, by default, model space of
    /// the active drawing. The polyline is appended and handed to the transaction before any
    /// vertex, because AppendVertex needs it to be in the database. Closed and retVal are set
    /// inside the vertex loop, so an empty points collection returns ObjectId.Null. Other failures
    /// are swallowed and also return ObjectId.Null.
    /// </summary>
    public static ObjectId CreatePolyline3d(Point3dCollection points, BlockTableRecord blockTable = null,
        bool closed = false)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace();
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                // A record that is not open for write is replaced with a write-enabled one. A
                // layout block goes through CurrentPaperSpace; any other record goes through
                // ModelSpace of the active drawing. The other creation methods repeat this
                // pattern.
                if (!blockTable.IsWriteEnabled)
                {
                    if (blockTable.IsLayout)
                    {
                        blockTable = AutoCAD.CurrentPaperSpace(db, OpenMode.ForWrite);
                    }
                    else
                    {
                        blockTable = AutoCAD.ModelSpace(mode: OpenMode.ForWrite);
                    }
                }

                Polyline3d pline = new Polyline3d();

                pline.SetDatabaseDefaults();

                blockTable.AppendEntity(pline);

                tr.AddNewlyCreatedDBObject(pline, true);

                foreach (Point3d item in points)
                {
                    PolylineVertex3d pverex = new PolylineVertex3d(item);
                    pline.AppendVertex(pverex);
                    tr.AddNewlyCreatedDBObject(pverex, true);

                    pline.Closed = closed;

                    retVal = pline.ObjectId;
                }
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Builds a lightweight polyline. Each point becomes vertex i with bulge 0 and widths 0, and
    /// only its X and Y are kept. For example, (0,0,5) and (10,0,5) give one straight segment from
    /// (0,0) to (10,0). retVal is set after the loop, so an empty collection still returns the new
    /// polyline's id.
    /// </summary>
    public static ObjectId CreatePolyline(Point3dCollection points, BlockTableRecord blockTable = null,
        bool closed = false)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace();
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                if (!blockTable.IsWriteEnabled)
                {
                    if (blockTable.IsLayout)
                    {
                        blockTable = AutoCAD.CurrentPaperSpace(db, OpenMode.ForWrite);
                    }
                    else
                    {
                        blockTable = AutoCAD.ModelSpace(mode: OpenMode.ForWrite);
                    }
                }

                Polyline pline = new Polyline();

                pline.SetDatabaseDefaults();

                blockTable.AppendEntity(pline);

                for (int i = 0; i < points.Count; i++)
                {
                    pline.AddVertexAt(i, ConvertPoint3dTo2d(points[i]), 0, 0, 0);
                }

                // Closed is set once all vertices exist and before the polyline is handed to the
                // transaction. A closed polyline adds a segment from the last vertex back to the
                // first.
                pline.Closed = closed;

                tr.AddNewlyCreatedDBObject(pline, true);

                retVal = pline.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Draws a line between the X, Y and Z values of two IPoint objects. With no block given, model
    /// space of the active drawing is opened for write before the transaction starts. The document
    /// is locked again inside the delegate while the entity is created.
    /// </summary>
    public static ObjectId CreateLine(IPoint startPoint, IPoint endPoint, BlockTableRecord blockTable = null)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace(mode: OpenMode.ForWrite);
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            using (Active.Document.LockDocument())
            {
                try
                {
                    if (!blockTable.IsWriteEnabled)
                    {
                        if (blockTable.IsLayout)
                        {
                            blockTable = AutoCAD.CurrentPaperSpace(db, OpenMode.ForWrite);
                        }
                        else
                        {
                            blockTable = AutoCAD.ModelSpace(mode: OpenMode.ForWrite);
                        }
                    }

                    // If the record is still read-only after the reopen attempt, nothing is
                    // created and ObjectId.Null is returned.
                    if (!blockTable.IsWriteEnabled)
                    {
                        return;
                    }

                    Line line = new Line();

                    line.SetDatabaseDefaults();

                    blockTable.AppendEntity(line);

                    // The end points are set after AppendEntity and before the entity is handed to
                    // the transaction. Both must be set before commit, or the line is committed
                    // with its default points.
                    line.StartPoint = new Point3d(startPoint.X, startPoint.Y, startPoint.Z);
                    line.EndPoint = new Point3d(endPoint.X, endPoint.Y, endPoint.Z);

                    tr.AddNewlyCreatedDBObject(line, true);

                    retVal = line.ObjectId;
                }
                catch (Exception e)
                {
                }
            }
        });

        return retVal;
    }

    /// <summary>
    /// Places MText at insPoint with the given contents, in the current space by default. Two
    /// fallbacks reopen the current space for write when the record is not writable. No text height
    /// or style is set here. Any failure is swallowed and ObjectId.Null is returned.
    /// </summary>
    public static ObjectId CreateMText(Point3d insPoint, string content = "", BlockTableRecord blockTable = null)
    {
        ObjectId retVal = ObjectId.Null;

        Database db;

        if (blockTable == null)
        {
            blockTable = CurrentSpace(mode: OpenMode.ForWrite);
        }

        db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                if (!blockTable.IsWriteEnabled)
                {
                    blockTable = AutoCAD.CurrentSpace(mode: OpenMode.ForWrite);
                }

                if (!blockTable.IsWriteEnabled)
                {
                    blockTable =
                        GetDBObject(db.CurrentSpaceId, OpenMode.ForWrite, db) as BlockTableRecord;
                }

                MText currMText = new MText();
                currMText.Location = insPoint;
                currMText.Contents = content;
                blockTable.AppendEntity(currMText);

                tr.AddNewlyCreatedDBObject(currMText, true);

                retVal = currMText.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Creates one leader per entry in leaderPoints. Each leader runs from its point to insPoint,
    /// where the MText sits. Text style and height are copied from the multileader style, and scale
    /// handling depends on whether that style is annotative. An empty list adds no leader lines but
    /// still creates the text.
    /// </summary>
    public static ObjectId CreateMLeader(List<Point3d> leaderPoints, Point3d insPoint, ObjectId mLeaderStyleId,
        string content = "", string layerName = "0", BlockTableRecord blockTable = null)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace(mode: OpenMode.ForWrite);
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                if (!blockTable.IsWriteEnabled)
                {
                    if (blockTable.IsLayout)
                    {
                        blockTable = AutoCAD.CurrentPaperSpace(db, OpenMode.ForWrite);
                    }
                    else
                    {
                        blockTable = AutoCAD.ModelSpace(mode: OpenMode.ForWrite);
                    }
                }

                MLeader mLeader = new MLeader();
                mLeader.MLeaderStyle = mLeaderStyleId;
                mLeader.SetDatabaseDefaults();

                // The style is read through GetDBObject in its own open-close transaction, not
                // through tr. With a null mLeaderStyleId the result is null, so the TextStyleId
                // read below throws. The catch swallows that, and ObjectId.Null is returned.
                MLeaderStyle mLeaderStyle = GetDBObject(mLeaderStyleId) as MLeaderStyle;

                for (int i = 0; i < leaderPoints.Count; i++)
                {
                    int leaderIndex = mLeader.AddLeader();
                    mLeader.AddLeaderLine(leaderIndex);
                    mLeader.AddFirstVertex(leaderIndex, leaderPoints[i]);
                    mLeader.AddLastVertex(leaderIndex, insPoint);

                    // The dogleg direction depends on which side of insPoint the arrow point lies.
                    // With insPoint at X 10, a point at X 2 gives (1,0,0). A point at X 15, or at
                    // exactly X 10, gives (-1,0,0).
                    if (leaderPoints[i].X < insPoint.X)
                    {
                        Autodesk.AutoCAD.Geometry.Vector3d vector = new Autodesk.AutoCAD.Geometry.Vector3d(1, 0, 0);
                        mLeader.SetDogleg(leaderIndex, vector);
                    }
                    else
                    {
                        Autodesk.AutoCAD.Geometry.Vector3d vector = new Autodesk.AutoCAD.Geometry.Vector3d(-1, 0, 0);
                        mLeader.SetDogleg(leaderIndex, vector);
                    }
                }

                mLeader.ContentType = ContentType.MTextContent;

                MText mText = new MText();
                mText.SetDatabaseDefaults();
                mText.TextStyleId = mLeaderStyle.TextStyleId;
                mText.Contents = content;
                mText.TextHeight = mLeaderStyle.TextHeight;
                mLeader.MText = mText;

                mLeader.TextHeight = mLeaderStyle.TextHeight;

                // Annotative styles make the multileader annotative with annotation scaling on.
                // Otherwise annotation scaling is turned off and the style's Scale is copied. The
                // exception is when the text from GetAcadVersion contains "19.0"; then Scale is
                // left unset.
                if (mLeaderStyle.Annotative == AnnotativeStates.True)
                {
                    mLeader.Annotative = mLeaderStyle.Annotative;
                    mLeader.EnableAnnotationScale = true;
                }
                else
                {
                    mLeader.EnableAnnotationScale = false;
                    string acadVersion = AutoCAD.GetAcadVersion();
                    string a2019 = "19.0";

                    if (!acadVersion.Contains(a2019))
                    {
                        mLeader.Scale = mLeaderStyle.Scale;
                    }
                }

                mLeader.Layer = layerName;

                blockTable.AppendEntity(mLeader);

                tr.AddNewlyCreatedDBObject(mLeader, true);

                retVal = mLeader.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Sizes the table to the data: one row per array, and as many columns as the longest array.
    /// For example, rows {"A","B","C"} and {"D"} give 2 rows by 3 columns, and the short row is
    /// padded with empty cells. Column widths grow to fit text measured with a hidden MText. When
    /// textHeight is 0 or less, measuring uses the table style's Data text height, which needs a
    /// tableStyleId.
    /// </summary>
    public static ObjectId CreateTable(Point3d insPoint, List<string[]> tableData, ObjectId tableStyleId,
        string layerName = "0", double textHeight = 0.0, BlockTableRecord blockTable = null)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace(mode: OpenMode.ForWrite);
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                // When the given record cannot be written, this overload reopens the current space
                // rather than model space.
                if (!blockTable.IsWriteEnabled)
                {
                    blockTable = 
                        tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                }

                Table table = new Table();
                table.SetDatabaseDefaults();
                if (tableStyleId != ObjectId.Null)
                {
                    table.TableStyle = tableStyleId;
                }

                table.Position = insPoint;
                table.Layer = layerName;

                int maxColumns = 0;
                int maxRows = 0;

                // GetLength(0) is simply the array length. maxRows counts every array, including
                // empty ones, so an empty array becomes a row of blank cells.
                foreach (string[] item in tableData)
                {
                    if (item.GetLength(0) > maxColumns)
                    {
                        maxColumns = item.GetLength(0);
                    }

                    maxRows += 1;
                }

                TableStyle tableStyle = null;

                if (!tableStyleId.IsNull)
                {
                    // tableStyleId.GetObject opens through the top transaction, which is tr here.
                    tableStyle = tableStyleId.GetObject(OpenMode.ForRead) as TableStyle;
                }

                table.SetSize(maxRows, maxColumns);

                // The hidden MText is a measuring tool. It is appended and handed to tr, its
                // Contents are set to each cell's text so ActualWidth can be read, and it is
                // erased once all cells are done. Its height matches the table text height, so the
                // measurements match the cells.
                MText tStringHeightMText = new MText();
                tStringHeightMText.SetDatabaseDefaults();
                tStringHeightMText.Location = Point3d.Origin;
                tStringHeightMText.Contents = "";
                if (textHeight > 0)
                {
                    tStringHeightMText.TextHeight = textHeight;
                }
                else
                {
                    tStringHeightMText.TextHeight = tableStyle!.TextHeight("Data");
                }

                tStringHeightMText.Visible = false;

                blockTable.AppendEntity(tStringHeightMText);

                tr.AddNewlyCreatedDBObject(tStringHeightMText, true);

                int row = 0;

                foreach (string[] item in tableData)
                {
                    try
                    {
                        // A failure to set the Data row style is ignored, and the row keeps
                        // whatever style it had.
                        table.Rows[row].Style = "Data";
                    }
                    catch (Exception)
                    {
                    }

                    for (int i = 0; i < maxColumns; i++)
                    {
                        string cellText = i < item.Length ? item[i] : "";

                        table.Cells[row, i].TextString = cellText;

                        if (textHeight > 0)
                        {
                            table.Cells[row, i].TextHeight = textHeight;
                        }

                        tStringHeightMText.Contents = cellText;

                        // A column is widened only when its measured text is wider than the
                        // column, and then to 1.2 times the text width. For example, text 40 wide
                        // in a 30-wide column makes the column 48. A later, narrower cell never
                        // shrinks it.
                        if (tStringHeightMText.ActualWidth > 0 && table.Columns[i].Width < tStringHeightMText.ActualWidth)
                        {
                            table.Columns[i].Width = tStringHeightMText.ActualWidth * 1.2;
                        }

                        tStringHeightMText.Contents = "";

                        // When a table style id was given, each cell takes its text style from the
                        // style's data-row text style.
                        if (!tableStyleId.IsNull)
                        {
                            table.Cells[row, i].TextStyleId = tableStyle!.TextStyle(RowType.DataRow);
                        }
                    }

                    row += 1;
                }

                tStringHeightMText.Erase();

                // GenerateLayout runs after all cell texts and column widths are set, and before
                // the table is appended.
                table.GenerateLayout();

                blockTable.AppendEntity(table);

                tr.AddNewlyCreatedDBObject(table, true);

                retVal = table.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Builds a table from an ITableStyle definition. Row 0 holds the title, row 1 the headers, and
    /// data starts at row 2, so 3 data rows give 5 rows. The column count comes from
    /// tableStyle.Columns, not from the data. If AcadTableStyleName matches no style, dbTableStyle
    /// stays null and the TextHeight call throws. The outer catch swallows that, and ObjectId.Null
    /// is returned.
    /// </summary>
    public static ObjectId CreateTable(Point3d insPoint, List<string[]> tableData, ITableStyle tableStyle,
        BlockTableRecord blockTable = null)
    {
        ObjectId tableStyleId = AutoCAD.Styles.TableStyleId(tableStyle.AcadTableStyleName);
        ObjectId retVal = ObjectId.Null;
        if (blockTable == null)
        {
            blockTable = ModelSpace(mode: OpenMode.ForWrite);
        }

        Database db = blockTable.Database;

        UsingTransactionCommit(db, tr =>
        {
            try
            {
                if (!blockTable.IsWriteEnabled)
                {
                    blockTable =
                        tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                }

                Table table = new Table();
                table.SetDatabaseDefaults();
                if (tableStyleId != ObjectId.Null)
                {
                    table.TableStyle = tableStyleId;
                }

                table.Position = insPoint;
                table.Layer = tableStyle.AcadTableLayerName;

                int maxColumns = tableStyle.Columns.Count;
                int maxRows = tableData.Count + 2;

                TableStyle dbTableStyle = null;

                if (!tableStyleId.IsNull)
                {
                    dbTableStyle = tableStyleId.GetObject(OpenMode.ForRead) as TableStyle;
                }

                table.SetSize(maxRows, maxColumns);
                MText tStringHeightMTExt = new MText();
                tStringHeightMTExt.SetDatabaseDefaults();
                tStringHeightMTExt.Location = Point3d.Origin;
                tStringHeightMTExt.Contents = "";
                tStringHeightMTExt.TextHeight = dbTableStyle!.TextHeight("Data");
                tStringHeightMTExt.Visible = false;

                blockTable.AppendEntity(tStringHeightMTExt);
                tr.AddNewlyCreatedDBObject(tStringHeightMTExt, true);

                //Title
                try
                {
                    // The title text goes into cell (0,0). Any failure while setting the style or
                    // the text is ignored, and the rows below are still built.
                    table.Rows[0].Style = "Title";
                    table.Cells[0, 0].TextString = tableStyle.TableHeader;
                }
                catch (Exception)
                {
                }

                try
                {
                    //header
                    try
                    {
                        table.Rows[1].Style = "Header";
                    }
                    catch (Exception)
                    {
                    }

                    for (int c = 0; c < maxColumns; c++)
                    {
                        table.Cells[1, c].TextString = tableStyle.Columns[c].HeaderText;

                        tStringHeightMTExt.Contents = tableStyle.Columns[c].HeaderText;
                        tStringHeightMTExt.Height = dbTableStyle.TextHeight("Header");

                        // A nonzero ColumnWidth from the definition acts as a minimum: the column
                        // grows to it but is never narrowed. A zero ColumnWidth sets the width to
                        // 1.2 times the measured header text whenever the width differs from that
                        // text width. For example, header text 25 wide gives 30.
                        if (tableStyle.Columns[c].ColumnWidth != 0)
                        {
                            if (table.Columns[c].Width < tableStyle.Columns[c].ColumnWidth)
                            {
                                table.Columns[c].Width = tableStyle.Columns[c].ColumnWidth;
                            }
                        }
                        else if (table.Columns[c].Width != tStringHeightMTExt.ActualWidth)
                        {
                            table.Columns[c].Width = tStringHeightMTExt.ActualWidth * 1.2;
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }

                try
                {
                    tStringHeightMTExt.Height = dbTableStyle.TextHeight("Data");

                    // Each data array tableData[r - 2] must have at least maxColumns entries. A
                    // shorter array throws IndexOutOfRangeException, the enclosing catch prints
                    // the message to the console, and all later cells stay empty. The table is
                    // still laid out and added.
                    for (int r = 2; r < tableData.Count + 2; r++)
                    {
                        bool rowExists = true;

                        // A row whose style cannot be set is treated as missing, and all of its
                        // cells are skipped.
                        try
                        {
                            table.Rows[r].Style = "Data";
                        }
                        catch (Exception)
                        {
                            rowExists = false;
                        }

                        if (rowExists)
                        {
                            for (int c = 0; c < maxColumns; c++)
                            {
                                table.Cells[r, c].TextString = tableData[r - 2][c];
                                tStringHeightMTExt.Contents = tableData[r - 2][c];


                                // Only columns without a fixed ColumnWidth are widened for data,
                                // and only when 1.2 times the text width is larger than the
                                // current width.
                                if (tableStyle.Columns[c].ColumnWidth == 0)
                                {
                                    if (tStringHeightMTExt.ActualWidth > 0 &&
                                        table.Columns[c].Width < (tStringHeightMTExt.ActualWidth * 1.2))
                                    {
                                        table.Columns[c].Width = tStringHeightMTExt.ActualWidth * 1.2;
                                    }
                                }

                                tStringHeightMTExt.Contents = "";

                                if (!tableStyleId.IsNull)
                                {
                                    table.Cells[r, c].TextStyleId = dbTableStyle!.TextStyle(RowType.DataRow);
                                }

                                // Each data cell is set to ContentLocked after its text and text
                                // style are set.
                                table.Cells[r, c].State = CellStates.ContentLocked;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }

                tStringHeightMTExt.Erase();

                table.GenerateLayout();

                blockTable.AppendEntity(table);

                tr.AddNewlyCreatedDBObject(table, true);

                retVal = table.ObjectId;
            }
            catch (Exception)
            {
            }
        });

        return retVal;
    }

    /// <summary>
    /// Create an AutoCAD Arc
    /// <see href="http://adndevblog.typepad.com/autocad/2012/07/create-arc-from-start-point-end-point-and-bulge.html">
    /// http://adndevblog.typepad.com/autocad/2012/07/create-arc-from-start-point-end-point-and-bulge.html</see>
    /// </summary>
    /// <param name="startPoint">Arc start Point</param>
    /// <param name="endPoint">Arc end Point</param>
    /// <param name="bulge">Bulge of the Arc</param>
    /// <param name="blockTable">BlockTableRecord of model or PaperSpace</param>
    /// <returns>The objectId of the created Arc</returns>
    public static ObjectId CreateArc(Point3d startPoint, Point3d endPoint, double bulge, BlockTableRecord blockTable = null)
    {
        ObjectId retVal = ObjectId.Null;

        if (blockTable == null)
        {
            blockTable = ModelSpace(mode: OpenMode.ForWrite);
        }

        // There is no try inside this delegate, so a failure reaches UsingTransactionCommit, which
        // swallows it, rolls back, and leaves ObjectId.Null as the result. The block record is
        // used as given, so a caller passing one must already have it open for write.
        UsingTransactionCommit(blockTable.Database, tr =>
        {
            // The arc is built in 2D from X and Y only, so the Arc is created at Z 0 whatever the
            // Z of the input points. Bulge follows the polyline rule: the tangent of a quarter of
            // the included angle, positive for counter-clockwise. For example, bulge 1 from (0,0)
            // to (2,0) is a half circle of radius 1 centred at (1,0).
            CircularArc2d g = new CircularArc2d(new Point2d(startPoint.X, startPoint.Y),
                new Point2d(endPoint.X, endPoint.Y), bulge, false);

            Arc a = null;

            Point2d center = g.Center;
            Vector2d refVec = g.ReferenceVector;

            double refAngle = refVec.Angle;

            // CircularArc2d angles are measured from its reference vector. Adding the reference
            // vector's angle turns them into angles from the X axis, which is what Arc expects.
            // For example, a start angle of 0 with a reference vector at 90° gives an Arc start
            // angle of 90°. A clockwise arc (negative bulge) is drawn counter-clockwise from the
            // end point to the start point.
            a = g.IsClockWise
                ? new Arc(new Point3d(center.X, center.Y, 0), g.Radius,
                    (new Point2d(endPoint.X, endPoint.Y) - center).Angle,
                    (new Point2d(startPoint.X, startPoint.Y) - center).Angle)
                : new Arc(new Point3d(center.X, center.Y, 0), g.Radius, g.StartAngle + refAngle, g.EndAngle + refAngle);
            a.SetDatabaseDefaults();

            // Once its center, radius and angles are copied into the Arc, the geometry object is
            // no longer needed and is disposed before the Arc is appended.
            g.Dispose();

            blockTable.AppendEntity(a);

            tr.AddNewlyCreatedDBObject(a, true);

            retVal = a.ObjectId;
        });

        return retVal;
    }

    /// <summary>
    /// Parses the text form written by the LineWeight overload. Matching is exact and
    /// case-sensitive. Unmatched text such as "0.3" or "bylayer", and null (which matches no case),
    /// all give ByLineWeightDefault.
    /// </summary>
    public static LineWeight GetLineWeight(string value)
    {
        LineWeight val = LineWeight.ByLineWeightDefault;

        switch (value)
        {
            case "Default":
                val = LineWeight.ByLineWeightDefault;
                break;
            case "ByBlock":
                val = LineWeight.ByBlock;
                break;
            case "ByLayer":
                val = LineWeight.ByLayer;
                break;
            case "0.00":
                val = LineWeight.LineWeight000;
                break;
            case "0.05":
                val = LineWeight.LineWeight005;
                break;
            case "0.09":
                val = LineWeight.LineWeight009;
                break;
            case "0.13":
                val = LineWeight.LineWeight013;
                break;
            case "0.15":
                val = LineWeight.LineWeight015;
                break;
            case "0.18":
                val = LineWeight.LineWeight018;
                break;
            case "0.20":
                val = LineWeight.LineWeight020;
                break;
            case "0.25":
                val = LineWeight.LineWeight025;
                break;
            case "0.30":
                val = LineWeight.LineWeight030;
                break;
            case "0.35":
                val = LineWeight.LineWeight035;
                break;
            case "0.40":
                val = LineWeight.LineWeight040;
                break;
            case "0.50":
                val = LineWeight.LineWeight050;
                break;
            case "0.53":
                val = LineWeight.LineWeight053;
                break;
            case "0.60":
                val = LineWeight.LineWeight060;
                break;
            case "0.70":
                val = LineWeight.LineWeight070;
                break;
            case "0.80":
                val = LineWeight.LineWeight080;
                break;
            case "0.90":
                val = LineWeight.LineWeight090;
                break;
            case "1.00":
                val = LineWeight.LineWeight100;
                break;
            case "1.06":
                val = LineWeight.LineWeight106;
                break;
            case "1.20":
                val = LineWeight.LineWeight120;
                break;
            case "1.40":
                val = LineWeight.LineWeight140;
                break;
            case "1.58":
                val = LineWeight.LineWeight158;
                break;
            case "2.00":
                val = LineWeight.LineWeight200;
                break;
            case "2.11":
                val = LineWeight.LineWeight211;
                break;
        }

        return val;
    }

    /// <summary>
    /// Reverses the string overload. Each listed LineWeight gives text that the string overload
    /// maps back to the same value. Any value without a case gives "Default".
    /// </summary>
    public static string GetLineWeight(LineWeight value)
    {
        string val = "Default";

        switch (value)
        {
            case LineWeight.ByLineWeightDefault:
                val = "Default";
                break;
            case LineWeight.ByBlock:
                val = "ByBlock";
                break;
            case LineWeight.ByLayer:
                val = "ByLayer";
                break;
            case LineWeight.LineWeight000:
                val = "0.00";
                break;
            case LineWeight.LineWeight005:
                val = "0.05";
                break;
            case LineWeight.LineWeight009:
                val = "0.09";
                break;
            case LineWeight.LineWeight013:
                val = "0.13";
                break;
            case LineWeight.LineWeight015:
                val = "0.15";
                break;
            case LineWeight.LineWeight018:
                val = "0.18";
                break;
            case LineWeight.LineWeight020:
                val = "0.20";
                break;
            case LineWeight.LineWeight025:
                val = "0.25";
                break;
            case LineWeight.LineWeight030:
                val = "0.30";
                break;
            case LineWeight.LineWeight035:
                val = "0.35";
                break;
            case LineWeight.LineWeight040:
                val = "0.40";
                break;
            case LineWeight.LineWeight050:
                val = "0.50";
                break;
            case LineWeight.LineWeight053:
                val = "0.53";
                break;
            case LineWeight.LineWeight060:
                val = "0.60";
                break;
            case LineWeight.LineWeight070:
                val = "0.70";
                break;
            case LineWeight.LineWeight080:
                val = "0.80";
                break;
            case LineWeight.LineWeight090:
                val = "0.90";
                break;
            case LineWeight.LineWeight100:
                val = "1.00";
                break;
            case LineWeight.LineWeight106:
                val = "1.06";
                break;
            case LineWeight.LineWeight120:
                val = "1.20";
                break;
            case LineWeight.LineWeight140:
                val = "1.40";
                break;
            case LineWeight.LineWeight158:
                val = "1.58";
                break;
            case LineWeight.LineWeight200:
                val = "2.00";
                break;
            case LineWeight.LineWeight211:
                val = "2.11";
                break;
        }

        return val;
    }

    /// <summary>
    /// Encodes a color as prefixed text: "ByAci:" plus the index for index colors,
    /// "ByCB:&lt;book&gt;name" for colors from a color book, and "ByTC:" plus the display name
    /// otherwise. Colors whose method is not ByAci and that have no book name, including by-layer
    /// and by-block colors, take the ByTC branch.
    /// </summary>
    public static string GetColor(Autodesk.AutoCAD.Colors.Color color)
    {
        string val = "";

        if (color.ColorMethod == ColorMethod.ByAci)
        {
            val += $"ByAci:{color.ColorIndex}";
        }
        else if (color.HasBookName)
        {
            val += $"ByCB:<{color.BookName}>{color.ColorName}";
        }
        else
        {
            val += $"ByTC:{color.ColorNameForDisplay}";
        }

        return val;
    }

    /// <summary>
    /// Reads text written by the Color overload by splitting on ':'. "ByAci:7" becomes color index
    /// 7. "ByCB:&lt;Book&gt;Name" splits at '&gt;' into "&lt;Book" and "Name", and the '&lt;' is
    /// trimmed from the book name. Any other prefix checks the part after ':' for BYLAYER or
    /// BYBLOCK in any case. Text without ':' throws IndexOutOfRangeException, because split1[1] is
    /// read.
    /// </summary>
    public static Autodesk.AutoCAD.Colors.Color GetColor(string color)
    {
        Autodesk.AutoCAD.Colors.Color val = new Autodesk.AutoCAD.Colors.Color();
        string[] split1 = color.Split(':');

        if (split1[0].StartsWith("ByAci"))
        {
            val = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, short.Parse(split1[1]));
        }
        else if (split1[0].StartsWith("ByCB"))
        {
            string[] split2 = split1[1].Split('>');
            val = Autodesk.AutoCAD.Colors.Color.FromNames(split2[1], split2[0].TrimStart('<'));
        }
        else if (string.Equals(split1[1], "BYLAYER", StringComparison.OrdinalIgnoreCase))
        {
            // Index 256 goes with the ByLayer color method and index 0 with ByBlock.
            val = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }
        else if (string.Equals(split1[1], "BYBLOCK", StringComparison.OrdinalIgnoreCase))
        {
            val = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByBlock, 0);
        }
        else
        {
            // Any other text is read as exactly three comma-separated byte
            // values, r,g,b, each 0 to 255. Other text throws a FormatException or an index error.
            string[] split2 = split1[1].Split(',');
            val = Autodesk.AutoCAD.Colors.Color.FromRgb(byte.Parse(split2[0]), byte.Parse(split2[1]), byte.Parse(split2[2]));
        }

        return val;
    }

    /// <summary>
    /// Highlights or unhighlights each valid, non-null entity through the caller's transaction, and
    /// skips entities on locked layers. Each id must refer to an Entity: the cast sits outside the
    /// try, so any other object throws out of the method. A failure while upgrading or highlighting
    /// skips just that entity.
    /// </summary>
    public static void HighlightEntities(Transaction tran, ObjectIdCollection idColl, bool highlight = true)
    {
        foreach (ObjectId objId in idColl)
        {
            if (objId.IsValid && objId != ObjectId.Null)
            {
                Entity ent = (Entity)tran.GetObject(objId, OpenMode.ForRead);
                ObjectId layerId = ent.LayerId;
                LayerTableRecord layerRecord = (LayerTableRecord)tran.GetObject(layerId, OpenMode.ForRead);
                if (!layerRecord.IsLocked)
                {
                    try
                    {
                        ent.UpgradeOpen();
                        if (highlight)
                        {
                            ent.Highlight();
                        }
                        else
                        {
                            ent.Unhighlight();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deep-clones one object into its own owner in the active database. The clone's id is read
    /// from the IdMapping entry of the source id. The false argument asks for references to be
    /// translated right away. Any failure returns ObjectId.Null.
    /// </summary>
    public static ObjectId CopyObject(ObjectId objectToCopy)
    {
        ObjectId retObj = ObjectId.Null;

        UsingTransactionCommit(Active.Database, tr =>
        {
            try
            {
                ObjectIdCollection objIds = new ObjectIdCollection();
                objIds.Add(objectToCopy);

                IdMapping iMap = new IdMapping();
                DBObject obj = tr.GetObject(objectToCopy, OpenMode.ForRead);
                Active.Database.DeepCloneObjects(objIds, obj.OwnerId, iMap, false);
                IdPair entPair = iMap[objectToCopy];

                retObj = entPair.Value;
            }
            catch (Exception)
            {
            }
        });

        return retObj;
    }

    #endregion

    #region Transactions

    /// <summary>
    /// Extension that runs command inside a regular transaction and commits it, holding a lock on
    /// the active document the whole time. Creation methods often call ModelSpace or GetDBObject
    /// from inside the delegate, which start their own short transactions while this one is open.
    /// </summary>
    public static void UsingTransactionCommit(this Database acDocMgd, Action<Transaction> command)
    {
        using (Active.Document.LockDocument())
        {
            try
            {
                using Transaction tr = acDocMgd.TransactionManager.StartTransaction();

                command(tr);
                tr.Commit();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Returns as soon as the action is queued in application context. Anything the action writes
    /// through captured variables is not there yet when this returns, and exceptions thrown inside
    /// the queued action are not caught here.
    /// </summary>
    public static void UsingTransactionCommitAsync(Database database, Action<Transaction> action)
    {
        using (Active.Document.LockDocument())
        {
            try
            {
                using Transaction tr = database.TransactionManager.StartTransaction();

                DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;

                // From application context, such as a modeless dialog, the action is queued to run
                // in command context instead of running inline. The queued action starts its own
                // transaction, since the one above is disposed before it runs.
                if (dm.IsApplicationContext)
                {
                    dm.ExecuteInCommandContextAsync(
                        delegate
                        {
                            using Transaction cmdTr = database.TransactionManager.StartTransaction();

                            action(cmdTr);
                            cmdTr.Commit();

                            return System.Threading.Tasks.Task.CompletedTask;
                        }, null);
                }
                else
                {
                    action(tr);
                    tr.Commit();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The IDrawing must be a Drawing. Any other implementation makes dr null, so reading
    /// dr.Database throws inside the try; the exception is swallowed and action never runs.
    /// </summary>
    public static void UsingTransactionCommit(IDrawing drawing, Action<Transaction> action)
    {
        Drawing dr = drawing as Drawing;

        using (Active.Document.LockDocument())
        {
            try
            {
                using Transaction tr = dr.Database.TransactionManager.StartTransaction();

                action(tr);
                tr.Commit();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Same as UsingTransactionCommit, but with an OpenCloseTransaction from the given database.
    /// </summary>
    public static void UsingOpenCloseTransactionCommit(Database database, Action<Transaction> action)
    {
        using (Active.Document.LockDocument())
        {
            try
            {
                using OpenCloseTransaction tr = database.TransactionManager.StartOpenCloseTransaction();

                action(tr);
                tr.Commit();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Same as the Database overload, reached through a Drawing, with the same cast rule as the
    /// other IDrawing overloads.
    /// </summary>
    public static void UsingOpenCloseTransactionCommit(IDrawing drawing, Action<Transaction> action)
    {
        Drawing dr = drawing as Drawing;

        using (Active.Document.LockDocument())
        {
            try
            {
                using OpenCloseTransaction tr = dr.Database.TransactionManager.StartOpenCloseTransaction();

                action(tr);
                tr.Commit();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Meant for reads. It runs command and then aborts, discarding any change made through tr. The
    /// lookup methods return their results through variables the delegate captures, and those keep
    /// their starting value when an exception is swallowed.
    /// </summary>
    public static void UsingTransactionAbort(Database acDocMgd, Action<Transaction> command)
    {
        using (Active.Document.LockDocument())
        {
            try
            {
                using Transaction tr = acDocMgd.TransactionManager.StartTransaction();

                command(tr);
                tr.Abort();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Abort variant that takes an IDrawing. A non-Drawing argument means the action is skipped
    /// silently.
    /// </summary>
    public static void UsingTransactionAbort(IDrawing drawing, Action<Transaction> action)
    {
        Drawing dr = drawing as Drawing;

        using (Active.Document.LockDocument())
        {
            try
            {
                using Transaction tr = dr.Database.TransactionManager.StartTransaction();

                action(tr);
                tr.Abort();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Abort variant that uses an OpenCloseTransaction from the given database.
    /// </summary>
    public static void UsingOpenCloseTransactionAbort(Database database, Action<Transaction> action)
    {
        using (Active.Document.LockDocument())
        {
            try
            {
                using OpenCloseTransaction tr = database.TransactionManager.StartOpenCloseTransaction();

                action(tr);
                tr.Abort();
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Abort variant with an OpenCloseTransaction, reached through a Drawing.
    /// </summary>
    public static void UsingOpenCloseTransactionAbort(IDrawing drawing, Action<Transaction> action)
    {
        Drawing dr = drawing as Drawing;

        using (Active.Document.LockDocument())
        {
            try
            {
                using OpenCloseTransaction tr = dr.Database.TransactionManager.StartOpenCloseTransaction();

                action(tr);
                tr.Abort();
            }
            catch (Exception e)
            {
            }
        }
    }

    #endregion

    #region Nested type: Active

    public class Active
    {
        /// <summary>
        /// Each property reads the active document at the moment it is called, so results follow
        /// document switches. Database is null when no document is active. Drawing builds a new
        /// wrapper on every access.
        /// </summary>
        public static Document Document => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        public static Database Database => Document?.Database;
        public static IDrawing Drawing => new Drawing(Document);

        public static Editor Editor => Document.Editor;

        public static void WriteMessage(string message)
        {
            Editor.WriteMessage(message);
        }

        /// <summary>
        /// Opens the entity in a committed transaction and zooms the window from the min and max
        /// points of its geometric extents. An entity without extents throws, and the wrapper
        /// swallows that, so the view does not change.
        /// </summary>
        public static void ZoomToEntity(ObjectId entId)
        {
            if (entId != ObjectId.Null)
            {
                UsingTransactionCommit(Database, tr =>
                {
                    ViewTableRecord viewTableRecord = Editor.GetCurrentView();

                    Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;

                    Extents3d entExt = ent.GeometricExtents;

                    entExt.TransformBy(Editor.CurrentUserCoordinateSystem.Inverse());

                    ZoomWin(Editor, ent.GeometricExtents.MinPoint, ent.GeometricExtents.MaxPoint);
                });
            }
        }

        /// <summary>
        /// Builds a view centred on the box and makes it the current view. For example, min (0,0)
        /// and max (100,50) give centre (50,25), height 50 and width 100. Z values are ignored.
        /// </summary>
        static void ZoomWin(Editor ed, Point3d min, Point3d max)
        {
            Point2d lowerLeft = new Point2d(min.X, min.Y);
            Point2d upperRight = new Point2d(max.X, max.Y);

            ViewTableRecord view = new ViewTableRecord
            {
                CenterPoint = lowerLeft + (upperRight - lowerLeft) / 2.0,
                Height = upperRight.Y - lowerLeft.Y,
                Width = upperRight.X - lowerLeft.X
            };

            ed.SetCurrentView(view);
        }
    }

    #endregion

    public static class Graphics
    {
        /// <summary>
        /// Shared by every caller: it holds each marker drawn through DrawMarker or DrawMarkers
        /// until ClearMarkers or RemoveMarker erases and disposes it. Callers hand a marker over
        /// when drawing it and must not use it after clearing or removal.
        /// </summary>
        private static DBObjectCollection _markers = new DBObjectCollection();

        /// <summary>
        /// Clear all types of markers
        /// </summary>
        public static void ClearMarkers()
        {
            // Erases every tracked marker from the transient display, disposes it, then empties
            // the collection, so a second call does nothing.
            IntegerCollection integerCollection = new IntegerCollection();

            var tm = TransientManager.CurrentTransientManager;

            foreach (DBObject marker in _markers)
            {
                tm.EraseTransient(marker as Drawable, integerCollection);

                marker.Dispose();
            }

            _markers.Clear();
        }

        /// <summary>
        /// Draw a marker
        /// </summary>
        /// <param name="marker">Marker to draw</param>
        public static void DrawMarker(Drawable marker, TransientDrawingMode mode = TransientDrawingMode.Highlight)
        {
            // Runs inside a committed transaction even though the database is not changed. The
            // marker is added to _markers before it is shown, so ClearMarkers will find it.
            UsingTransactionCommit(Active.Database, tr =>
            {
                IntegerCollection integerCollection = new IntegerCollection();

                var tm = TransientManager.CurrentTransientManager;

                _markers.Add(marker as DBObject);

                tm.AddTransient(marker, mode, 128, integerCollection);
            });
        }

        /// <summary>
        /// Draw a set of markers
        /// </summary>
        /// <param name="markers">Markers to draw</param>
        public static void DrawMarkers(List<Drawable> markers, TransientDrawingMode mode = TransientDrawingMode.Highlight)
        {
            // Every marker in the list is tracked and shown with the same mode, so one
            // ClearMarkers call removes the whole set.
            UsingTransactionCommit(Active.Database, tr =>
            {
                IntegerCollection integerCollection = new IntegerCollection();

                var tm = TransientManager.CurrentTransientManager;

                foreach (Drawable marker in markers)
                {
                    _markers.Add(marker as DBObject);

                    tm.AddTransient(marker, mode, 128, integerCollection);
                }
            });
        }


        /// <summary>
        /// Accepts any Drawable, tracked or not. The marker is disposed after it is erased and
        /// removed from tracking, so it cannot be drawn again.
        /// </summary>
        public static void RemoveMarker(Drawable marker)
        {
            IntegerCollection integerCollection = new IntegerCollection();

            TransientManager.CurrentTransientManager.EraseTransient(marker, integerCollection);

            _markers.Remove(marker as DBObject);

            marker.Dispose();
        }
    }

    public static class Layers
    {
        #region Layers

        /// <summary>
        /// Does the layer exist?
        /// </summary>
        /// <param name="layerName">Name of the Layer to find</param>
        /// <param name="db">Database database, default = db</param>
        /// <returns>Does the layer exist?</returns>
        public static bool Exists(string layerName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            bool retVal = false;

            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

            using (tr)
            {
                // Has checks whether the name exists. The open-close transaction is aborted
                // because nothing was written.
                retVal = (tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable).Has(layerName);
                tr.Abort();
            }

            return retVal;
        }

        /// <summary>
        /// Get a layerID
        /// </summary>
        /// <param name="layerName">Name of the Layer to find</param>
        /// <param name="db">Database database, default = db</param>
        /// <returns>LayerId the layer exists, ObjectID.Null if it doesn't</returns>
        public static ObjectId LayerId(string layerName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

            using (tr)
            {
                // Reads the id through the layer table indexer by name. CreateLayer calls Exists
                // first, so from there this runs only for a layer that is present.
                retVal = (tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)[layerName];
                tr.Abort();
            }

            return retVal;
        }


        /// <summary>
        /// Get a string containing the name of a layer from its ObjectId
        /// </summary>
        /// <param name="layerId">Layer = Layer tableRecord</param>
        /// <returns>
        /// Name of the layer in a string
        /// </returns>
        public static string LayerName(ObjectId layerId, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            string retVal = "";

            // If layerId is not a layer record, the as-cast gives null and reading Name throws.
            // The wrapper swallows that, and "" is returned.
            UsingTransactionAbort(db, a =>
            {
                LayerTableRecord layer = a.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                retVal = layer.Name;
            });

            return retVal;
        }

        /// <summary>
        /// Gets a list of layer names
        /// </summary>
        /// <param name="db">Database database, default = db</param>
        /// <returns>List of layer names</returns>
        public static List<string> LayerNames(Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            List<string> retVal = new List<string>();

            // Reads every layer record, including layer "0", and sorts the names with the default
            // string comparer.
            UsingTransactionAbort(db, a =>
            {
                foreach (ObjectId item in a.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)
                {
                    LayerTableRecord layerTableRecord = a.GetObject(item, OpenMode.ForRead) as LayerTableRecord;

                    retVal.Add(layerTableRecord.Name);
                }

                retVal.Sort();
            });

            return retVal;
        }

        /// <summary>
        /// Create a new layer in the currentDrawing.
        /// </summary>
        /// <param name="layerName">Name of the new layer</param>
        /// <returns>Returns the ObjectId of the new layer.</returns>
        /// <remarks>
        /// This  function creates a layer.  If an existing 
        /// layer is found in the current drawing database with 
        /// the name given the ObjectId of this layer is returned 
        ///</remarks>
        public static ObjectId CreateLayer(string layerName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            // Exists and LayerId run their own open-close transactions while this one is open. An
            // existing name returns its id without writing anything. A new record gets only a
            // name, so every other property keeps its default. If Add rejects the name, retVal
            // stays ObjectId.Null and the wrapper rolls back.
            UsingTransactionCommit(db, tr =>
            {
                if (Exists(layerName, db))
                {
                    retVal = LayerId(layerName, db);
                    return;
                }

                LayerTable lyrTbl = tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;

                LayerTableRecord layerTableRecord = new LayerTableRecord();

                layerTableRecord.Name = layerName;
                lyrTbl.Add(layerTableRecord);

                retVal = layerTableRecord.ObjectId;

                tr.AddNewlyCreatedDBObject(layerTableRecord, true);
            });

            return retVal;
        }

        /// <summary>
        /// Changes the layer of an entity.
        /// </summary>
        /// <param name="entityIdToModify"> The entity to change</param>
        /// <param name="layerId">The "target" layerID</param>
        /// <returns>true, if successful</returns>
        public static bool ChangeLayer(ObjectId entityIdToModify, ObjectId layerId, Database db = null)
        {
            bool retVal = false;

            if (db == null)
            {
                db = Active.Database;
            }

            // retVal becomes true only when the LayerId read back after assignment equals layerId.
            // The catch sits inside the delegate, so after a failed open or assignment the
            // transaction still commits and false is returned.
            UsingTransactionCommit(db, a =>
            {
                try
                {
                    Entity ent = a.GetObject(entityIdToModify, OpenMode.ForWrite) as Entity;

                    ent.LayerId = layerId;

                    if (ent.LayerId == layerId)
                    {
                        retVal = true;
                    }
                }
                catch (Exception)
                {
                }
            });

            return retVal;
        }

        /// <summary>
        /// Set the layer of an entity
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="layerName"></param>
        /// <returns>true, if successful</returns>
        public static bool SetLayer(ObjectId entityId, string layerName, Database db = null)
        {
            // A failure to open the entity or set the layer escapes to the wrapper, which rolls
            // back, and false is returned.
            bool retVal = false;

            if (db == null)
            {
                db = Active.Database;
            }

            UsingTransactionCommit(db, tr =>
            {
                // Opened through tr; the return value compares the layer name after assignment.
                Entity ent = tr.GetObject(entityId, OpenMode.ForWrite) as Entity;

                ent.Layer = layerName;

                retVal = ent.Layer == layerName;
            });

            return retVal;
        }

        #endregion
    }

    public static class Styles
    {
        /// <summary>
        /// Reads each entry of the table style dictionary and returns the style names sorted with
        /// the default comparer.
        /// </summary>
        public static List<string> TableStyleNames(Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            List<string> retVal = new List<string>();

            UsingTransactionAbort(db, tr =>
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    TableStyle tableStyle = tr.GetObject(item.Value, OpenMode.ForRead) as TableStyle;

                    retVal.Add(tableStyle.Name);
                }

                retVal.Sort();
            });

            return retVal;
        }

        /// <summary>
        /// Scans every entry without stopping and keeps the last exact, case-sensitive name match.
        /// It returns ObjectId.Null when nothing matches. This uses a plain transaction that is
        /// aborted, without locking the document.
        /// </summary>
        public static ObjectId TableStyleId(string tableStyleName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            Transaction tr = db.TransactionManager.StartTransaction();

            using (tr)
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    TableStyle tableStyle = tr.GetObject(item.Value, OpenMode.ForRead) as TableStyle;

                    if (tableStyle.Name == tableStyleName)
                    {
                        retVal = tableStyle.ObjectId;
                    }
                }

                tr.Abort();
            }

            return retVal;
        }

        /// <summary>
        /// Reads each text style record and returns the names sorted with the default comparer.
        /// </summary>
        public static List<string> TextStyleNames(Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            List<string> retVal = new List<string>();

            UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId item in tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable)
                {
                    TextStyleTableRecord textStyle = tr.GetObject(item, OpenMode.ForRead) as TextStyleTableRecord;

                    retVal.Add(textStyle.Name);
                }

                retVal.Sort();
            });

            return retVal;
        }

        /// <summary>
        /// Same search over the text style table: it keeps the last exact name match, or returns
        /// ObjectId.Null.
        /// </summary>
        public static ObjectId TextStyleId(string textStyleName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId item in tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable)
                {
                    TextStyleTableRecord textStyle = tr.GetObject(item, OpenMode.ForRead) as TextStyleTableRecord;

                    if (textStyle.Name == textStyleName)
                    {
                        retVal = ((DBObject)textStyle).ObjectId;
                    }
                }

                tr.Abort();
            });

            return retVal;
        }

        /// <summary>
        /// Reads each multileader style in the dictionary and returns the names sorted.
        /// </summary>
        public static List<string> MLeaderStyleNames(Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            List<string> retVal = new List<string>();

            UsingTransactionAbort(db, tr =>
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    MLeaderStyle mLeaderStyle = tr.GetObject(item.Value, OpenMode.ForRead) as MLeaderStyle;

                    retVal.Add(mLeaderStyle.Name);
                }

                retVal.Sort();
            });

            return retVal;
        }

        /// <summary>
        /// Compares each dictionary entry's handle value with mLeaderStyleHandle without opening
        /// the styles. For example, the value 31 matches the entry whose Handle.Value is 31.
        /// </summary>
        public static ObjectId MLeaderStyleId(long mLeaderStyleHandle, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            UsingTransactionAbort(db, tr =>
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    if (item.Value.Handle.Value == mLeaderStyleHandle)
                    {
                        retVal = item.Value;
                    }
                }
            });

            return retVal;
        }

        /// <summary>
        /// Opens each multileader style and keeps the last one whose name matches exactly, or
        /// returns ObjectId.Null.
        /// </summary>
        public static ObjectId MLeaderStyleId(string mLeaderStyleName, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            ObjectId retVal = ObjectId.Null;

            UsingTransactionAbort(db, tr =>
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    MLeaderStyle mLeaderStyle = tr.GetObject(item.Value, OpenMode.ForRead) as MLeaderStyle;

                    if (mLeaderStyle.Name == mLeaderStyleName)
                    {
                        retVal = mLeaderStyle.ObjectId;
                    }
                }
            });

            return retVal;
        }

        /// <summary>
        /// Reverse lookup: opens each multileader style and returns the name of the one whose
        /// ObjectId equals mLeaderStyleId. It returns "" when none does.
        /// </summary>
        public static string MLeaderStyleName(ObjectId mLeaderStyleId, Database db = null)
        {
            if (db == null)
            {
                db = Active.Database;
            }

            string retVal = "";

            UsingTransactionAbort(db, tr =>
            {
                foreach (DBDictionaryEntry item in tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary)
                {
                    MLeaderStyle mLeaderStyle = tr.GetObject(item.Value, OpenMode.ForRead) as MLeaderStyle;

                    if (mLeaderStyle.ObjectId == mLeaderStyleId)
                    {
                        retVal = mLeaderStyle.Name;
                    }
                }
            });

            return retVal;
        }


    /// <summary>
    /// Reads each dimension style record and returns the names sorted with the default comparer.
    /// </summary>
    public static List<string> DimensionStyleNames(Database db = null)
    {
        if (db == null)
        {
            db = AutoCAD.Active.Database;
        }

        List<string> retVal = new List<string>();

        AutoCAD.UsingTransactionAbort(db, (tr) =>
        {
            foreach (ObjectId item in tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable)
            {
                DimStyleTableRecord dimStyleStyleRecord = tr.GetObject(item, OpenMode.ForRead) as DimStyleTableRecord;

                retVal.Add(dimStyleStyleRecord.Name);
            }

            retVal.Sort();
        });

        return retVal;
    }

    /// <summary>
    /// Matches dimension style ids by handle value without opening the records, and keeps the last
    /// match.
    /// </summary>
    public static ObjectId DimensionStyleId(long dimensionStyleHandle, Database db = null)
    {
        if (db == null)
        {
            db = AutoCAD.Active.Database;
        }

        ObjectId retVal = ObjectId.Null;

        AutoCAD.UsingTransactionAbort(db, (tr) =>
        {
            foreach (ObjectId item in tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable)
            {
                if (item.Handle.Value == dimensionStyleHandle)
                {
                    retVal = item;
                }
            }
        });

        return retVal;
    }

    /// <summary>
    /// Opens each dimension style record and keeps the last one whose name matches exactly, or
    /// returns ObjectId.Null.
    /// </summary>
    public static ObjectId DimensionStyleId(string dimensionStyleName, Database db = null)
    {
        if (db == null)
        {
            db = AutoCAD.Active.Database;
        }

        ObjectId retVal = ObjectId.Null;

        AutoCAD.UsingTransactionAbort(db, (tr) =>
        {
            foreach (ObjectId item in tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable)
            {
                DimStyleTableRecord dimStyleStyleRecord = tr.GetObject(item, OpenMode.ForRead) as DimStyleTableRecord;

                if (dimStyleStyleRecord.Name == dimensionStyleName)
                {
                    retVal = dimStyleStyleRecord.ObjectId;
                }
            }
        });

        return retVal;
    }

    /// <summary>
    /// Returns the name of the dimension style record whose ObjectId equals dimensionStyleId, or ""
    /// when no record matches.
    /// </summary>
    public static string DimensionStyleName(ObjectId dimensionStyleId, Database db = null)
    {
        if (db == null)
        {
            db = AutoCAD.Active.Database;
        }

        string retVal = "";

        AutoCAD.UsingTransactionAbort(db, (tr) =>
        {
            foreach (ObjectId item in tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable)
            {
                DimStyleTableRecord dimStyleStyleRecord = tr.GetObject(item, OpenMode.ForRead) as DimStyleTableRecord;

                if (dimStyleStyleRecord.ObjectId == dimensionStyleId)
                {
                    retVal = dimStyleStyleRecord.Name;
                }
            }
        });

        return retVal;
    }
}
}
