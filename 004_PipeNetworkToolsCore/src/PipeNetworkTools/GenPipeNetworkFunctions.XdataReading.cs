/*
 * Reads values stored as extended entity data (XData) on drawing entities, and maps stored handle
 * strings back to pipe and profile view ids. Most string values are kept as "Key|Value" text
 * entries, and the readers return the part after the first '|'. Each reader starts a transaction
 * on the active document and fetches the buffer for one registered application name: the fixed
 * name "Pipe Network Tools", appData.AppName, or AppName plus a suffix such as "-PipeCasing". It
 * then scans the entries by type code and key. The slope and drop readers first call
 * ResolveLegacyAppName, which renames registered application records containing AppName + "|" so
 * that the suffixed lookup can find them. Readers never commit, so their transactions only read.
 */
using System;
using System.Linq;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

using PipeNetworkTools;
using xLine = Autodesk.AutoCAD.DatabaseServices.Line;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Exception = System.Exception;


using FlexLicense;


namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// Renames every registered application record whose name contains appData.AppName + "|",
        /// replacing each '|' with '-'. The lock and a committed transaction are needed because the
        /// RegApp table itself is changed. When appData is null, nothing is renamed, but the
        /// transaction is still committed.
        /// </summary>
        public static void ResolveLegacyAppName(ObjectId objId, FlexAppData appData)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            using (PipeNetworkToolsCore.Classes.AutoCAD.Active.Document.LockDocument())
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    // The entity is opened only to reach its Database, whose RegApp table is then
                    // scanned; objId must be valid or this throws before any rename.
                    var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                    // Opened for read first and upgraded only when a match is found, so a drawing
                    // with no matching names gets no write open on the table.
                    SymbolTable appTable = (SymbolTable)t.GetObject(entity.Database.RegAppTableId, OpenMode.ForRead);

                    foreach (ObjectId appId in appTable)
                    {
                        // A record that cannot be cast to RegAppTableRecord throws
                        // InvalidCastException, which is caught below so that only that id is
                        // skipped and the scan continues.
                        try
                        {
                            RegAppTableRecord appRec = (RegAppTableRecord)t.GetObject(appId, OpenMode.ForRead);
                            string name = appRec.Name;

                            if (appData != null)
                            {
                                // The match is a substring test anywhere in the name. For example,
                                // with AppName "PNT", the record "PNT|PipeSlope" matches and
                                // becomes "PNT-PipeSlope", the name that
                                // XDATAGetAssociatedPipeSlope later asks for.
                                if (name.Contains(appData.AppName + "|"))
                                {
                                    // The table must be write-enabled before a record in it is
                                    // renamed. The check keeps it from being upgraded a second
                                    // time once an earlier match has opened it for write.
                                    if (!appTable.IsWriteEnabled)
                                        appTable.UpgradeOpen();
                                    appRec.UpgradeOpen();

                                    name = name.Replace("|", "-");

                                    try
                                    {
                                        // Renaming fails when a record with the new dashed name
                                        // already exists.
                                        appRec.Name = name;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only a failure whose message is exactly
                                        // "eDuplicateRecordName" is handled, by erasing the '|'
                                        // record so the existing dashed record remains. Any other
                                        // exception is caught and ignored, and that record keeps
                                        // its old name.
                                        if (ex.Message == "eDuplicateRecordName")
                                        {
                                            appRec.Erase(true);
                                        }
                                    }
                                }
                            }
                        }
                        catch (InvalidCastException) { }
                    }

                    // Commits the renames and erasures; without it they would be discarded when
                    // the transaction is disposed.
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the handle following "Pipe1|" from the fixed "Pipe Network Tools" data set.
        /// Returns null when that set is absent or holds no matching string.
        /// </summary>
        public static string XDATAGetLEGACYAssociatedPipe1Handle(ObjectId objId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pipe1Handle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                // ObjectId.GetObject opens the object through the top transaction, which is the
                // one started just above.
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication("Pipe Network Tools"))
                {
                    // Returning from inside the using blocks still disposes the buffer and the
                    // uncommitted transaction.
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        // Only text entries are inspected; the application name entry and any
                        // points or numbers are skipped.
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            // Substring test with no break, so when several strings contain
                            // "Pipe1", the last one decides the result.
                            if (rbItem.Value.ToString().Contains("Pipe1"))
                            {
                                // Example: "Pipe1|2B4F" gives "2B4F". A matching string with no
                                // '|' has no index 1, and Split then throws
                                // IndexOutOfRangeException.
                                pipe1Handle = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return pipe1Handle;
        }
        /// <summary>
        /// Same scan as the Pipe1 reader on the fixed legacy set, keyed on "Pipe2".
        /// </summary>
        public static string XDATAGetLEGACYAssociatedPipe2Handle(ObjectId objId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pipe2Handle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication("Pipe Network Tools"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("Pipe2"))
                            {
                                pipe2Handle = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return pipe2Handle;
        }
        /// <summary>
        /// Same scan on the fixed legacy set, keyed on "PVIEW"; the last matching string wins.
        /// </summary>
        public static string XDATAGetLEGACYAssociatedPVIEWHandle(ObjectId objId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pVIewHandle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication("Pipe Network Tools"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("PVIEW"))
                            {
                                pVIewHandle = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return pVIewHandle;
        }

        /// <summary>
        /// Reads the "COUNT" value under appData.AppName. Unlike the other readers, it returns null
        /// without opening anything when objId is ObjectId.Null or appData is null.
        /// </summary>
        public static string XDATAGetAssociatedCounter(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string counter = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                if (objId != ObjectId.Null)
                {
                    var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                    if (appData != null)
                    {
                        using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName))
                        {
                            if (rb == null)
                                return null;

                            foreach (var rbItem in rb)
                            {
                                if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                {
                                    if (rbItem.Value.ToString().Contains("COUNT"))
                                    {
                                        counter = rbItem.Value.ToString().Split('|')[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return counter;
        }
        /// <summary>
        /// Reads the value after "SURF|" under appData.AppName; the last matching string wins, and
        /// null means no set or no match.
        /// </summary>
        public static string XDATAGetAssociatedSurface(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string surfaceIdHndlStrg = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("SURF"))
                            {
                                surfaceIdHndlStrg = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return surfaceIdHndlStrg;
        }
        /// <summary>
        /// Reads the first "Pipe1" value. The wye flag chooses between the plain set and the
        /// "-WyePipe" set.
        /// </summary>
        public static string XDATAGetAssociatedPipe1Handle(ObjectId objId, bool wye, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pipe1Handle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                // Left null when wye is false. Concatenating null adds nothing, so "PNT" + null
                // stays "PNT", while wye gives "PNT-WyePipe".
                string wyeString = null;

                if (wye)
                {
                    wyeString = "-WyePipe";
                }

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + wyeString))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("Pipe1"))
                            { 
                                pipe1Handle = rbItem.Value.ToString().Split('|')[1];
                                // Stops at the first match, so here the earliest "Pipe1" string
                                // wins, unlike the legacy reader, which keeps the last.
                                break;
                            }
                        }
                    }
                }
            }

            return pipe1Handle;
        }
        /// <summary>
        /// Reads the first "Pipe2" value from the plain appData.AppName set only; there is no wye
        /// variant.
        /// </summary>
        public static string XDATAGetAssociatedPipe2Handle(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pipe2Handle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("Pipe2"))
                            {
                                pipe2Handle = rbItem.Value.ToString().Split('|')[1];
                                break;
                            }
                        }
                    }
                }
            }

            return pipe2Handle;
        }
        /// <summary>
        /// Reads the "ConnAdj" value, which is kept only in the "-WyePipe" set. The last matching
        /// string wins, and null means the set is absent or has no match.
        /// </summary>
        public static string XDATAGetAssociatedServiceConnAdj(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string serviceConnAdj = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-WyePipe"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("ConnAdj"))
                            {
                                serviceConnAdj = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return serviceConnAdj;
        }

        /// <summary>
        /// Current counterpart of the legacy PVIEW reader, using appData.AppName instead of the
        /// fixed name.
        /// </summary>
        public static string XDATAGetAssociatedPVIEWHandle(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string pVIewHandle = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("PVIEW"))
                            {
                                pVIewHandle = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return pVIewHandle;
        }
        /// <summary>
        /// Returns the pipe slope text, "n/a" or null. Legacy names are resolved first, in their
        /// own committed transaction, before this read transaction starts.
        /// </summary>
        public static string XDATAGetAssociatedPipeSlope(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            //resolve the legacy app name
            ResolveLegacyAppName(objId, appData);

            string pipeSlope = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-PipeSlope"))
                {
                    if (rb == null)
                    {
                        // An absent set yields "n/a" rather than null, so callers can display the
                        // result directly.
                        pipeSlope = "n/a";
                        return pipeSlope;
                    }

                    // Every text entry overwrites pipeSlope, so the result reflects only the last
                    // text entry. For ["PipeSlope|0.02"] the result is "0.02"; for
                    // ["PipeSlope|0.02", "Other|x"] it is "n/a". A set with no text entries
                    // returns null.
                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("PipeSlope"))
                            {
                                var rdbValues = rbItem.Value.ToString().Split('|');

                                // "PipeSlope|" splits to ["PipeSlope", ""], so an empty stored
                                // value is reported as "n/a".
                                if (rdbValues[1].Length > 0)
                                {
                                    pipeSlope = rdbValues[1];
                                }
                                else
                                {
                                    pipeSlope = "n/a";
                                }
                            }
                            else
                            {
                                // A text entry without the key also resets the result to "n/a".
                                pipeSlope = "n/a";
                            }
                        }
                    }
                }
            }

            return pipeSlope;
        }
        /// <summary>
        /// Reads the casing method under the "-PipeCasing" data set; the last string containing
        /// "Method" wins.
        /// </summary>
        public static string XDATAGetAssociatedCasingMethod(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string method = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-PipeCasing"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("Method"))
                            {
                                method = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return method;
        }
        /// <summary>
        /// Reads the casing length text under the "-PipeCasing" data set; the last string containing
        /// "Length" wins.
        /// </summary>
        public static string XDATAGetAssociatedCasingLength(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            string casingLength = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-PipeCasing"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            if (rbItem.Value.ToString().Contains("Length"))
                            {
                                casingLength = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return casingLength;
        }
        /// <summary>
        /// The first 3D point in the "-PipeCasing" data is the casing start. Points after it are read
        /// but not returned. When there is no data or no point, the result is the sentinel with
        /// every coordinate set to double.MinValue, so callers must compare against that value.
        /// </summary>
        public static Point3d XDATAGetAssociatedCasingStart(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // double.MinValue in every coordinate marks "no point found"; it is returned unchanged
            // when the set or its points are missing.
            Point3d casingStartPoint = new Point3d(double.MinValue, double.MinValue, double.MinValue);

            Point3d locationPoint = new Point3d(double.MinValue, double.MinValue, double.MinValue);

            // Flags the first 3D point so that only it becomes the start.
            bool startPtGot = false;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-PipeCasing"))
                {
                    if (rb == null)
                        return casingStartPoint;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedData3DPoint)
                        {
                            if (startPtGot)
                            {
                                // Later points are stored here but not returned.
                                locationPoint = (Point3d)rbItem.Value;
                            }
                            else
                            {
                                casingStartPoint = (Point3d)rbItem.Value;
                                startPtGot = true;
                            }
                        }
                    }
                }
            }

            return casingStartPoint;
        }
        /// <summary>
        /// Returns the casing end: the last 3D point after the first in the "-PipeCasing" set. With
        /// points A, B, C the loop gives A to locationPoint, then B and finally C to
        /// casingEndPoint, so C is returned. With only one point, or none, the double.MinValue
        /// sentinel is returned.
        /// </summary>
        public static Point3d XDATAGetAssociatedCasingEnd(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            Point3d locationPoint = new Point3d(double.MinValue, double.MinValue, double.MinValue);
            Point3d casingEndPoint = new Point3d(double.MinValue, double.MinValue, double.MinValue);

            bool startPtGot = false;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-PipeCasing"))
                {
                    if (rb == null)
                        return casingEndPoint;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedData3DPoint)
                        {
                            if (startPtGot)
                            {
                                casingEndPoint = (Point3d)rbItem.Value;
                            }
                            else
                            {
                                // The first point, which is the casing start, is consumed here
                                // only so that it is not mistaken for the end.
                                locationPoint = (Point3d)rbItem.Value;
                                startPtGot = true;
                            }
                        }
                    }
                }
            }

            return casingEndPoint;
        }

        /// <summary>
        /// Returns the value after "Drop|" in the "-StructureDrop" set, after renaming legacy '|'
        /// application records so a set stored as "AppName|StructureDrop" can be found. The last
        /// matching string wins, and null means no set or no match.
        /// </summary>
        public static string XDATAGetStructureDrop(ObjectId objId, FlexAppData appData)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            //resolve the legacy app name
            ResolveLegacyAppName(objId, appData);

            string structureDrop = null;

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication(appData.AppName + "-StructureDrop"))
                {
                    if (rb == null)
                        return null;

                    foreach (var rbItem in rb)
                    {
                        if (rbItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString) 
                        {
                            if (rbItem.Value.ToString().Contains("Drop"))
                            {
                                structureDrop = rbItem.Value.ToString().Split('|')[1];
                            }
                        }
                    }
                }
            }

            return structureDrop;
        }

        /// <summary>
        /// Finds a pipe by comparing its handle string with hndlStrg across every pipe network in
        /// the active Civil document. On a match, the id is returned and fnd is set to true. With
        /// no match, ObjectId.Null is returned and fnd is left as the caller set it, so callers
        /// must initialise it to false.
        /// </summary>
        public static ObjectId GetPipeIdByHandle(string hndlStrg, ref bool fnd)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectId pipeId = ObjectId.Null;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Every network and pipe is opened for read; the loops do not stop at a match, so
                // when several match, the last one is kept.
                foreach (ObjectId ntwrkId in civDoc.GetPipeNetworkIds())
                {
                    Network ntwrkObj = ntwrkId.GetObject(OpenMode.ForRead) as Network;

                    ObjectIdCollection pipeIdColl = ntwrkObj.GetPipeIds();
                    foreach (ObjectId pid in pipeIdColl)
                    {
                        Pipe pipeObj = pid.GetObject(OpenMode.ForRead) as Pipe;
                        Handle pipeObjHndl = pipeObj.Handle;
                        // Handle.ToString() gives the hexadecimal handle text, which is the same
                        // form the XData readers return, such as "2B4F".
                        if (pipeObjHndl.ToString() == hndlStrg)
                        {
                            pipeId = pid;
                            fnd = true;
                        }
                    }
                }
                // The transaction is disposed without a commit because nothing was changed; the
                // using block disposes it again on exit.
                tr.Dispose();
            }
            return pipeId;
        }
        /// <summary>
        /// Same search as GetPipeIdByHandle, but over the profile views of every alignment. Returns
        /// ObjectId.Null and leaves fnd untouched when nothing matches.
        /// </summary>
        public static ObjectId GetPVIEWIdByHandle(string hndlStrg, ref bool fnd)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectId pVIewId = ObjectId.Null;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alnmntId in civDoc.GetAlignmentIds())
                {
                    Alignment alnmntObj = alnmntId.GetObject(OpenMode.ForRead) as Alignment;

                    ObjectIdCollection pVIewIdColl = alnmntObj.GetProfileViewIds();
                    foreach (ObjectId pid in pVIewIdColl)
                    {
                        ProfileView pVIewObj = pid.GetObject(OpenMode.ForRead) as ProfileView;
                        Handle pipeObjHndl = pVIewObj.Handle;
                        // Profile view handles are compared as hex strings, in the same form the
                        // PVIEW readers return.
                        if (pipeObjHndl.ToString() == hndlStrg)
                        {
                            pVIewId = pid;
                            fnd = true;
                        }
                    }
                }
                tr.Dispose();
            }
            return pVIewId;
        }
        /// <summary>
        /// Deletes the entity's XData under the fixed "Pipe Network Tools" name when it exists;
        /// data under other application names stays. The entity is upgraded only when there is
        /// something to remove.
        /// </summary>
        public static void RemoveLegacyXDATA(ObjectId objId)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = entity.GetXDataForApplication("Pipe Network Tools"))
                {
                    if (rb != null)
                    {
                        entity.UpgradeOpen();
                        // Assigning a buffer that holds only the 1001 application name entry
                        // removes all XData for that application from the entity.
                        entity.XData = new ResultBuffer(new TypedValue(1001, "Pipe Network Tools"));
                        rb.Dispose();
                    }
                }

                // Commits the removal. When there was no legacy data, the commit is a no-op.
                t.Commit();
            }
        }
    }
}
