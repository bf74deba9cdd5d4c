/*
 * Reads sizes, elevations, lengths, slopes and names from Civil 3D pipe and structure parts, and
 * moves pipe ends up or down. Most ObjectId overloads open the part from the active document in a
 * short transaction, check its exact runtime type, and pass the typed part to a Pipe overload; a
 * type mismatch returns NaN, null or an empty string. Elevation helpers shift a height by half the
 * pipe's inner size, adding the wall thickness for some modes. Circular pipes use the inner
 * diameter for this and every other shape uses the inner height. ProfilePipe calls
 * UpdateStructures from inside its own open transaction, so connected structures resize in the
 * same commit. The catalog slope lookup compares the pipe's size, as text, against entries of a
 * slope catalog file.
 */
using System.Resources;
using MELMEVEX_Logger;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Entities = Autodesk.AutoCAD.DatabaseServices.Entity;
using G = Autodesk.AutoCAD.Geometry;
using GE = Autodesk.AutoCAD.DatabaseServices;
using PartType = Autodesk.Civil.DatabaseServices.PartType;
using AlignMode = Settings.Enums.AlignMode;
using FlexLicense;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using MELMEVEX_PipeNetworkResources;
using PipeNetworkTools;
using System;
using System.IO;
using Autodesk.Civil.DatabaseServices;
using Session = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// The transaction is never committed, so it only reads, and an id that is not exactly a
        /// Pipe returns "". The GetType() == test rejects subclasses. An id that is not an Entity
        /// makes the `as` cast give null, and the GetType call then throws.
        /// </summary>
        public static string GetPipeSize(ObjectId pipeId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    return GetPipeSize(ent as Autodesk.Civil.DatabaseServices.Pipe);
                }
            }
            return "";
        }
        /// <summary>
        /// Works in two steps: it shifts elevation by the offset chosen by previousMode, then the
        /// Pipe overload applies the offset chosen by alignmode. Example, a circular pipe with
        /// inner diameter 0.6 and wall 0.05, elevation 10, previousMode Inside_Bottom and alignmode
        /// Inside_Top: zCurrent = 10 - 0.3 - 0.05 = 9.65, then 9.65 - 0.3 - 0.05 = 9.3.
        /// </summary>
        public static double ConvertPipeElevationByMode(ObjectId pipeId, double elevation, AlignMode previousMode, AlignMode alignmode, bool includeWall = false)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;

                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;

                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    Pipe civilPipe = ent as Pipe;
                    // Stays 0 when previousMode is none of the five handled modes, so the second
                    // step then starts from 0 rather than from the input.
                    double zCurrent = 0;

                    // Circular pipes offset by half the inner diameter and every other shape by
                    // half the inner height. The modes without No_Wall also add the wall
                    // thickness.
                    if (civilPipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        if (previousMode == AlignMode.Centerline)
                        {
                            zCurrent = elevation;
                        }
                        if (previousMode == AlignMode.Inside_Bottom)
                        {
                            zCurrent = elevation - (civilPipe.InnerDiameterOrWidth / 2) - civilPipe.WallThickness;
                        }
                        if (previousMode == AlignMode.Inside_Bottom_No_Wall)
                        {
                            zCurrent = elevation - (civilPipe.InnerDiameterOrWidth / 2);
                        }
                        if (previousMode == AlignMode.Inside_Top_No_Wall)
                        {
                            zCurrent = elevation + (civilPipe.InnerDiameterOrWidth / 2);
                        }
                        if (previousMode == AlignMode.Inside_Top)
                        {
                            zCurrent = elevation + (civilPipe.InnerDiameterOrWidth / 2) + civilPipe.WallThickness;
                        }

                    }
                    else
                    {
                        if (previousMode == AlignMode.Centerline)
                        {
                            zCurrent = elevation;
                        }
                        if (previousMode == AlignMode.Inside_Bottom)
                        {
                            zCurrent = elevation - (civilPipe.InnerHeight / 2) - civilPipe.WallThickness;
                        }
                        if (previousMode == AlignMode.Inside_Bottom_No_Wall)
                        {
                            zCurrent = elevation - (civilPipe.InnerHeight / 2);
                        }
                        if (previousMode == AlignMode.Inside_Top_No_Wall)
                        {
                            zCurrent = elevation + (civilPipe.InnerHeight / 2);
                        }
                        if (previousMode == AlignMode.Inside_Top)
                        {
                            zCurrent = elevation + (civilPipe.InnerHeight / 2) + civilPipe.WallThickness;
                        }
                    }

                    // The Pipe overload runs while this transaction is still open, so the pipe's
                    // properties are read before the transaction is disposed.
                    return ConvertPipeElevationByMode(civilPipe, zCurrent, alignmode, includeWall);


                }
            }

            // Also the result when the id is not exactly a Pipe.
            return double.NaN;
        }
        /// <summary>
        /// Unlike the other ObjectId helpers, this one checks for a null id and returns NaN without
        /// starting a transaction.
        /// </summary>
        public static double ConvertPipeElevationByMode(ObjectId pipeId, double elevation, AlignMode alignmode, bool includeWall = false)
        {

            var doc = Application.DocumentManager.MdiActiveDocument;
            if (!pipeId.IsNull)
            {
                using (Transaction Tx = doc.TransactionManager.StartTransaction())
                {
                    Entities ent;

                    ent = pipeId.GetObject(OpenMode.ForRead) as Entities;

                    if (ent.GetType() == typeof(Pipe))
                    {
                        return ConvertPipeElevationByMode(ent as Pipe, elevation, alignmode, includeWall);

                    }
                }
            }
            return double.NaN;

        }
        /// <summary>
        /// Bottom modes raise the elevation by the half size and top modes lower it. Inside_Bottom
        /// and Inside_Top also add or subtract the wall thickness. Example, a box pipe with inner
        /// height 1.2 and elevation 50 in Inside_Top_No_Wall gives 50 - 0.6 = 49.4. A mode not
        /// handled here returns 0, not the input. The method only reads properties of an already
        /// open pipe and needs no transaction of its own.
        /// </summary>
        public static double ConvertPipeElevationByMode(Pipe pipe, double elevation, AlignMode alignmode, bool includeWall = false)
        {
            double zOriginal = 0;

            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == AlignMode.Centerline)
                {
                    zOriginal = elevation;
                }
                if (alignmode == AlignMode.Inside_Bottom)
                {
                    zOriginal = elevation + (pipe.InnerDiameterOrWidth / 2) + pipe.WallThickness;
                }
                if (alignmode == AlignMode.Inside_Bottom_No_Wall)
                {
                    zOriginal = elevation + (pipe.InnerDiameterOrWidth / 2);
                }
                if (alignmode == AlignMode.Inside_Top_No_Wall)
                {
                    zOriginal = elevation - (pipe.InnerDiameterOrWidth / 2);
                }
                if (alignmode == AlignMode.Inside_Top)
                {
                    zOriginal = elevation - (pipe.InnerDiameterOrWidth / 2) - pipe.WallThickness;
                }


            }
            else
            {

                if (alignmode == AlignMode.Centerline)
                {
                    zOriginal = elevation;
                }
                if (alignmode == AlignMode.Inside_Bottom)
                {
                    zOriginal = elevation + (pipe.InnerHeight / 2) + pipe.WallThickness;
                }
                if (alignmode == AlignMode.Inside_Bottom_No_Wall)
                {
                    zOriginal = elevation + (pipe.InnerHeight / 2);
                }
                if (alignmode == AlignMode.Inside_Top_No_Wall)
                {
                    zOriginal = elevation - (pipe.InnerHeight / 2);
                }
                if (alignmode == AlignMode.Inside_Top)
                {
                    zOriginal = elevation - (pipe.InnerHeight / 2) - pipe.WallThickness;
                }
            }
            return zOriginal;
        }
        /// <summary>
        /// Gives the vertical inside size: the inner diameter for circular pipes and the inner
        /// height for every other shape. These are the same values the elevation helpers halve.
        /// </summary>
        public static double GetPipeHeight(Pipe pipe)
        {
            double value = 0;
            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                value = pipe.InnerDiameterOrWidth;
            }
            else
            {
                value = pipe.InnerHeight;
            }
            return value;
        }
        /// <summary>
        /// Returns NaN when the id is not exactly a Pipe.
        /// </summary>
        public static double GetPipeHeight(ObjectId pipeId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Pipe))
                {
                    return GetPipeHeight(ent as Pipe);
                }
            }
            return double.NaN;
        }
        /// <summary>
        /// InnerDiameterOrWidth covers every shape: it is the diameter of a circular pipe and the
        /// width of any other.
        /// </summary>
        public static double GetPipeWidth(Pipe pipe)
        {
            double value = pipe.InnerDiameterOrWidth;

            return value;
        }
        public static double GetPipeWidth(ObjectId pipeId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Pipe))
                {
                    return GetPipeWidth(ent as Pipe);
                }
            }
            return double.NaN;
        }
        /// <summary>
        /// Starts at NaN and is overwritten only for a Pipe, so any other part type returns NaN.
        /// </summary>
        public static double GetPipeWallThickness(ObjectId pipeId)
        {
            double retVal = double.NaN;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Pipe))
                {
                    retVal = (ent as Pipe).WallThickness;

                }
            }
            return retVal;
        }
        /// <summary>
        /// Divides the absolute rise between the end points by the plan length, so the result is
        /// never negative and does not show which end is lower. Example: start Z 100.0, end Z 99.5
        /// and Length2D 50 give 0.5 / 50 = 0.01.
        /// </summary>
        public static double GetPipeSlope(ObjectId pipeId)
        {
            double retVal = double.NaN;
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Pipe))
                {
                    Pipe pipe = ent as Pipe;
                    double dRunRise = Math.Abs(pipe.StartPoint.Z - pipe.EndPoint.Z);
                    var dLength = pipe.Length2D;

                    // With a zero Length2D, double division gives Infinity, or NaN when the two
                    // ends are also at the same height.
                    retVal = dRunRise / dLength;

                }
            }
            return retVal;


        }
        /// <summary>
        /// Any exception inside is swallowed and becomes a null return. This includes the null cast
        /// when the id is not an Entity. A part of another type also returns null.
        /// </summary>
        public static Pipe GetPipe(ObjectId pipeId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                // The transaction is committed before the return: nested in the caller's
                // transaction, it hands the pipe on, open for read until the caller's ends.
                using (Transaction Tx = doc.TransactionManager.StartTransaction())
                {
                    Entities ent = Tx.GetObject(pipeId, OpenMode.ForRead) as Entities;

                    // For a non-Pipe, the transaction is disposed without Commit, which aborts it;
                    // nothing was changed, so nothing is lost.
                    if (ent.GetType() == typeof(Pipe))
                    {
                        Tx.Commit();
                        return (Pipe)ent;

                    }
                }

            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// Returns the Name of a Pipe or a Structure, and null for any other part type. Both tests
        /// check the exact type, so at most one of them assigns.
        /// </summary>
        public static string GetObjectName(ObjectId pipeStructId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            string nameOfObject = null;

            using (Transaction Tx = doc.TransactionManager.StartTransaction())
            {
                Entities ent;
                ent = pipeStructId.GetObject(OpenMode.ForRead) as Entities;

                if (ent.GetType() == typeof(Pipe))
                {
                    nameOfObject = (ent as Pipe).Name;
                }

                if (ent.GetType() == typeof(Structure))
                {
                    nameOfObject = (ent as Structure).Name;
                }
            }
            return nameOfObject;
        }
        /// <summary>
        /// Resizes every Structure in the collection to the depths of its connected pipes and
        /// returns how many it resized. Null ids and non-structure parts are skipped and not
        /// counted. All changes go through one transaction committed at the end. When ProfilePipe
        /// calls this method, that commit merges into ProfilePipe's outer transaction.
        /// </summary>
        public static int UpdateStructures(ObjectIdCollection partIDColl)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            int rc = 0;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId partId in partIDColl)
                {
                    if (partId != ObjectId.Null)
                    {
                        // The part is opened for read only to test its type; only structures are
                        // opened for write below.
                        Entities ent = tr.GetObject(partId, OpenMode.ForRead) as Entities;
                        if (ent.GetType() == typeof(Structure))
                        {
                            // partId.GetObject opens through the top transaction, which is tr
                            // while it runs, so the closing Commit also ends this write open.
                            var structure = partId.GetObject(OpenMode.ForWrite) as Structure;
                            structure.ResizeByPipeDepths();
                            rc++;
                        }
                    }
                }
                tr.Commit();
            }
            return rc;

        }
        /// <summary>
        /// Measures the plan (XY) distance from pt to the pipe's start point and drops Z, so a
        /// point straight above the start gives 0. A null pipe also returns 0, so callers cannot
        /// tell those two cases apart.
        /// </summary>
        public static double GetDistanceFromPointToPipeStart(Pipe pipe, G.Point2d pt)
        {

            if (pipe != null)
            {
                G.Point2d p1 = new G.Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                

                return p1.GetDistanceTo(new G.Point2d(pt.X, pt.Y));
            }
            return 0;


        }
        /// <summary>
        /// Same plan distance, but to the end point; there is no null check here, so pipe must be
        /// non-null.
        /// </summary>
        public static double GetDistanceFromPointToPipeEnd(Pipe pipe, G.Point2d pt)
        {

            G.Point2d p1 = new G.Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
            return p1.GetDistanceTo(new G.Point2d(pt.X, pt.Y));


        }
        /// <summary>
        /// Adds up the 2D center-to-center length of each Pipe in the collection; structures and
        /// other parts add nothing, and an empty collection gives 0. No transaction is started
        /// here, so the caller must already have one open for partId.GetObject.
        /// </summary>
        public static double GetTotalPipeLength(ObjectIdCollection partIDColl)
        {
            double dLength = 0;
            foreach (ObjectId partId in partIDColl)
            {
                Entities ent = partId.GetObject(OpenMode.ForRead) as Entities;
                if (ent.GetType() == typeof(Pipe))
                {
                    Pipe pipe = ent as Pipe;

                    dLength += pipe.Length2DCenterToCenter;
                }
            }
            return dLength;
        }
        /// <summary>
        /// True only when prevPt is strictly nearer to startPt than to endPt. Example: prevPt
        /// (0,0), startPt (1,0) and endPt (5,0) give 1 &lt; 5, so true. Equal distances give false.
        /// </summary>
        public static bool HoldStart(G.Point2d prevPt, G.Point2d startPt, G.Point2d endPt)
        {
            bool holdStart = false;
            if (prevPt.GetDistanceTo(startPt) < prevPt.GetDistanceTo(endPt))
            {
                holdStart = true;
            }
            return holdStart;

        }
        /// <summary>
        /// Computes a start elevation for newPipe from srcpipe. The length argument picks the base
        /// height: "Full" takes srcpipe's start Z and "Partial" takes partialElev. The method
        /// argument "Center" keeps that height. "Invert" lowers it by srcpipe's half inner size
        /// plus wall, then raises it by half of newPipe's inner size. Strings are matched exactly
        /// and case-sensitively, and any other value returns 0.
        /// </summary>
        public static double CalculateCasingStartElev(string method, string length, Pipe srcpipe, Pipe newPipe, double partialElev)
        {
            double startElevation = 0;
            if (length == "Full")
            {
                if (method == "Center")
                {
                    startElevation = srcpipe.StartPoint.Z;
                }
                if (method == "Invert")
                {
                    if (srcpipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        // Example: a circular source with inner diameter 0.6, wall 0.05 and start
                        // Z 10, with a circular newPipe of inner diameter 0.3. The result is 10 -
                        // 0.3 - 0.05 + 0.15 = 9.8. newPipe's inside bottom, 9.8 - 0.15 = 9.65,
                        // then sits at srcpipe's inside bottom less its wall.
                        startElevation = srcpipe.StartPoint.Z - (srcpipe.InnerDiameterOrWidth / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            startElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            startElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                    else
                    {
                        // A non-circular source uses InnerHeight in place of the diameter. The
                        // half size added back still depends on newPipe's own shape, not on
                        // srcpipe's.
                        startElevation = srcpipe.StartPoint.Z - (srcpipe.InnerHeight / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            startElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            startElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                }
            }
            else if (length == "Partial")
            {
                if (method == "Center")
                {
                    // In Partial mode the caller's partialElev takes the place of the pipe's start
                    // Z, and the Invert offsets below are the same as for Full.
                    startElevation = partialElev;
                }
                if (method == "Invert")
                {
                    if (srcpipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        startElevation = partialElev - (srcpipe.InnerDiameterOrWidth / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            startElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            startElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                    else
                    {
                        startElevation = partialElev - (srcpipe.InnerHeight / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            startElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            startElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                }
            }

            return startElevation;
        }
        /// <summary>
        /// Uses the same rules and offsets as CalculateCasingStartElev, except that "Full" takes
        /// srcpipe.EndPoint.Z; any other length or method string returns 0.
        /// </summary>
        public static double CalculateCasingEndElev(string method, string length, Pipe srcpipe, Pipe newPipe, double partialElev)
        {
            double endElevation = 0;
            if (length == "Full")
            {

                if (method == "Center")
                {

                    endElevation = srcpipe.EndPoint.Z;
                }
                if (method == "Invert")
                {
                    if (srcpipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        endElevation = srcpipe.EndPoint.Z - (srcpipe.InnerDiameterOrWidth / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            endElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            endElevation += (newPipe.InnerHeight / 2);
                        }

                    }

                    else
                    {
                        endElevation = srcpipe.EndPoint.Z - (srcpipe.InnerHeight / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            endElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            endElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                }
            }
            else if (length == "Partial")
            {
                if (method == "Center")
                {
                    endElevation = partialElev;
                }
                if (method == "Invert")
                {
                    if (srcpipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        endElevation = partialElev - (srcpipe.InnerDiameterOrWidth / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            endElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            endElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                    else
                    {
                        endElevation = partialElev - (srcpipe.InnerHeight / 2) - srcpipe.WallThickness;
                        if (newPipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            endElevation += (newPipe.InnerDiameterOrWidth / 2);
                        }
                        else
                        {
                            endElevation += (newPipe.InnerHeight / 2);
                        }
                    }
                }
            }
            return endElevation;
        }
        /// <summary>
        /// Moves both pipe ends vertically by adj, keeps their plan positions, and then resizes the
        /// connected structures. Example: adj -0.5 takes start Z 100.0 to 99.5 and end Z 98.0 to
        /// 97.5, so the slope stays the same. rc counts the two end moves, so a run that completes
        /// returns 2.
        /// </summary>
        public static int ProfilePipe(Document doc, ObjectId pipeId, double adj)
        {
            int rc = 0;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {

                // Opens the pipe for write through the top transaction, which is tr. A non-Pipe id
                // makes the cast null, and reading StartPoint then throws.
                Pipe pipe = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                double sZ = pipe.StartPoint.Z;
                double eZ = pipe.EndPoint.Z;
                var structPart = new ObjectIdCollection();

                double z = sZ;
                G.Point3d point = new G.Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, z + adj);
                pipe.StartPoint = point;
                rc++;

                z = eZ;
                var ePoint = new G.Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, z + adj);
                pipe.EndPoint = ePoint;
                rc++;

                // Structures are resized only when the pipe has connected parts. Both end
                // structure ids are collected, and UpdateStructures skips any id that is null.
                if (pipe.ConnectedPartCount > 0)
                {
                    var sid = pipe.StartStructureId;
                    structPart.Add(pipe.StartStructureId);
                    var eid = pipe.EndStructureId;
                    structPart.Add(pipe.EndStructureId);
                    // UpdateStructures runs a transaction nested in tr. If this method throws
                    // before tr.Commit, tr is aborted and the resize is rolled back with the end
                    // moves.
                    UpdateStructures(structPart);
                }
                tr.Commit();
            }
            return rc;
        }
        /// <summary>
        /// Returns the length variant chosen by pipeLengthType; an enum value the switch does not
        /// handle leaves 0. The OpenCloseTransaction is aborted because nothing was changed. A
        /// non-Pipe id makes the cast null, and the property read then throws.
        /// </summary>
        public static double GetPipeLength(ObjectId pipeId, Settings.Enums.PipeLengthType pipeLengthType)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            double value = 0.0;
            using (OpenCloseTransaction tr = doc.TransactionManager.StartOpenCloseTransaction())
            {
                Pipe structure = tr.GetObject(pipeId, OpenMode.ForRead) as Pipe;
                switch (pipeLengthType)
                {
                    case Settings.Enums.PipeLengthType.CenterToCenter2D:
                        value = structure.Length2DCenterToCenter;
                        break;
                    case Settings.Enums.PipeLengthType.CenterToCenter3D:
                        value = structure.Length3DCenterToCenter;
                        break;
                    case Settings.Enums.PipeLengthType.EdgeToEdge2D:
                        value = structure.Length2DToInsideEdge;
                        break;
                    case Settings.Enums.PipeLengthType.EdgeToEdge3D:
                        value = structure.Length3DToInsideEdge;
                        break;
                }
                tr.Abort();
            }
            return value;
        }
        /// <summary>
        /// The id is opened as a Structure, and the location text is compared with two ListStrings
        /// values. The "to bottom" height adds a thickness to the "to sump" height. Example, a
        /// ConcreteBarrelRect with RimToSumpHeight 3.0 and FloorThickness 0.2 gives 3.2 to bottom
        /// and 3.0 to sump. Other part types use Height plus HeadwallBaseThickness. Any other text,
        /// or an exception while reading properties, leaves 0.
        /// </summary>
        public static double GetStructureHeight(ObjectId pipeId, string structureDepthMeasureLocation)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            double height = 0.0;

            using (OpenCloseTransaction tr = doc.TransactionManager.StartOpenCloseTransaction())
            {
                Structure structure = tr.GetObject(pipeId, OpenMode.ForRead) as Structure;
                if (structureDepthMeasureLocation == ListStrings.MeasureStructureToBottom)
                {
                    try
                    {
                        if (structure.PartType == PartType.ConcreteBarrelRect)
                        {
                            height = structure.RimToSumpHeight + structure.FloorThickness;
                        }
                        else
                        {
                            height = structure.Height + structure.HeadwallBaseThickness;
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else if (structureDepthMeasureLocation == ListStrings.MeasureStructureToSump)
                {
                    try
                    {
                        if (structure.PartType == PartType.ConcreteBarrelRect)
                        {
                            height = structure.RimToSumpHeight;
                        }
                        else
                        {
                            height = structure.Height;
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

                tr.Abort();
            }
            return height;
        }
        /// <summary>
        /// Looks up a slope, as text, for the pipe's size in the slope catalog named in the
        /// settings. When no entry matches, or UseCatalog is off, the result is "n/a", so the
        /// starting "0" never reaches the caller. Sizes and catalog values are compared as ToString
        /// text, so they must format identically to match.
        /// </summary>
        public static string GetPipeSlopeByCatalogSize(ObjectId id, SettingsCollection settingsCollection, FlexAppData appData, string rootCatalogPath)
        {

            Document doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            SettingsPipeSlopeSingleMultiple slopeSettings = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
            string slope = "0";
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                int slopeFound = 0;
                if (slopeSettings.UseCatalog == true)
                {
                    // Assume all the pipe sizes are on the same unit
                    Pipe pipe = id.GetObject(OpenMode.ForRead) as Pipe;

                    string pipeHeight = null;
                    string pipeWidth = null;
                    // Keeps the value cast from -1 unless the pipe is circular, rectangular or
                    // arch; such other shapes also get "n/a" for both sizes.
                    PipeCrossShape pipeShape = (PipeCrossShape)(-1);
                    MeasUnitType unit;
                    // Drawings in feet count as English and every other drawing unit as Metric.
                    // The same choice limits which catalog entries can match.
                    if (GenC3DFunctions.getCivil3DUnits() == Autodesk.Civil.Settings.DrawingUnitType.Feet)
                        unit = MeasUnitType.English;
                    else
                        unit = MeasUnitType.Metric;

                    // Circular pipe
                    if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                    {
                        pipeShape = PipeCrossShape.Round;
                        if (unit == MeasUnitType.English)
                        {
                            // For English units, the diameter in feet is multiplied by 12 to give
                            // inches before formatting, e.g. 1.5 becomes "18". Metric values are
                            // formatted as they are.
                            pipeHeight = (pipe.InnerDiameterOrWidth * 12).ToString();
                        }
                        else
                        {
                            pipeHeight = pipe.InnerDiameterOrWidth.ToString();
                        }

                    }

                    // Rectangular pipe has height and width
                    else if (pipe.CrossSectionalShape == SweptShapeType.Rectangular)
                    {
                        pipeShape = PipeCrossShape.Rectangular;
                        if (unit == MeasUnitType.English)
                        {
                            pipeHeight = (pipe.InnerHeight * 12).ToString();
                            pipeWidth = (pipe.InnerDiameterOrWidth * 12).ToString();
                        }
                        else
                        {
                            pipeHeight = pipe.InnerHeight.ToString();
                            pipeWidth = pipe.InnerDiameterOrWidth.ToString();
                        }

                    }

                    // So is an Arch
                    else if (pipe.CrossSectionalShape == SweptShapeType.Arch)
                    {
                        pipeShape = PipeCrossShape.Arch;
                        if (unit == MeasUnitType.English)
                        {
                            pipeHeight = (pipe.InnerHeight * 12).ToString();
                            pipeWidth = (pipe.InnerDiameterOrWidth * 12).ToString();
                        }
                        else
                        {
                            pipeHeight = pipe.InnerHeight.ToString();
                            pipeWidth = pipe.InnerDiameterOrWidth.ToString();
                        }
                    }
                    else
                    {
                        pipeHeight = "n/a";
                        pipeWidth = "n/a";
                    }



                    // Read in the slope catalog
                    SlopeCatalogSettings newSlopeSettings = new SlopeCatalogSettings();
                    // The catalog path joins rootCatalogPath with the settings' catalog name;
                    // Path.Combine returns the name alone if that name is a rooted path.
                    newSlopeSettings.ReadSettings(Path.Combine(rootCatalogPath, slopeSettings.SlopeCatalogName));

                    if (newSlopeSettings.SlopeCatalogList.Count > 0)
                    {
                        // An entry can match only if both its unit and its shape equal the pipe's.
                        // Round entries then compare the height text alone, while rectangular and
                        // arch entries compare both height and width text.
                        foreach (PipeStandardData.PipeStandardData d in newSlopeSettings.SlopeCatalogList)
                        {
                            // Find the correct catalog based on unit
                            if (unit == d.Unit && pipeShape == d.PipeShape)
                            {
                                //Round
                                if (d.PipeShape == PipeCrossShape.Round)
                                {
                                    if (pipeHeight.ToString() == d.PipeHeight.ToString())
                                    {
                                        // Each matching entry overwrites slope, so when several
                                        // match, the last one in the list wins; slopeFound counts
                                        // every match.
                                        slope = d.PipeSlope.ToString();
                                        slopeFound++;
                                    }
                                }
                                // Rectangular
                                if (d.PipeShape == PipeCrossShape.Rectangular)
                                {
                                    if (pipeHeight.ToString() == d.PipeHeight.ToString())
                                    {
                                        if (pipeWidth.ToString() == d.PipeWidth.ToString())
                                        {
                                            slope = d.PipeSlope.ToString();
                                            slopeFound++;
                                        }
                                    }
                                }
                                //Arch
                                if (d.PipeShape == PipeCrossShape.Arch)
                                {
                                    if (pipeHeight.ToString() == d.PipeHeight.ToString())
                                    {
                                        if (pipeWidth.ToString() == d.PipeWidth.ToString())
                                        {
                                            slope = d.PipeSlope.ToString();
                                            slopeFound++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Zero matches covers a catalog with no fitting entry and also UseCatalog being
                // off, since the search is skipped then.
                if (slopeFound == 0)
                {
                    slope = "n/a";
                }
                // The transaction is never committed, because it was used only to read the pipe.
                tr.Dispose();
            }
            return slope;
        }
    }
}
