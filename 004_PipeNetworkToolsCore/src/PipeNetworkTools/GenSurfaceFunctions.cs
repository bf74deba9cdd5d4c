using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Localization;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PipeNetworkTools
{
    /// <summary>
    /// Provides utility methods for working with Autodesk Civil 3D surface objects, including querying surface
    /// properties, retrieving surface identities, and accessing elevation data within drawing databases. These static
    /// methods are intended to support common surface-related operations required by pipe network tools in AutoCAD. All
    /// methods operate within the context of the current Civil 3D document and transaction, ensuring safe access to
    /// drawing data.
    /// </summary>
    /// <remarks>Methods in this class are designed for internal use in pipe network applications and
    /// assume that a valid AutoCAD/Civil 3D environment is active at the time of invocation. Callers must ensure that
    /// object identifiers and parameters are valid for the current drawing. Exceptions may be thrown if unexpected
    /// conditions arise, such as missing application data or invalid object references. The class does not modify
    /// existing objects but may require a running AutoCAD instance for correct operation.</remarks>
    public class GenSurfaceFunctions
    {
        /// <summary>
        /// Gets the elevation of the surface at the specified location.
        /// </summary>
        /// <remarks>This method uses the active AutoCAD and Civil 3D documents to retrieve surface data.
        /// If the surface id is null or the location is not on the surface, NaN is returned.</remarks>
        /// <param name="surfId">The unique identifier of the surface to query. Must reference a valid surface object in the current drawing.
        /// </param>
        /// <param name="loc">The point in three-dimensional space for which to determine the surface elevation. The Z coordinate is ignored;
        /// only X and Y are used to locate the surface.</param>
        /// <returns>The elevation of the surface at the specified location. Returns NaN if the surface id is null or the location is not on the surface.</returns>
        public static double GetSurfaceElevationAtPoint(ObjectId surfId, Point3d loc)
        {
            // The initial 0 is always overwritten; every path sets either an elevation or NaN.
            double surfElev = 0;
            if (surfId != ObjectId.Null)
            {
                Document doc = AcAp.DocumentManager.MdiActiveDocument;
                Database db = AcAp.DocumentManager.MdiActiveDocument.Database;

                // Start the transaction
                using (Transaction tr = doc.TransactionManager.StartOpenCloseTransaction())
                {
                    try
                    {
                        // Only the X and Y of loc are used. If the id is not a Surface, the "as"
                        // cast gives null and a NullReferenceException escapes, because only
                        // PointNotOnEntityException is caught.
                        surfElev = (tr.GetObject(surfId, OpenMode.ForRead) as Surface).FindElevationAtXY(loc.X, loc.Y);
                    }
                    catch (PointNotOnEntityException)
                    {
                        // NaN marks a point that lies off the surface or in a hole, so callers
                        // must test with double.IsNaN and not with ==.
                        surfElev = Double.NaN;
                    }
                }
            }
            else { surfElev = Double.NaN; }
            return surfElev;
        }

        /// <summary>
        /// Retrieves the handle of the surface associated with the specified object from legacy XData.
        /// </summary>
        /// <remarks>This method is maintained for backward compatibility with legacy pipe network tools.
        /// It queries for XData associated with the "Pipe Network Tools" application name. </remarks>
        /// <param name="objId">The unique identifier of the object to retrieve the associated surface handle from.</param>
        /// <returns>A string containing the handle of the associated surface if found; otherwise, null.</returns>
        public static string XDATAGetLEGACYAssociatedSurfHandle(ObjectId objId)
        {
            Document docCurrent = AcAp.DocumentManager.MdiActiveDocument;
            Database dbCurrent = docCurrent.Database;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            string surfHandle = null;
            // Start the transaction
            using (Transaction acTrans = dbCurrent.TransactionManager.StartTransaction())
            {
                // objId.GetObject uses the top transaction, which is the one just started; without
                // an open transaction it would throw.
                Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;

                // The legacy application name has no prefix, so it must stay literally "Pipe
                // Network Tools" to read older drawings.
                using (ResultBuffer rb = ent.GetXDataForApplication("Pipe Network Tools"))
                {
                    //currently this approach is mid-level and splits the string using the "|" delimiter
                    // NOTE: this is legacy xdata that wasn't prependend with MELMEVEX_

                    if (rb != null)
                    {
                        ResultBufferEnumerator enumerator = rb.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            TypedValue value = enumerator.Current;
                            if (value.TypeCode == (Int16)DxfCode.ExtendedDataAsciiString)
                            {
                                // Any ASCII string that contains "SURF" is treated as a surface
                                // link of the form "TAG|handle". For example, "SURF|2A7" gives
                                // "2A7". A string with no '|' makes [1] throw an
                                // IndexOutOfRangeException.
                                if (value.Value.ToString().Contains("SURF"))
                                {
                                    // When several entries match, the last one wins, because the
                                    // loop keeps running.
                                    surfHandle = value.Value.ToString().Split('|')[1];
                                }
                            }
                        }
                    }
                }
            }
            return surfHandle;
        }

        /// <summary>
        /// Retrieves the handle of the surface associated with the specified object and application name.
        /// </summary>
        /// <remarks>This method reads extended entity data (XData) attached to the specified object for
        /// the given application name. If the associated XData contains a surface identifier, the corresponding handle
        /// is returned. The method does not modify the drawing database.</remarks>
        /// <param name="objId">The unique identifier of the object to retrieve the associated surface handle from.</param>
        /// <param name="appName">The registered application name used to locate the associated surface data. This value must match the
        /// application name under which the XData was registered.</param>
        /// <returns>A string containing the handle of the associated surface if found; otherwise, null.</returns>
        public static string XDATAGetAssociatedSurfHandle(ObjectId objId, string appName)
        {
            Document docCurrent = AcAp.DocumentManager.MdiActiveDocument;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            string surfHandle = null;

            // Start the transaction
            using (Transaction tr = AcAp.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                // If the object is not an Entity, ent is null and the next call throws.
                Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;

                using (ResultBuffer rb = ent.GetXDataForApplication(appName))
                {
                    //currently this approach is mid-level and splits the string using the "|" delimiter
                    // NOTE: Primary xdata as of 3.0

                    if (rb != null)
                    {
                        ResultBufferEnumerator enumerator = rb.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            TypedValue value = enumerator.Current;
                            if (value.TypeCode == (Int16)DxfCode.ExtendedDataAsciiString)
                            {
                                if (value.Value.ToString().Contains("SURF"))
                                {
                                    // Same "TAG|handle" format as the legacy reader. Only the
                                    // second field is taken, so "SURF|2A7|x" still gives "2A7".
                                    surfHandle = value.Value.ToString().Split('|')[1];
                                }
                            }
                        }
                    }
                }
            }
            return surfHandle;
        }

        /// <summary>
        /// Gets the handle of the surface identified by the specified object ID.
        /// </summary>
        /// <param name="surfId">The unique identifier of the surface whose handle is to be retrieved.</param>
        /// <returns>A string representing the handle of the specified surface, or null if the surface is not found.</returns>
        public static string GetSurfaceHandle(ObjectId surfId)
        {
            string retHndle = null;
            Document docCurrent = AcAp.DocumentManager.MdiActiveDocument;
            Database dbCurrent = AcAp.DocumentManager.MdiActiveDocument.Database;

            // Start the transaction
            using (Transaction tr = docCurrent.TransactionManager.StartTransaction())
            {
                // The handle is returned as a hex string without a prefix, which is the same form
                // that GetSurfIdByHandle compares against.
                retHndle = (tr.GetObject(surfId, OpenMode.ForRead) as Surface).Handle.ToString();
            }
            return retHndle;
        }

        /// <summary>
        /// Retrieves the object ID of a surface based on its handle.
        /// </summary>
        /// <remarks>This method requires an active AutoCAD and Civil 3D document to be open. It searches
        /// for a surface with the specified handle in the current drawing. </remarks>
        /// <param name="hndlStrg">The handle of the surface to retrieve. This must be a valid string representation of a surface handle.</param>
        /// <param name="fnd">A reference parameter that is set to true if a surface with the specified handle exists;
        /// otherwise it is left unchanged.</param>
        /// <returns>An <see cref="ObjectId"/> representing the surface associated with the specified handle. Returns
        /// <see cref="ObjectId.Null"/> if the surface is not found.</returns>
        public static ObjectId GetSurfIdByHandle(string hndlStrg, ref bool fnd)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            ObjectId retId = ObjectId.Null;

            // Start the transaction
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                // Every surface is scanned; fnd is set only on a match and is never reset, so the
                // caller must initialise it to false.
                foreach (ObjectId id in cDoc.GetSurfaceIds())
                {
                    Surface surf = acTrans.GetObject(id, OpenMode.ForRead) as Surface;
                    // The string comparison is case-sensitive, so the handle must be in the same
                    // hex case that Handle.ToString produces.
                    if (surf.Handle.ToString() == hndlStrg)
                    {
                        retId = surf.ObjectId;
                        fnd = true;
                    }
                }
                // The explicit Dispose is redundant with the using block; disposing a second time
                // has no further effect.
                acTrans.Dispose();
            }
            return retId;
        }

        /// <summary>
        /// Retrieves the object ID of the surface with the specified name from the current Civil 3D document.
        /// </summary>
        /// <remarks>This method searches all surfaces in the active Civil 3D document. Surface names are
        /// case-sensitive. Only the first surface with a matching name is returned.</remarks>
        /// <param name="surfname">The name of the surface to locate within the current Civil 3D document. The comparison is case-sensitive.</param>
        /// <returns>An <see cref="ObjectId"/> representing the surface with the specified name, or <see cref="ObjectId.Null"/> if
        /// no matching surface is found.</returns>
        public static ObjectId GetSurfaceIdByName(string surfname)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            ObjectId retId = ObjectId.Null;

            // Start the transaction
            using (Transaction acTrans = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in cDoc.GetSurfaceIds())
                {
                    Surface surf = acTrans.GetObject(id, OpenMode.ForRead) as Surface;
                    if (surf.Name == surfname)
                    {
                        retId = surf.ObjectId;
                        // The break makes the first matching surface win, unlike GetSurfByName,
                        // where the last match wins.
                        break;
                    }
                }
                acTrans.Dispose();
            }
            return retId;
        }

        /// <summary>
        /// Returns the name of the surface object associated with specified id.
        /// </summary>
        /// <param name="surfId">The id of the surface object to retrieve the name of.</param>
        /// <returns>The name associated with the surface object associated with specified id.</returns>
        public static string GetSurfaceNameById(ObjectId surfId)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            String retName = string.Empty;

            // Start the transaction
            using (Transaction acTrans = db.TransactionManager.StartOpenCloseTransaction())
            {
                // A Surface's Name is read while the object is open. A bad id throws inside
                // GetObject and not at this cast.
                retName = (acTrans.GetObject(surfId, OpenMode.ForRead) as Surface).Name;
                acTrans.Dispose();
            }
            return retName;
        }

        /// <summary>
        /// Retrieves a list of all surface names present in the current AutoCAD Civil 3D drawing.
        /// </summary>
        /// <remarks>The returned list reflects the surfaces present in the active drawing at the time of
        /// the call.  Surface names are sourced directly from the drawing database, ensuring the list is up-to-date  with
        /// the current state of the drawing. The method requires an active AutoCAD and Civil 3D session.</remarks>
        /// <param name="includeSelect">True to add the "select surface" prompt item to the list.</param>
        /// <returns>A list of strings containing the names of all surfaces in the drawing. Returns an empty list if no
        /// surfaces are found and the prompt item is not requested.</returns>
        public static List<string> GetListOfSurfacesInDwg(bool includeSelect = false)
        {
            List<string> retLst = new List<string>();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            // Start the transaction
            using (Transaction acTrans = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in cDoc.GetSurfaceIds())
                {
                    Surface surf = acTrans.GetObject(id, OpenMode.ForRead) as Surface;
                    retLst.Add(surf.Name);
                }
                if (includeSelect)
                {
                    // The "_" prefix places the prompt item among the sorted names by the ordering
                    // of '_' under the culture comparer; it is not guaranteed to sort to the top.
                    retLst.Add("_" + PromptStrings.PromptSelectSurface);
                }
            }

            retLst.Sort();
            return retLst;
        }

        /// <summary>
        /// Determines whether the active drawing contains at least one surface object.
        /// </summary>
        /// <remarks>This method checks the current Civil 3D document for any surfaces using the active
        /// database. It is efficient for scenarios where only the presence of surfaces is required, not the details of
        /// the surfaces themselves.</remarks>
        /// <returns>true if the drawing contains one or more surfaces; otherwise, false.</returns>
        public static bool HasSurfacesInDwg()
        {
            bool retBool = false;
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                // Only the count is checked. The transaction is not needed to read the ids.
                ObjectIdCollection idsCol = cDoc.GetSurfaceIds();
                if (idsCol != null && idsCol.Count > 0) { retBool = true; }
            }
            return retBool;
        }

        /// <summary>
        /// Retrieves a surface from the current Civil 3D document by its name.
        /// </summary>
        /// <remarks>The method searches the active Civil 3D document for a surface with the specified
        /// name. The search is case-sensitive. If multiple surfaces share the same name, the last one found is
        /// returned.</remarks>
        /// <param name="name">The name of the surface to retrieve. This parameter is case-sensitive.</param>
        /// <param name="fnd">When the method returns, contains a value that indicates whether the surface with the specified name was found.
        /// Passed by reference.</param>
        /// <returns>A <see cref="Surface"/> object that represents the surface with the specified name, or <see
        /// langword="null"/> if no surface with that name exists.</returns>
        public static Surface GetSurfByName(string name, ref bool fnd)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;
            Surface retSurf = null;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in cDoc.GetSurfaceIds())
                {
                    Surface surf = acTrans.GetObject(id, OpenMode.ForRead) as Surface;
                    if (surf.Name.ToString() == name)
                    {
                        // The returned Surface was opened in a transaction that is disposed before
                        // return, so its properties should not be read or changed afterwards;
                        // reopen it with its ObjectId instead.
                        retSurf = surf;
                        // As in GetSurfIdByHandle, fnd is set only on success and is never
                        // cleared.
                        fnd = true;
                    }
                }
                acTrans.Dispose();
            }
            return retSurf;
        }
    }
}
