/*
 * Static helpers that list, find and create Civil 3D and AutoCAD drawing objects, read styles, and
 * turn drawing settings into plain values. Most methods take an optional CivilDocument, and many
 * also an optional Database. When these are null, the methods use the active ones, so callers can
 * omit both to work on the current drawing. Lookups read ids from the document or a style
 * collection and open them through a transaction. They return sorted names, wrappers from
 * PipeNetworkToolsCore.Objects, or a single ObjectId. The Profile and Section tracers turn
 * geometry into a flat polyline in view coordinates, and the Settings classes map enum settings to
 * integer codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using static PipeNetworkToolsCore.Classes.AutoCAD;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using Surface = PipeNetworkToolsCore.Objects.Surface;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Autodesk.Civil;
using PipeNetworkToolsCore.Objects;
using Autodesk.AutoCAD.EditorInput;

namespace PipeNetworkToolsCore.Classes
{
    /// <summary>
    /// The nested static classes group the helpers by subject. Active gives live accessors for the
    /// current Civil 3D document. LabelStyles, Styles and Settings look up styles and settings by
    /// name or kind. Profile, ProfileView, Section and SectionView work on one object or view at a
    /// time. The top-level methods list surfaces, alignments, profiles, sites and pipe networks.
    /// Nested classes resolve names to their innermost scope, so Active.Styles.LabelStyles and
    /// Civil3D.LabelStyles are separate classes even though they share a name.
    /// </summary>
    public static class Civil3D
    {
        /* Work With Objects that Are Named
         * ********************************/
        #region Work With Objects that Are Named

        public static List<string> SurfaceNames(bool includeXrefs = false, CivilDocument civilDocument = null, Database db = null)
        {
            // Only the database is defaulted here. A null civilDocument is passed on to Surfaces,
            // which replaces it with the active document, so both defaults point at the current
            // drawing.
            if (db == null) db = AutoCAD.Active.Database;
            // The names come from the wrappers that Surfaces builds, so with includeXrefs set they
            // also include surfaces from attached drawings. Two surfaces with the same name, such
            // as one in the host and one in an xref, both appear. List.Sort uses the default
            // string comparer, so the order follows the current culture, not ordinal code values.
            var retVal = Surfaces(includeXrefs, civilDocument, db).Select(s => s.Name).ToList(); retVal.Sort(); return retVal;
        }

        /// <summary>
        /// Lists only surfaces whose IsVolumeSurface flag is false. A drawing that holds only
        /// volume surfaces therefore yields an empty list, not an error.
        /// </summary>
        public static List<string> NonVolumeSurfaceNames(CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            List<string> retVal;
            // With no civilDocument, the ids come from Active.SurfaceIds, which is the active
            // document. Otherwise they come from the given document. In both branches the objects
            // are opened through the OfType overload that takes a transaction started on db. The
            // volume filter is applied before any name is taken.
            if (civilDocument == null) retVal = Active.SurfaceIds.OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Where(x => !x.IsVolumeSurface).Select(s => s.Name).ToList();
            else retVal = civilDocument.GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Where(x => !x.IsVolumeSurface).Select(s => s.Name).ToList();
            // The sort is done in place and then the list is returned; the comparison is
            // culture-sensitive, as in SurfaceNames.
            retVal.Sort(); return retVal;
        }
        public static List<string> AlignmentNames(CivilDocument civilDocument = null, Database db = null)
        {
            // Unlike NonVolumeSurfaceNames, this method replaces a null civilDocument with
            // Active.CivilDocument up front. A single query line then serves both the given and
            // the active document.
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Every alignment in the document is listed by name. Duplicate names stay in the list,
            // and the result is sorted in place before it is returned.
            var retVal = civilDocument.GetAlignmentIds().OfType<Autodesk.Civil.DatabaseServices.Alignment>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList(); retVal.Sort(); return retVal;
        }
        public static List<string> ProfileNames(CivilDocument civilDocument = null, Database db = null)
        {
            // Profiles belong to alignments, so their names are gathered alignment by alignment
            // rather than from one id list for the whole document.
            List<string> profileNames = new List<string>();
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // The walk runs through the AutoCAD.UsingTransactionAbort helper on db. Every object
            // is opened ForRead and nothing is written.
            AutoCAD.UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId vAlignId in civilDocument.GetAlignmentIds())
                {
                    var mAlign = AutoCAD.GetDBObject(vAlignId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                    // Every profile of every alignment is listed. Profiles that share a name on
                    // different alignments each appear, once per profile.
                    foreach (ObjectId vProfId in mAlign.GetProfileIds())
                    {
                        var mProf = AutoCAD.GetDBObject(vProfId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile;
                        profileNames.Add(mProf.Name);
                    }
                }
            });
            // The list holds plain strings, so it can be sorted after the transaction has ended
            // without touching any opened object.
            profileNames.Sort();
            return profileNames;
        }
        public static List<string> ProfileViewNames(CivilDocument civilDocument = null, Database db = null)
        {
            // Built the same way as ProfileNames, but from each alignment's GetProfileViewIds
            // instead of its profiles.
            List<string> profileViewNames = new List<string>();
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            AutoCAD.UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId vAlignId in civilDocument.GetAlignmentIds())
                {
                    var mAlign = AutoCAD.GetDBObject(vAlignId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                    // Profile views with the same name under different alignments are all kept.
                    // The list is sorted once, after the whole walk.
                    foreach (ObjectId vProfViewId in mAlign.GetProfileViewIds())
                    {
                        var mProfView = AutoCAD.GetDBObject(vProfViewId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileView;
                        profileViewNames.Add(mProfView.Name);
                    }
                }
            });
            profileViewNames.Sort();
            return profileViewNames;
        }
        public static List<string> SiteNames(CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            List<string> retVal;
            // A given document wins. Otherwise Active.SiteIds supplies the active document's
            // sites. Both branches open the sites with a transaction from db, and duplicate names
            // are kept.
            if (civilDocument != null) retVal = civilDocument.GetSiteIds().OfType<Autodesk.Civil.DatabaseServices.Site>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
            else retVal = Active.SiteIds.OfType<Autodesk.Civil.DatabaseServices.Site>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
            // Sorted in place with the default culture-sensitive comparer, like the other name
            // lists.
            retVal.Sort(); return retVal;
        }

        #endregion

        /* Get Civil3D Objects of Type
         * ***************************/
        #region Get Civil3D Objects of Type

        public static List<ISurface> Surfaces(bool includeXrefs = false, CivilDocument civilDocument = null, Database db = null)
        {
            // Both defaults resolve to the active drawing here. SurfaceNames and SurfaceByName
            // pass their own, possibly null, arguments straight through, so they inherit this
            // fallback.
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Host surfaces come first. Each is wrapped in a PipeNetworkToolsCore.Objects.Surface
            // built from the opened Civil 3D surface object. The xref surfaces are added later,
            // and the final sort reorders everything.
            var retVal = new List<ISurface>(civilDocument.GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new Surface(s)));
            if (includeXrefs)
            {
                // The xref graph is built from db. Passing false to GetHostDwgXrefGraph asks for a
                // graph without ghost nodes.
                XrefGraph graph = db.GetHostDwgXrefGraph(false);
                if (graph.NumNodes > 0)
                {
                    // Every node of the graph is visited, the host included, and for each node
                    // every outgoing edge, that is, each drawing it references directly. A drawing
                    // reached through more than one edge adds its surfaces once per edge. Example:
                    // the host references A and B, and B also references A. A's surfaces are then
                    // added twice.
                    for (int i = 0; i < graph.NumNodes; i++)
                    {
                        XrefGraphNode xg = graph.GetXrefNode(i);
                        for (int j = 0; j < xg.NumOut; j++)
                        {
                             // Nodes whose Database is null are skipped, because without a
                             // database there is no CivilDocument to read surfaces from.
                             var node = xg.Out(j) as XrefGraphNode; if (node.Database == null) continue;
                            // Each loaded xref database is mapped to its own CivilDocument through
                            // CivilDocument.GetCivilDocument. Its surfaces are then wrapped the
                            // same way as the host's, and the transaction for them is started on
                            // the host db.
                            foreach (var surface in Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(node.Database).GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new Surface(s)))
                            { retVal.Add(surface as ISurface); }
                        }
                    }
                }
            }
            // Sorting the wrappers depends on the comparison that the ISurface objects provide. If
            // the elements offer none, List.Sort throws InvalidOperationException. With equal sort
            // keys, the order among duplicates is not fixed, because List.Sort is not stable.
            retVal.Sort(); return retVal;
        }
        /// <summary>
        /// Searches only the host document's surfaces; xref surfaces are never checked by id.
        /// </summary>
        public static ISurface SurfaceById(ObjectId surfId, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            // First throws InvalidOperationException when no surface in the document has this id,
            // for example when surfId belongs to an xref or to another drawing.
            return civilDocument.GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.ObjectId == surfId).Select(s => new Surface(s)).First();
        }
        /// <summary>
        /// Looks a surface up by name in the sorted list from Surfaces. When several surfaces share
        /// the name, the first in sorted order is returned, and which one that is depends on how
        /// ISurface compares. A call with only a name binds to the other overload, which has no
        /// includeXrefs flag.
        /// </summary>
        public static ISurface SurfaceByName(string surfaceName, bool includeXrefs, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            var surfaceXrefs = Surfaces(includeXrefs, civilDocument, db).Where(s => s.Name == surfaceName);
            // FirstOrDefault returns null when no surface has the name, so callers have to check
            // for null before using the result.
            return surfaceXrefs.FirstOrDefault();
        }
        /// <summary>
        /// Builds the wrapper from the ObjectId of the host alignment whose id equals the one
        /// given. The Surface wrappers in Surfaces, by contrast, are built from the opened object.
        /// </summary>
        public static IAlignment AlignmentById(ObjectId surfId, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            // First throws InvalidOperationException when the document has no alignment with this
            // id.
            return civilDocument.GetAlignmentIds().OfType<Autodesk.Civil.DatabaseServices.Alignment>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.ObjectId == surfId).Select(s => new PipeNetworkToolsCore.Objects.Alignment(s.ObjectId)).First();
        }
        public static IAlignment AlignmentByName(string surfaceName, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database;
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Scans the wrappers from Alignments and returns the first whose Name matches exactly
            // and case-sensitively, or null. That list is unsorted, so with duplicate names the
            // first in the document's alignment id order wins.
            var retVal = Alignments(civilDocument, db).Where(s => s.Name == surfaceName); return retVal.FirstOrDefault();
        }
        /// <summary>
        /// RET_VAL(TYP.ST(Autodesk.Civil..DatabaseServices.Alignment) DESC(A list containing all of the Autodesk Civil 3D alignment objects in the drawing) FL(0||1))
        /// </summary>
        /// <returns></returns>
        public static List<IAlignment> Alignments(CivilDocument civilDocument = null, Database db = null)
        {
            List<IAlignment> alignmentIds = new List<IAlignment>();
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Wrappers are built from the ids in document order. Unlike most list methods here,
            // the result is not sorted and duplicate names are kept.
            return civilDocument.GetAlignmentIds().OfType<Autodesk.Civil.DatabaseServices.Alignment>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetworkToolsCore.Objects.Alignment(s.ObjectId)).ToList<IAlignment>();
        }
        public static List<IProfileView> ProfileViews(CivilDocument civilDocument = null, Database db = null)
        {
            List<IProfileView> profileViewIds = new List<IProfileView>();
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // The alignments are collected with ToList before the loop. Each alignment's profile
            // view ids are then opened and wrapped, with a new transaction started for every
            // alignment.
            foreach (var mAlignId in civilDocument.GetAlignmentIds().OfType<Autodesk.Civil.DatabaseServices.Alignment>(db.TransactionManager.StartOpenCloseTransaction()).ToList())
            {
                profileViewIds.AddRange(mAlignId.GetProfileViewIds().OfType<Autodesk.Civil.DatabaseServices.ProfileView>(db.TransactionManager.StartOpenCloseTransaction()).Select(p => new PipeNetworkToolsCore.Objects.ProfileView(p.ObjectId)).ToList<IProfileView>());
            }
            // The result keeps alignment order, and within each alignment the profile view order,
            // and it is not sorted.
            return profileViewIds;
        }
        #endregion

        /* Get Civil 3D Object Id by Name
         * ******************************/
        #region Get Civil 3D Object Id by Name
        public static ObjectId ProfileIdByName(string profileName, CivilDocument civilDocument = null, Database db = null)
        {
            // retVal starts as ObjectId.Null, which serves both as the not-found result and as the
            // signal that ends the outer loop below.
            ObjectId retVal = ObjectId.Null; if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            AutoCAD.UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId vAlignId in civilDocument.GetAlignmentIds())
                {
                    var mAlign = (AutoCAD.GetDBObject(vAlignId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment);
                    foreach (ObjectId vProfId in mAlign.GetProfileIds())
                    {
                        // The name test is exact and case-sensitive. The first match wins, taken
                        // in alignment order and then in profile order within the alignment.
                        if ((AutoCAD.GetDBObject(vProfId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile).Name == profileName) { retVal = vProfId; break; }
                    }
                    // break leaves only the profile loop. This check also stops the alignment loop
                    // once an id was found, so a same-named profile on a later alignment cannot
                    // overwrite it.
                    if (retVal != ObjectId.Null) break;
                }
            });
            // ObjectId.Null means that no profile on any alignment has the name.
            return retVal;
        }
        public static ObjectId ProfileViewIdByName(string profileViewName, CivilDocument civilDocument = null, Database db = null)
        {
            ObjectId retVal = ObjectId.Null; if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            AutoCAD.UsingTransactionAbort(db, tr =>
            {
                foreach (ObjectId vAlignId in civilDocument.GetAlignmentIds())
                {
                    var mAlign = (AutoCAD.GetDBObject(vAlignId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment);
                    foreach (ObjectId vProfViewId in mAlign.GetProfileViewIds())
                    {
                        // Same search as ProfileIdByName, but over each alignment's profile views.
                        // The first exact match wins, and the check after the inner loop stops the
                        // outer one.
                        if ((AutoCAD.GetDBObject(vProfViewId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileView).Name == profileViewName) { retVal = vProfViewId; break; }
                    }
                    if (retVal != ObjectId.Null) break;
                }
            });
            // ObjectId.Null means that no profile view has the name.
            return retVal;
        }
        public static ObjectId AlignmentIdByName(string alignmentName, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Every alignment with the name is collected, and with duplicates the first in
            // document order is returned. When none matches, autoRet is empty and indexing it
            // throws ArgumentOutOfRangeException. SiteIdByName, by contrast, returns
            // ObjectId.Null.
            var autoRet = civilDocument.GetAlignmentIds().OfType<Autodesk.Civil.DatabaseServices.Alignment>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == alignmentName).ToList();
            return autoRet[0].ObjectId;
        }
        public static ObjectId SiteIdByName(string siteName, CivilDocument civilDocument = null, Database db = null)
        {
            ObjectId retVal = ObjectId.Null;
            // A null, empty or whitespace-only name returns ObjectId.Null straight away, without
            // resolving the defaults or opening any site.
            if (!string.IsNullOrWhiteSpace(siteName))
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                var siteId = civilDocument.GetSiteIds().OfType<Autodesk.Civil.DatabaseServices.Site>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == siteName).ToList();
                // A name with no matching site also gives ObjectId.Null. With duplicate names, the
                // first site in id order is taken.
                if (siteId.Count > 0) retVal = siteId[0].ObjectId;
            }
            return retVal;
        }
        public static ObjectId SurfaceIdByName(string surfaceName, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Only host surfaces are searched. Indexing surfIds[0] throws
            // ArgumentOutOfRangeException when none has the name.
            var surfIds = civilDocument.GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == surfaceName).ToList();
            // The id is boxed into object and held as dynamic, and at return it is converted back
            // to ObjectId at run time.
            dynamic autoRet = ((object)surfIds[0].ObjectId);
            return autoRet;
        }
        public static ISurface SurfaceByName(string surfaceName, CivilDocument civilDocument = null, Database db = null)
        {
            if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
            // Looks in the host drawing first. Only when the host has no surface of that name are
            // xrefs searched.
            var surfaceIds = civilDocument.GetSurfaceIds().OfType<Autodesk.Civil.DatabaseServices.Surface>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == surfaceName).ToList();
            if (surfaceIds.Count == 0)
            {
                // The fallback calls Surfaces(true) with no document or database, so it always
                // searches the active drawing and its xrefs, even when other arguments were passed
                // to this method.
                var surfaceXrefs = Surfaces(true).Where(s => s.Name == surfaceName).ToList();
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // foreach casts each ISurface to the concrete Surface type to reach its
                    // ObjectId. Surfaces builds only Surface instances, so every element has that
                    // type.
                    foreach (Surface surface in surfaceXrefs)
                    {
                        // Each xref surface is reopened through a transaction on db, so that
                        // surfaceIds keeps holding Civil 3D surface objects, the same element type
                        // as the host query.
                        var surfXref = tr.GetObject(surface.ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                        surfaceIds.Add(surfXref);
                    }
                    // The transaction only read objects, so it is aborted rather than committed.
                    tr.Abort();
                }
            }
            // Only the first match is used. If neither the host nor any xref has the name,
            // surfaceIds is still empty and indexing it throws ArgumentOutOfRangeException.
            return new Surface(surfaceIds[0].ObjectId);
        }

        public static ObjectId CreateFeatureLine(Point3dCollection points, CivilDocument civilDocument = null, Database db = null)
        {
            ObjectId retVal = ObjectId.Null;
            // Makes a feature line from a temporary 3D polyline, then removes the polyline. Both
            // steps run in one committing transaction on the active drawing's database, so the new
            // feature line and the removal are kept together.
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // AutoCAD.CreatePolyline3d returns the id of the temporary polyline, which is
                // opened here for reading so its length and id can be used.
                ObjectId plId = AutoCAD.CreatePolyline3d(points);
                Polyline3d pl = tr.GetObject(plId, OpenMode.ForRead) as Polyline3d;
                // A polyline of zero length, for example one whose points all coincide, is not
                // converted, and retVal stays ObjectId.Null.
                if (pl.Length > 0)
                {
                    // FeatureLine.Create takes the polyline's id as its source, so it has to run
                    // before the polyline is removed in the next step.
                    retVal = Autodesk.Civil.DatabaseServices.FeatureLine.Create("", pl.ObjectId);
                }
                // The polyline is removed whether or not a feature line was made, so the temporary
                // entity does not stay in the drawing.
                AutoCAD.RemoveEntityFromDrawing(pl, pl.Database);
            });
            return retVal;
        }

        public static ObjectId CreateFeatureLine(Point3dCollection points, ObjectId siteId, CivilDocument civilDocument = null, Database db = null)
        {
            ObjectId retVal = ObjectId.Null;
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // This overload builds a 2D Polyline through AutoCAD.CreatePolyline and passes
                // siteId so the feature line is created in that site. It has no length check, so
                // Create is called for any input.
                ObjectId plId = AutoCAD.CreatePolyline(points);
                Polyline pl = tr.GetObject(plId, OpenMode.ForRead) as Polyline;
                retVal = Autodesk.Civil.DatabaseServices.FeatureLine.Create("", pl.ObjectId, siteId);
                // As in the other overload, the source polyline is removed only after Create has
                // read it.
                AutoCAD.RemoveEntityFromDrawing(pl, pl.Database);
            });
            return retVal;
        }
        #endregion

        /// <summary>
        /// Returns a list of all Civil 3D pipe network objects in the current drawing and, optionally, all XREFs attached
        /// </summary>
        /// <param name="civilDocument">Specifies the Civil 3D document of interest, or the current document if no value is provided.</param>
        /// <param name="db">Specifies the database of interest, or the current drawing if not provided</param>
        public static List<IPipeNetwork> PipeNetworks(bool includeXrefs, CivilDocument civilDocument = null, Database db = null)
        {
            /* If no database was provided, get the database of the current drawing.
             * */
            if (db == null) db = AutoCAD.Active.Database;
            /* If no Civil3D Document was provided, get the Civil3D Document of the current drawing.
             * */
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            /* Add the pipe networks in the current drawing to the returned value */
            List<IPipeNetwork> retVal = new List<IPipeNetwork>(civilDocument.GetPipeNetworkIds().OfType<Autodesk.Civil.DatabaseServices.Network>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetwork(s.ObjectId)));
            /* If they asked for Xref pipe networks, too.... */
            if(includeXrefs)
            {
                // The xref walk matches the one in Surfaces. A drawing referenced from several
                // nodes adds its networks once per reference, and nodes without a loaded Database
                // are skipped.
                XrefGraph graph = db.GetHostDwgXrefGraph(false);
                if (graph.NumNodes > 0)
                {
                    for (int i = 0; i < graph.NumNodes; i++)
                    {
                        XrefGraphNode xg = graph.GetXrefNode(i);
                        for (int j = 0; j < xg.NumOut; j++)
                        {
                            var node = xg.Out(j) as XrefGraphNode; if (node.Database == null) continue;
                            // Gravity networks come from GetPipeNetworkIds and are wrapped as
                            // PipeNetwork by ObjectId. The transactions for them are started on
                            // the host db, even for xref databases.
                            foreach (var pipeNetwork in Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(node.Database).GetPipeNetworkIds().OfType<Autodesk.Civil.DatabaseServices.Network>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetwork(s.ObjectId)))
                            { retVal.Add(pipeNetwork as IPipeNetwork); }
                        }
                    }
                }
            }
            // Sorting relies on the comparison that the IPipeNetwork items provide, as in
            // Surfaces.
            retVal.Sort(); return retVal;
        }

        /// <summary>
        /// Returns a list of all Civil 3D pressure pipe network objects in the current drawing and, optionally, all XREFs attached
        /// </summary>
        /// <param name="civilDocument">Specifies the Civil 3D document of interest, or the current document if no value is provided.</param>
        /// <param name="db">Specifies the database of interest, or the current drawing if not provided</param>
        public static List<IPipeNetwork> PressureNetworks(bool includeXrefs, CivilDocument civilDocument = null, Database db = null)
        {
            /* If no database was provided, get the database of the current drawing.
             * */
            if (db == null) db = AutoCAD.Active.Database;
            /* If no Civil3D Document was provided, get the Civil3D Document of the current drawing.
             * */
            if (civilDocument == null) civilDocument = Active.CivilDocument;
            /* Add the pressure networks in the current drawing to the returned value */
            List<IPipeNetwork> retVal = new List<IPipeNetwork>(civilDocument.GetPressurePipeNetworkIds().OfType<Autodesk.Civil.DatabaseServices.PressurePipeNetwork>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetwork(s.ObjectId)));
            /* If they asked for Xref pressure networks, too.... */
            if (includeXrefs)
            {
                // Same xref walk as PipeNetworks, reading GetPressurePipeNetworkIds in the host
                // and in each loaded xref.
                XrefGraph graph = db.GetHostDwgXrefGraph(false);
                if (graph.NumNodes > 0)
                {
                    for (int i = 0; i < graph.NumNodes; i++)
                    {
                        XrefGraphNode xg = graph.GetXrefNode(i);
                        for (int j = 0; j < xg.NumOut; j++)
                        {
                            var node = xg.Out(j) as XrefGraphNode; if (node.Database == null) continue;
                            // Pressure networks are wrapped in the same PipeNetwork class as
                            // gravity networks, so both methods return lists of the same element
                            // type.
                            foreach (var pipeNetwork in Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(node.Database).GetPressurePipeNetworkIds().OfType<Autodesk.Civil.DatabaseServices.PressurePipeNetwork>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetwork(s.ObjectId)))
                            { retVal.Add(pipeNetwork as IPipeNetwork); }
                        }
                    }
                }
            }
            // The combined host and xref list is sorted with the IPipeNetwork comparison before it
            // is returned.
            retVal.Sort(); return retVal;
        }
        /** ACTIVE DOCUMENT PROPERTIES
        * **************************/
        public static class Active
        {
            /// <summary>
            /// Each accessor reads CivilApplication.ActiveDocument again on every call. After the
            /// active drawing changes, a new call reflects the new drawing, while values taken
            /// earlier still belong to the old one.
            /// </summary>
            public static CivilDocument CivilDocument { get { return CivilApplication.ActiveDocument; } }
            /// <summary>
            /// These id shortcuts are used by NonVolumeSurfaceNames and SiteNames when no document
            /// is passed. Each access calls into the active document again.
            /// </summary>
            public static ObjectIdCollection SurfaceIds { get { return Active.CivilDocument.GetSurfaceIds(); } }
            public static ObjectIdCollection AlignmentIds { get { return Active.CivilDocument.GetAlignmentIds(); } }
            public static ObjectIdCollection SiteIds { get { return Active.CivilDocument.GetSiteIds(); } }
            public static class Styles
            {

                /// <summary>
                /// StylesRoot is resolved from the active document on every access. The style
                /// collection properties below all go through it, so they always read the current
                /// drawing.
                /// </summary>
                public static StylesRoot StylesRoot { get { return Civil3D.Active.CivilDocument.Styles; } }

                public static SurfaceStyleCollection SurfaceStyles
                {
                    get { return StylesRoot.SurfaceStyles; }
                }
                public static AlignmentStyleCollection AlignmentStyles
                {
                    get { return StylesRoot.AlignmentStyles; }
                }
                public static ProfileStyleCollection ProfileStyles
                {
                    get { return StylesRoot.ProfileStyles; }
                }
                public static SectionStyleCollection SectionStyles
                {
                    get { return StylesRoot.SectionStyles; }
                }
                public static FeatureLineStyleCollection FeatureLineStyles
                {
                    get { return StylesRoot.FeatureLineStyles; }
                }
                public static MarkerStyleCollection MarkerStyles
                {
                    get { return StylesRoot.MarkerStyles; }
                }
                public static class LabelStyles
                {
                    /// <summary>
                    /// LabelStylesRoot reads Styles.LabelStyles of the active document directly
                    /// rather than through StylesRoot. Both paths start from the same active
                    /// document.
                    /// </summary>
                    public static LabelStylesRoot LabelStylesRoot { get { return Civil3D.Active.CivilDocument.Styles.LabelStyles; } }
                    public static class SurfaceLabelStyles
                    {
                        /// <summary>
                        /// Each surface label style accessor walks the whole chain down from
                        /// Civil3D.Active, so nothing is cached between calls.
                        /// </summary>
                        public static LabelStyleCollection ContourLabelStyles { get { return Civil3D.Active.Styles.LabelStyles.LabelStylesRoot.SurfaceLabelStyles.ContourLabelStyles; } }
                        public static LabelStyleCollection SlopeLabelStyles { get { return Civil3D.Active.Styles.LabelStyles.LabelStylesRoot.SurfaceLabelStyles.SlopeLabelStyles; } }
                        public static LabelStyleCollection SpotElevationLabelStyles { get { return Civil3D.Active.Styles.LabelStyles.LabelStylesRoot.SurfaceLabelStyles.SpotElevationLabelStyles; } }
                    }
                }
            }
        }

        public static class LabelStyles
        {
            public static List<string> SurfaceLabelStyleContourNames(CivilDocument civilDocument = null, Database db = null)
            {
                // Contour label styles can have child styles, so the names of the whole tree are
                // gathered, not just the top level.
                List<string> retVal = new List<string>();
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // Iterating the contour style collection yields ObjectIds, which are opened
                    // one at a time in this transaction.
                    foreach (ObjectId objId in civilDocument.Styles.LabelStyles.SurfaceLabelStyles.ContourLabelStyles)
                    {
                        var labelStyle = tr.GetObject(objId, OpenMode.ForRead) as LabelStyle;
                        retVal.Add(labelStyle.Name);

                        // Only styles that have children recurse. ChildContourNames walks the tree
                        // depth first, reusing this same transaction.
                        if (labelStyle.ChildrenCount > 0)
                        {
                            // call recursive method to find all IDs
                            retVal.AddRange(ChildContourNames(tr, labelStyle));
                        }
                    }
                }
                // The final sort mixes parent and child names alphabetically, so the list no
                // longer shows which style is a child of which. Example: top-level B with child A,
                // plus top-level C, gives A, B, C.
                retVal.Sort();
                return retVal;
            }

            private static List<string> ChildContourNames(Transaction tr, LabelStyle parentStyle)
            {
                // Gathers the names of every descendant of parentStyle, opening each child with
                // the caller's transaction.
                List<string> retVal = new List<string>();
                for (int i = 0; i < parentStyle.ChildrenCount; i++)
                {
                    // parentStyle[i] is the id of the i-th direct child, and ChildrenCount bounds
                    // the index. A style with no children returns an empty list without recursing.
                    var labelStyle = tr.GetObject(parentStyle[i], OpenMode.ForRead) as LabelStyle;
                    retVal.Add(labelStyle.Name);
                    if (labelStyle.ChildrenCount > 0)
                    {
                        // call recursive method to find all IDs
                        retVal.AddRange(ChildContourNames(tr, labelStyle));
                    }
                }
                // Each level sorts its own list before returning. The top-level method sorts
                // again, so only that outermost sort decides the final order.
                retVal.Sort();
                return retVal;
            }

            public static List<string> SurfaceLabelStyleSpotNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Spot elevation styles are read at top level only. Unlike contour styles, child
                // styles are not listed.
                var retVal = civilDocument.Styles.LabelStyles.SurfaceLabelStyles.SpotElevationLabelStyles.OfType<LabelStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort();
                return retVal;
            }
            public static List<string> SurfaceLabelStyleSlopeNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Slope styles are likewise read at top level only, then sorted.
                var retVal = civilDocument.Styles.LabelStyles.SurfaceLabelStyles.SlopeLabelStyles.OfType<LabelStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }
            public static ObjectId SurfaceLabelStyleContourId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // The opened LabelStyle objects are kept in allLabels in traversal order: each
                // top-level style, followed by all of its descendants from ChildContourIds.
                List<LabelStyle> allLabels = new List<LabelStyle>();
                using (var tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach (ObjectId objId in civilDocument.Styles.LabelStyles.SurfaceLabelStyles.ContourLabelStyles)
                    {
                        var labelStyle = tr.GetObject(objId, OpenMode.ForRead) as LabelStyle;
                        allLabels.Add(labelStyle);

                        // The descendant ids are reopened in the same transaction to get
                        // LabelStyle objects that can be matched by name.
                        if (labelStyle.ChildrenCount > 0)
                        {
                            // call recursive method to find all IDs
                            foreach (ObjectId x in ChildContourIds(tr, labelStyle))
                                allLabels.Add(tr.GetObject(x, OpenMode.ForRead) as LabelStyle);
                        }
                    }
                }

                // The first style in traversal order with the exact name wins. Example: top-level
                // A has a child named Y, and a top-level style Y comes after A. The child under A
                // is returned.
                var retVal = allLabels.Where(s => s.Name == styleName).ToList();
                if (retVal.Count > 0) return retVal[0].ObjectId;
                // ObjectId.Null means that no style anywhere in the contour tree has the name.
                return ObjectId.Null;
            }
            private static ObjectIdCollection ChildContourIds(Transaction tr, LabelStyle parentStyle)
            {
                // Collects descendant ids depth first in pre-order: a child, then that child's own
                // descendants, then the next child. Unlike ChildContourNames it sorts nothing,
                // which keeps the order that SurfaceLabelStyleContourId relies on.
                var retVal = new ObjectIdCollection();
                for (int i = 0; i < parentStyle.ChildrenCount; i++)
                {
                    var labelStyle = tr.GetObject(parentStyle[i], OpenMode.ForRead) as LabelStyle;
                    retVal.Add(labelStyle.ObjectId);
                    if (labelStyle.ChildrenCount > 0)
                    {
                        // call recursive method to find all IDs
                        foreach (ObjectId x in ChildContourIds(tr, labelStyle))
                            retVal.Add(x);
                    }
                }
                return retVal;
            }

            public static ObjectId SurfaceLabelStyleSpotId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Only top-level spot elevation styles are matched. The first exact match is
                // returned, or ObjectId.Null when none matches.
                var labelStyles = civilDocument.Styles.LabelStyles.SurfaceLabelStyles.SpotElevationLabelStyles.OfType<LabelStyle>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == styleName).ToList();
                if (labelStyles.Count > 0) return labelStyles[0].ObjectId;
                return ObjectId.Null;
            }
            public static ObjectId SurfaceLabelStyleSlopeId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Only top-level slope styles are matched, with the same first-match or
                // ObjectId.Null rule as the spot lookup.
                var labelStyles = civilDocument.Styles.LabelStyles.SurfaceLabelStyles.SlopeLabelStyles.OfType<LabelStyle>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == styleName).ToList();
                if (labelStyles.Count > 0) return labelStyles[0].ObjectId;
                return ObjectId.Null;
            }

            public static class LabelSetStyles
            {
                public static ObjectIdCollection ProfileLabelSetStyles(CivilDocument civilDocument = null)
                {
                    if (civilDocument == null) civilDocument = Active.CivilDocument;
                    ObjectIdCollection objIds = new ObjectIdCollection();
                    // Each profile label set style id is copied into a new ObjectIdCollection.
                    // Adding to or removing from the result therefore leaves the style collection
                    // unchanged.
                    foreach (ObjectId objId in civilDocument.Styles.LabelSetStyles.ProfileLabelSetStyles)
                    {
                        objIds.Add(objId);
                    }
                    return objIds;
                }
            }
        }
        public static class Profile
        {
            public static ObjectId TraceProfile(ObjectId profileId, ObjectId profileViewId, double startStation, double endStation)
            {
                ObjectId retVal = ObjectId.Null;
                // Traces the profile between two stations as a polyline in the profile view's
                // drawing coordinates. It adds end points at the exact stations and the profile's
                // PVIs in between, all inside a committing transaction on the profile's database.
                AutoCAD.UsingTransactionCommit(profileId.Database, tr =>
                {
                    /* Get the profile and profile view from their object IDs. */
                    var profObj = tr.GetObject(profileId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile;
                    var profViewObj = tr.GetObject(profileViewId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileView;

                    /* Get the indices of the PVIs defining the start and end stations of the trace. */
                    int startIndex = 0, endIndex = profObj.PVIs.Count - 1;
                    // startIndex stays 0 when no PVI lies past startStation, and endIndex stays at
                    // the last PVI when none lies past endStation.
                    bool startFound = false, endFound = false;
                    // Both indices depend on the PVIs being in ascending station order. Each one
                    // is set only once, at the first PVI past its station.
                    for (int i = 0; i < profObj.PVIs.Count; i++)
                    {
                        // startIndex is the PVI just before the first one strictly past
                        // startStation. For the PVIs at 0, 100, 200 and 300 with startStation 50,
                        // the first PVI past it is at index 1, so startIndex is 0. If the very
                        // first PVI is already past startStation, startIndex becomes -1.
                        if ((profObj.PVIs[i].Station > startStation) & !startFound) { startIndex = i - 1; startFound = true; }
                        // endIndex is the first PVI strictly past endStation. For the PVIs at 0,
                        // 100, 200 and 300 with endStation 250, it is 3. If no PVI lies past
                        // endStation, endIndex stays at the last PVI.
                        if ((profObj.PVIs[i].Station > endStation) & !endFound) { endIndex = i; endFound = true; }
                    }

                    /* Get the points along the profile */
                    Point3dCollection profPolyPoints = new Point3dCollection();
                    // NaN marks a coordinate that could not be computed, and the checks below test
                    // for NaN rather than a return value.
                    double x1 = double.NaN, y1 = double.NaN, x2 = double.NaN, y2 = double.NaN;
                    // The two PVIs of the start segment are converted only to check that the
                    // segment maps into the view; their coordinates are not added. Any exception
                    // from these calls is caught and leaves the NaN values, which skips the start
                    // point.
                    try
                    {
                        profViewObj.FindXYAtStationAndElevation(profObj.PVIs[startIndex].Station, profObj.PVIs[startIndex].Elevation, ref x1, ref y1);
                        profViewObj.FindXYAtStationAndElevation(profObj.PVIs[startIndex + 1].Station, profObj.PVIs[startIndex + 1].Elevation, ref x2, ref y2);
                    }
                    catch (System.Exception) { }
                    // The start point is added only when both PVIs of the start segment mapped
                    // into the view. It uses startStation and the elevation the profile reports
                    // there. In the example this is the point for station 50 at ElevationAt(50).
                    if (!double.IsNaN(x1) && !double.IsNaN(y1) && !double.IsNaN(x2) && !double.IsNaN(y2))
                    {
                        double xx2 = double.NaN, yy2 = double.NaN;
                        // This call is outside the try block, so an exception here leaves the
                        // transaction delegate.
                        profViewObj.FindXYAtStationAndElevation(startStation, profObj.ElevationAt(startStation), ref xx2, ref yy2);
                        profPolyPoints.Add(new Autodesk.AutoCAD.Geometry.Point3d(xx2, yy2, 0));
                    }

                    // Interior PVIs run from startIndex + 1 to endIndex - 1. In the example,
                    // startIndex 0 and endIndex 3 give the PVIs at 100 and 200. A PVI that fails
                    // to map is skipped rather than ending the trace.
                    for (int i = startIndex + 1; i < endIndex; i++)
                    {
                        x1 = double.NaN; y1 = double.NaN;
                        try { profViewObj.FindXYAtStationAndElevation(profObj.PVIs[i].Station, profObj.PVIs[i].Elevation, ref x1, ref y1); }
                        catch (System.Exception) { }
                        /* If the data is valid, add the point to the polyline */
                        if (!double.IsNaN(x1) && !double.IsNaN(y1))
                        { profPolyPoints.Add(new Autodesk.AutoCAD.Geometry.Point3d(x1, y1, 0)); }
                    }
                    // The coordinates are reset to NaN so that values left over from the start
                    // check cannot pass the end check.
                    x1 = double.NaN; y1 = double.NaN; x2 = double.NaN; y2 = double.NaN;
                    try
                    {
                        // endIndex - 1 and endIndex bound the end segment; with endIndex 3 in the
                        // example, that is the PVIs at 200 and 300.
                        profViewObj.FindXYAtStationAndElevation(profObj.PVIs[endIndex - 1].Station, profObj.PVIs[endIndex - 1].Elevation, ref x1, ref y1);
                        profViewObj.FindXYAtStationAndElevation(profObj.PVIs[endIndex].Station, profObj.PVIs[endIndex].Elevation, ref x2, ref y2);
                    }
                    catch (System.Exception) { }
                    if (!double.IsNaN(x1) && !double.IsNaN(y1) && !double.IsNaN(x2) && !double.IsNaN(y2))
                    {
                        double xx2 = double.NaN, yy2 = double.NaN;
                        // When the end segment maps into the view, a point at endStation with
                        // ElevationAt(endStation) closes the trace. The example then yields points
                        // for stations 50, 100, 200 and 250.
                        profViewObj.FindXYAtStationAndElevation(endStation, profObj.ElevationAt(endStation), ref xx2, ref yy2);
                        profPolyPoints.Add(new Autodesk.AutoCAD.Geometry.Point3d(xx2, yy2, 0));
                    }
                    // Every collected point has Z 0, so the polyline lies flat in the view's
                    // drawing plane. It is created inside the committing transaction, so it is
                    // kept.
                    retVal = AutoCAD.CreatePolyline(profPolyPoints);
                });
                return retVal;
            }

            public static string GetName(ObjectId profileId)
            {
                string retVal = "";
                // The profile id's own database is used, so this method needs no db parameter.
                AutoCAD.UsingTransactionAbort(profileId.Database, tr =>
                {
                    var a = tr.GetObject(profileId, OpenMode.ForRead);
                    var p = a as Autodesk.Civil.DatabaseServices.Profile;
                    // When the object is not a Profile, retVal keeps its initial value, the same
                    // result a caller gets for a profile it cannot read.
                    if (p != null) retVal = p.Name;
                });
                return retVal;
            }

            public static bool DoesProfileNameExist(string nameToCheck, out int duplicates, CivilDocument civilDocument = null, Database db = null)
            {
                bool retVal = false;
                // duplicates is assigned before any work, because an out parameter must be set on
                // every path out of the method.
                duplicates = 0;

                if (civilDocument == null) civilDocument = Active.CivilDocument;
                if (db == null) db = AutoCAD.Active.Database;

                /* Get the profile Ids for all alignments in the drawing. */
                foreach (ObjectId vAlignId in civilDocument.GetAlignmentIds())
                {
                    // Objects are opened through AutoCAD.GetDBObject with db. This method wraps
                    // the walk in no transaction helper of its own.
                    var mAlign = (AutoCAD.GetDBObject(vAlignId, OpenMode.ForRead, db) as Autodesk.Civil.DatabaseServices.Alignment);
                    foreach (ObjectId vProfId in mAlign.GetProfileIds())
                    {
                        // StartsWith is a case-sensitive prefix test that uses the current
                        // culture. Checking Existing counts Existing, Existing 2 and Existing
                        // Ground, so duplicates is 3, but it does not count existing.
                        if ((AutoCAD.GetDBObject(vProfId, OpenMode.ForRead, db) as Autodesk.Civil.DatabaseServices.Profile).Name.StartsWith(nameToCheck))
                        {
                            duplicates++;
                        }
                    }
                }

                /* If any names match, then return true, else return false */
                if (duplicates > 0) retVal = true;

                // The result is true exactly when at least one profile name had the prefix, and
                // duplicates holds how many did.
                return retVal;
            }
        }
        public static class ProfileView
        {
            public static ObjectIdCollection GetProfileViews(Point3d point, Autodesk.AutoCAD.ApplicationServices.Document doc = null)
            {
                ObjectIdCollection retVal = new ObjectIdCollection();
                // Finds every profile view whose area contains the point. With no document, the
                // active one supplies both the database and the Editor used for the selection.
                if (doc == null) { doc = AutoCAD.Active.Document; }
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // The DXF start filter selects entities by class name, so SelectAll returns only
                // profile view entities from the whole drawing, without a user pick.
                TypedValue[] filterList = { new TypedValue((int)DxfCode.Start, "AECC_PROFILE_VIEW") };
                SelectionFilter filter = new SelectionFilter(filterList);
                PromptSelectionResult psr = ed.SelectAll(filter);
                // Any selection status other than OK leaves the result empty.
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet ss = psr.Value;
                    AutoCAD.UsingTransactionAbort(db, tr =>
                    {
                    /* For each of the selected entities.... */
                    foreach (ObjectId id in new ObjectIdCollection(ss.GetObjectIds()))
                        {
                        /* Get the entity from the transaction. */
                        if (tr.GetObject(id, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Entity ent)
                            {
                                // The type test is exact, so an object whose type derives from
                                // ProfileView would be skipped.
                                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.ProfileView))
                                {
                                    Autodesk.Civil.DatabaseServices.ProfileView profView = ent as Autodesk.Civil.DatabaseServices.ProfileView;
                                /* If it's a profile view, get the extents, and check for the point being within it. */
                                double sta = 0; double elev = 0;
                                    // A true result from FindStationAndElevationAtXY counts as the
                                    // point lying within that view. The station and elevation it
                                    // finds are thrown away.
                                    if (profView.FindStationAndElevationAtXY(point.X, point.Y, ref sta, ref elev))
                                    {
                                        retVal.Add(id);
                                    }
                                }
                            }
                        }
                    });
                }
                // Ids keep selection order. When views overlap at the point, every one that
                // accepts it is returned.
                return retVal;
            }

            public static bool IsWithinView(Point3d point, ObjectId profViewId, out double station, out double elevation, Database db = null)
            {
                // Out parameters cannot be used inside a lambda, so the lambda writes these locals
                // and they are copied out afterwards. They start as NaN, so an id that is not a
                // ProfileView reports false with NaN outputs.
                double sta = double.NaN, elev = double.NaN;
                bool retVal = false;
                if (db == null) db = AutoCAD.Active.Database;
                AutoCAD.UsingTransactionAbort(db, tr =>
               {
                    /* Get the entity from the transaction. */
                    if (tr.GetObject(profViewId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Entity ent)
                   {
                        // The exact type match means an object of a type derived from ProfileView
                        // is treated as not a view and returns false.
                        if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.ProfileView))
                       {
                           Autodesk.Civil.DatabaseServices.ProfileView profView = ent as Autodesk.Civil.DatabaseServices.ProfileView;
                            /* If it's a profile view, get the extents, and check for the point being within it. */
                            retVal = profView.FindStationAndElevationAtXY(point.X, point.Y, ref sta, ref elev);
                       }
                   }
               });
                // When the point lies outside the view, the outputs hold whatever the call left in
                // sta and elev, so read them only when the result is true.
                station = sta;
                elevation = elev;

                return retVal;
            }
        }
        public static class Section
        {
            public static ObjectId TraceSection(ObjectId sectionId, ObjectId sectionViewid, double startOffset, double endOffset)
            {
                ObjectId retVal = ObjectId.Null;
                // Traces the section between two offsets as a polyline in section view
                // coordinates. The end points are interpolated in view space, inside a committing
                // transaction on the section's database.
                AutoCAD.UsingTransactionCommit(sectionId.Database, tr =>
                {
                    /* Get the section and section view from their object IDs. */
                    var sectionObj = tr.GetObject(sectionId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Section;
                    var sectionViewObj = tr.GetObject(sectionViewid, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SectionView;

                    /* Get the indices of the section points defining the start and end offsets of the trace. */
                    int startIndex = 0, endIndex = sectionObj.SectionPoints.Count - 1;
                    bool startFound = false, endFound = false;
                    for (int i = 0; i < sectionObj.SectionPoints.Count; i++)
                    {
                        // Uses the same index search as TraceProfile, with the X of each section
                        // point's Location as the offset. For points at offsets -20, -10, 0, 10
                        // and 20, with startOffset -15 and endOffset 15, startIndex is 0 and
                        // endIndex is 4.
                        if ((sectionObj.SectionPoints[i].Location.X > startOffset) & !startFound) { startIndex = i - 1; startFound = true; }
                        if ((sectionObj.SectionPoints[i].Location.X > endOffset) & !endFound) { endIndex = i; endFound = true; }
                    }

                    /* Get the points along the section */
                    Point3dCollection sectionPolyPoints = new Point3dCollection();

                    // The end points are not read from the section at the exact offset. They are
                    // interpolated linearly between the view points of the neighbouring section
                    // points. None of these calls is in a try block, so a failed lookup leaves the
                    // delegate with an exception.
                    double x1a = double.NaN, y1a= double.NaN, x1b= double.NaN, y1b = double.NaN;
                        sectionViewObj.FindXYAtOffsetAndElevation(sectionObj.SectionPoints[startIndex].Location.X, sectionObj.SectionPoints[startIndex].Location.Y, ref x1a, ref y1a);
                        sectionViewObj.FindXYAtOffsetAndElevation(sectionObj.SectionPoints[startIndex + 1].Location.X, sectionObj.SectionPoints[startIndex + 1].Location.Y, ref x1b, ref y1b);
                    // slope is in view units, the change in view y per view x across the start
                    // segment. If both view points share an x, this divides by zero and the start
                    // point's y becomes infinite or NaN.
                    double slope = (y1b - y1a) / (x1b - x1a);
                    double xx2 = double.NaN, yy2 = double.NaN;
                    // Elevation 0 is passed because only the x of startOffset is used; its y is
                    // replaced by the interpolation on the next line.
                    sectionViewObj.FindXYAtOffsetAndElevation(startOffset, 0, ref xx2, ref yy2);
                    // Example: view points (10, 20) and (20, 30) give slope 1. If startOffset maps
                    // to x 15, the start point's y is 20 + 5 × 1 = 25.
                    double yy3 = y1a + (xx2 - x1a) * slope;
                    Point3d p1 = new Autodesk.AutoCAD.Geometry.Point3d(xx2, yy3, 0);
                    double x2a = double.NaN, y2a = double.NaN, x2b= double.NaN, y2b = double.NaN;
                        sectionViewObj.FindXYAtOffsetAndElevation(sectionObj.SectionPoints[endIndex - 1].Location.X, sectionObj.SectionPoints[endIndex - 1].Location.Y, ref x2a, ref y2a);
                        sectionViewObj.FindXYAtOffsetAndElevation(sectionObj.SectionPoints[endIndex].Location.X, sectionObj.SectionPoints[endIndex].Location.Y, ref x2b, ref y2b);
                       // slope is reused for the end segment. Its start value is no longer needed,
                       // because p1 is already built.
                       slope = (y2b - y2a) / (x2b - x2a);
                       double xx3 = double.NaN, yy4 = double.NaN;
                    sectionViewObj.FindXYAtOffsetAndElevation(endOffset, 0, ref xx3, ref yy4);
                    // The end point is found the same way: x comes from endOffset, and y lies on
                    // the line through the view points of endIndex - 1 and endIndex.
                    double yy5 = y2a + (xx3 - x2a) * slope;
                    Point3d p2 = new Autodesk.AutoCAD.Geometry.Point3d(xx3, yy5, 0);                    
                        // p1 and p2 are always added, so the polyline starts and ends at the
                        // interpolated points even when no interior point lies between them.
                        sectionPolyPoints.Add(p1);
                    // Interior section points from startIndex + 1 to endIndex - 1 are added as
                    // they map, with no NaN check. With the example offsets these are -10, 0 and
                    // 10.
                    for (int i = startIndex + 1; i < endIndex; i++)
                    {
                        double x1z = double.NaN, y1z = double.NaN;
                        sectionViewObj.FindXYAtOffsetAndElevation(sectionObj.SectionPoints[i].Location.X, sectionObj.SectionPoints[i].Location.Y, ref x1z, ref y1z);
                        sectionPolyPoints.Add(new Autodesk.AutoCAD.Geometry.Point3d(x1z, y1z, 0));
                    }
                    
                    sectionPolyPoints.Add(p2);
                    // As in TraceProfile, the points have Z 0 and the polyline is created inside
                    // the committing transaction.
                    retVal = AutoCAD.CreatePolyline(sectionPolyPoints);
                });
                return retVal;
            }
            public static string GetName(ObjectId profileId)
            {
                string retVal = "";
                AutoCAD.UsingTransactionAbort(profileId.Database, tr =>
                {
                    var a = tr.GetObject(profileId, OpenMode.ForRead);
                    var p = a as Autodesk.Civil.DatabaseServices.Section;
                    // When the object is not a Section, retVal keeps its initial value, and the
                    // object is only read.
                    if (p != null) retVal = p.Name;
                });
                return retVal;
            }
        }
        public static class SectionView
        {
            public static ObjectIdCollection GetSectionViews(Point3d point, Autodesk.AutoCAD.ApplicationServices.Document doc = null)
            {
                ObjectIdCollection retVal = new ObjectIdCollection();
                if (doc == null) { doc = AutoCAD.Active.Document; }
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // Same approach as ProfileView.GetProfileViews: the class-name filter picks
                // section view entities, and each is tested with FindOffsetAndElevationAtXY.
                TypedValue[] filterList = { new TypedValue((int)DxfCode.Start, "AECC_GRAPH_SECTION_VIEW") };
                SelectionFilter filter = new SelectionFilter(filterList);
                PromptSelectionResult psr = ed.SelectAll(filter);
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet ss = psr.Value;
                    AutoCAD.UsingTransactionAbort(db, tr =>
                    {
                        /* For each of the selected entities.... */
                        foreach (ObjectId id in new ObjectIdCollection(ss.GetObjectIds()))
                        {
                            /* Get the entity from the transaction. */
                            if (tr.GetObject(id, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Entity ent)
                            {
                                // The type test is exact, so an object whose type derives from
                                // SectionView is skipped.
                                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.SectionView))
                                {
                                    Autodesk.Civil.DatabaseServices.SectionView profView = ent as Autodesk.Civil.DatabaseServices.SectionView;
                                    /* If it's a Section view, get the extents, and check for the point being within it. */
                                    double sta = 0; double elev = 0;
                                    // Only the true or false result decides membership. The offset
                                    // lands in sta and is then thrown away.
                                    if (profView.FindOffsetAndElevationAtXY(point.X, point.Y, ref sta, ref elev))
                                    {
                                        retVal.Add(id);
                                    }
                                }
                            }
                        }
                    });
                }
                return retVal;
            }

            public static bool IsWithinView(Point3d point, ObjectId profViewId, out double station, out double elevation, Database db = null)
            {
                // For section views, the station output receives an offset, not a station. The
                // lambda fills locals that are copied out afterwards, and an id that is not a
                // SectionView reports false with NaN outputs.
                double sta = double.NaN, elev = double.NaN;
                bool retVal = false;
                if (db == null) db = AutoCAD.Active.Database;
                AutoCAD.UsingTransactionAbort(db, tr =>
                {
                    /* Get the entity from the transaction. */
                    if (tr.GetObject(profViewId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Entity ent)
                    {
                        if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.SectionView))
                        {
                            Autodesk.Civil.DatabaseServices.SectionView profView = ent as Autodesk.Civil.DatabaseServices.SectionView;
                            /* If it's a section view, get the extents, and check for the point being within it. */
                            retVal = profView.FindOffsetAndElevationAtXY(point.X, point.Y, ref sta, ref elev);
                        }
                    }
                });
                // As in ProfileView.IsWithinView, the outputs are meaningful only when the result
                // is true.
                station = sta;
                elevation = elev;

                return retVal;
            }
        }

        public static class Styles
        {
            public static List<string> SurfaceStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Each surface style id is opened as a SurfaceStyle through a transaction on db,
                // and the names are sorted in place.
                var retVal = civilDocument.Styles.SurfaceStyles.OfType<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }
            public static ObjectId SurfaceStyleByName(string surfaceStyleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Styles are opened with a transaction on the active drawing's database.
                // ToList()[0] throws ArgumentOutOfRangeException when no surface style has the
                // name.
                return civilDocument.Styles.SurfaceStyles.OfType<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle>(AutoCAD.Active.Database.TransactionManager.StartOpenCloseTransaction()).ToList().Where(s => s.Name == surfaceStyleName).ToList()[0].ObjectId;
            }
            public static List<ISurfaceStyle> SurfaceStyles(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Each surface style is wrapped in
                // PipeNetworkToolsCore.Objects.Styles.SurfaceStyle by id. The sort relies on the
                // comparison that ISurfaceStyle items provide.
                var retVal = civilDocument.Styles.SurfaceStyles.OfType<Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => new PipeNetworkToolsCore.Objects.Styles.SurfaceStyle(s.ObjectId)).ToList<ISurfaceStyle>();
                retVal.Sort();
                return retVal;
            }


            public static List<string> AlignmentStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Alignment style names are read from the document's style collection and sorted
                // with the culture-sensitive default comparer.
                var retVal = civilDocument.Styles.AlignmentStyles.OfType<AlignmentStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort();
                return retVal;
            }
            public static List<string> ProfileStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                var retVal = civilDocument.Styles.ProfileStyles.OfType<ProfileStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }

            public static ObjectId ProfileStyleId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // The first profile style with the exact name is returned, or ObjectId.Null when
                // none matches.
                var profs = civilDocument.Styles.ProfileStyles.OfType<ProfileStyle>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == styleName).ToList();
                if (profs.Count >0) return profs[0].ObjectId;
                return ObjectId.Null;
            }

            public static List<string> SectionStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                var retVal = civilDocument.Styles.SectionStyles.OfType<SectionStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }
            public static ObjectId SectionStyleId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // The first section style with the exact name is returned, or ObjectId.Null when
                // none matches.
                var sections = civilDocument.Styles.SectionStyles.OfType<SectionStyle>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == styleName).ToList();
                if (sections.Count > 0) return sections[0].ObjectId;
                return ObjectId.Null;
            }

            public static List<string> FeatureLineStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                var retVal = civilDocument.Styles.FeatureLineStyles.OfType<FeatureLineStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }

            public static ObjectId FeatureLineStyleId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // Looks the style up through the collection's string indexer instead of scanning
                // and comparing names as the other id lookups do. What an unknown name yields is
                // decided by that indexer.
                return civilDocument.Styles.FeatureLineStyles[styleName];
            }

            public static List<string> MarkerStyleNames(CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                var retVal = civilDocument.Styles.MarkerStyles.OfType<MarkerStyle>(db.TransactionManager.StartOpenCloseTransaction()).Select(s => s.Name).ToList();
                retVal.Sort(); return retVal;
            }

            public static ObjectId MarkerStyleId(string styleName, CivilDocument civilDocument = null, Database db = null)
            {
                if (db == null) db = AutoCAD.Active.Database; if (civilDocument == null) civilDocument = Active.CivilDocument;
                // The first marker style with the exact name is returned, or ObjectId.Null when
                // none matches.
                var markers = civilDocument.Styles.MarkerStyles.OfType<MarkerStyle>(db.TransactionManager.StartOpenCloseTransaction()).Where(s => s.Name == styleName).ToList();
                if (markers.Count > 0) return markers[0].ObjectId;
                return ObjectId.Null;
            }
        }
        public static class Settings
        {
            public static class DrawingSettings
            {
                public static class Abbreviations
                {
                    /// <summary>
                    /// Returns the general-text abbreviation string used for right, read from the
                    /// drawing settings of the given or active document.
                    /// </summary>
                    public static string Right(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AbbreviationsSettings.GeneralText.Right; }
                    public static string Left(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AbbreviationsSettings.GeneralText.Left; }
                }

                public static class AmbientSettings
                {
                    /// <summary>
                    /// The flat accessors return precision settings as their integer Value,
                    /// unchanged.
                    /// </summary>
                    public static int CoordinatePrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Precision.Value; }
                    /// <summary>
                    /// Unit accessors in this flat list return the enum value's name via ToString.
                    /// The nested classes below return integer codes instead.
                    /// </summary>
                    public static string CoordinateUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Unit.Value.ToString(); }
                    public static int DistancePrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Precision.Value; }
                    public static string DistanceUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Unit.Value.ToString(); }
                    public static int ElevationPrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Precision.Value; }
                    public static string ElevationUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Unit.Value.ToString(); }
                    public static int AreaPrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Precision.Value; }
                    public static string AreaUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Unit.Value.ToString(); }
                    public static int GradeSlopePrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Precision.Value; }
                    /// <summary>
                    /// GradeSlopeUnits reports the GradeSlope Format setting as text, since this
                    /// group exposes a format rather than a unit.
                    /// </summary>
                    public static string GradeSlopeUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Format.Value.ToString(); }
                    public static int VolumePrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Precision.Value; }
                    public static string VolumeUnits(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Unit.Value.ToString(); }
                    public static int DimensionPrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Precision.Value; }
                    /// <summary>
                    /// Units reports the Dimension unit setting as text.
                    /// </summary>
                    public static string Units(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Unit.Value.ToString(); }
                    public static int UnitlessPrecision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Unitless.Precision.Value; }

                    /// <summary>
                    /// Each method maps one ambient angle setting to an integer code. Any value not
                    /// listed falls to the default branch.
                    /// </summary>
                    public static class Angle
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Angle.Precision.Value; }
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Codes: DegreesDecimalSeconds 0, DegreesDecimalMinutes 1,
                            // DegreesMinutesSeconds 2 and Gons 3. An unlisted format also yields
                            // 0, so a 0 alone does not tell DegreesDecimalSeconds from an unlisted
                            // value.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Angle.Format.Value)
                            {
                                case AngleFormatType.DegreesDecimalSeconds:
                                    return 0;
                                case AngleFormatType.DegreesDecimalMinutes:
                                    return 1;
                                case AngleFormatType.DegreesMinutesSeconds:
                                    return 2;
                                case AngleFormatType.Gons:
                                    return 3;
                                default:
                                    return 0;
                            }
                        }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Angle unit codes: Degrees 0, Gon 1 and Radians 2, with any other
                            // value also 0.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Angle.Unit.Value)
                            {
                                case AngleUnitType.Degrees:
                                    return 0;
                                case AngleUnitType.Gon:
                                    return 1;
                                case AngleUnitType.Radians:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Rounding codes are the same in every nested class: Drop 0, Round 1,
                            // RoundUp 2, and 0 for anything else.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Angle.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Sign codes are the same in every nested class: Negative 0, Positive
                            // 1, Unsigned 2, and 0 for anything else.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Angle.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Area
                    {
                        /// <summary>
                        /// Area precision is returned raw. The unit, rounding and sign below become
                        /// integer codes.
                        /// </summary>
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Area unit codes run 0 to 6 in alphabetical order of the listed
                            // units, from Acres to SquareYards. An unlisted unit shares 0 with
                            // Acres.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Unit.Value)
                            {
                                case AreaUnitType.Acres:
                                    return 0;
                                case AreaUnitType.Hectares:
                                    return 1;
                                case AreaUnitType.SquareCentimeters:
                                    return 2;
                                case AreaUnitType.SquareDecimeters:
                                    return 3;
                                case AreaUnitType.SquareFeet:
                                    return 4;
                                case AreaUnitType.SquareMeters:
                                    return 5;
                                case AreaUnitType.SquareYards:
                                    return 6;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Area.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Dimension
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Linear unit codes are shared by Dimension, Distance, Elevation,
                            // Station and Coordinate: Architectural 0 through Millimeters 7. An
                            // unlisted unit shares 0 with Architectural.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Unit.Value)
                            {
                                case LinearUnitType.Architectural:
                                    return 0;
                                case LinearUnitType.CM:
                                    return 1;
                                case LinearUnitType.Engineering:
                                    return 2;
                                case LinearUnitType.Feet:
                                    return 3;
                                case LinearUnitType.FractionalInches:
                                    return 4;
                                case LinearUnitType.Inches:
                                    return 5;
                                case LinearUnitType.Meters:
                                    return 6;
                                case LinearUnitType.Millimeters:
                                    return 7;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Dimension.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Distance
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Distance uses the same linear unit codes as Dimension, so a code
                            // read here means the same unit as one read there.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Unit.Value)
                            {
                                case LinearUnitType.Architectural:
                                    return 0;
                                case LinearUnitType.CM:
                                    return 1;
                                case LinearUnitType.Engineering:
                                    return 2;
                                case LinearUnitType.Feet:
                                    return 3;
                                case LinearUnitType.FractionalInches:
                                    return 4;
                                case LinearUnitType.Inches:
                                    return 5;
                                case LinearUnitType.Meters:
                                    return 6;
                                case LinearUnitType.Millimeters:
                                    return 7;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Distance.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Elevation
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Elevation also uses the shared linear unit codes, with 0 for
                            // unlisted units.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Unit.Value)
                            {
                                case LinearUnitType.Architectural:
                                    return 0;
                                case LinearUnitType.CM:
                                    return 1;
                                case LinearUnitType.Engineering:
                                    return 2;
                                case LinearUnitType.Feet:
                                    return 3;
                                case LinearUnitType.FractionalInches:
                                    return 4;
                                case LinearUnitType.Inches:
                                    return 5;
                                case LinearUnitType.Meters:
                                    return 6;
                                case LinearUnitType.Millimeters:
                                    return 7;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Elevation.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Grade
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Grade.Precision.Value; }
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Grade format codes are DecimalPercent 0, DecimalRatio 1 and Grade 2.
                            // An unlisted format falls back to 1, not 0.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Grade.Format.Value)
                            {
                                case GradeFormatType.DecimalPercent:
                                    return 0;
                                case GradeFormatType.DecimalRatio:
                                    return 1;
                                case GradeFormatType.Grade:
                                    return 2;
                                default:
                                    return 1;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Grade.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Grade.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class GradeSlope
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Precision.Value; }
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // GradeSlope format codes run 0 to 4. The default is 1, the code for
                            // DecimalRatio_OneToIndex.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Format.Value)
                            {
                                case GradeSlopeFormatType.DecimalPercent:
                                    return 0;
                                case GradeSlopeFormatType.DecimalRatio_OneToIndex:
                                    return 1;
                                case GradeSlopeFormatType.DecimalRatio_RunToRise:
                                    return 2;
                                case GradeSlopeFormatType.Grade:
                                    return 3;
                                case GradeSlopeFormatType.Graphical:
                                    return 4;
                                default:
                                    return 1;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.GradeSlope.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class LatLong
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // LatLong units use the same codes as Angle.Unit: Degrees 0, Gon 1,
                            // Radians 2.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.Unit.Value)
                            {
                                case AngleUnitType.Degrees:
                                    return 0;
                                case AngleUnitType.Gon:
                                    return 1;
                                case AngleUnitType.Radians:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // LatLong format codes are ordered differently from Angle.Format.
                            // DegreesDecimalMinutes is 0 here but 1 there, and
                            // DegreesDecimalSeconds is 2 here but 0 there, so codes from the two
                            // methods are not interchangeable.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.Format.Value)
                            {
                                case AngleFormatType.DegreesDecimalMinutes:
                                    return 0;
                                case AngleFormatType.Gons:
                                    return 1;
                                case AngleFormatType.DegreesDecimalSeconds:
                                    return 2;
                                case AngleFormatType.DegreesMinutesSeconds:
                                    return 3;
                                default:
                                    return 0;
                            }
                        }
                        public static int Direction(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Direction codes are not consecutive: 0, 1, 3, 5, 6 and 8 are used,
                            // and unlisted directions fall to 0. Callers have to match these exact
                            // numbers.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.Direction.Value)
                            {
                                case LatLongDirectionType.North_SouthEast:
                                    return 0;
                                case LatLongDirectionType.North_SouthWest:
                                    return 1;
                                case LatLongDirectionType.South_NorthEast:
                                    return 3;
                                case LatLongDirectionType.South_NorthWest:
                                    return 5;
                                case LatLongDirectionType.West_SouthNorth:
                                    return 6;
                                case LatLongDirectionType.West_SouthSouth:
                                    return 8;
                                default:
                                    return 0;
                            }
                        }
                        public static int DropDecimal(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // No gives 0 and Yes gives 1. Any unlisted value also counts as 1.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.DropDecimalForWholeNumbers.Value)
                            {
                                case DropDecimalWholeType.No:
                                    return 0;
                                case DropDecimalWholeType.Yes:
                                    return 1;
                                default:
                                    return 1;
                            }
                        }
                        public static int DropLeadingZeroes(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Leading-zero codes follow the same rule: No 0, Yes 1, and 1 for
                            // anything else.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.LatLong.DropLeadingZerosForDegrees.Value)
                            {
                                case DropLeadingZeroType.No:
                                    return 0;
                                case DropLeadingZeroType.Yes:
                                    return 1;
                                default:
                                    return 1;
                            }
                        }
                    }
                    public static class Slope
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Slope.Precision.Value; }
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Slope format codes are AbsoluteRise_RunToBase 0 and
                            // RelativeRise_BaseToRun 1, and an unlisted format gives 1.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Slope.Format.Value)
                            {
                                case SlopeFormatType.AbsoluteRise_RunToBase:
                                    return 0;
                                case SlopeFormatType.RelativeRise_BaseToRun:
                                    return 1;
                                default:
                                    return 1;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Slope.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Slope.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Station
                    {
                        public static int Format(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Station format codes are Engineering 0 and UnitOfLinearMeasurement
                            // 1, with 1 for any other value.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.Format.Value)
                            {
                                case StationFormatType.Engineering:
                                    return 0;
                                case StationFormatType.UnitOfLinearMeasurement:
                                    return 1;
                                default:
                                    return 1;
                            }
                        }
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Station.Precision.Value; }
                        /// <summary>
                        /// MinimumDisplayWidth is returned as its raw integer Value, like the
                        /// precision settings.
                        /// </summary>
                        public static int MinimumDisplayWidth(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Station.MinimumDisplayWidth.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.Unit.Value)
                            {
                                case LinearUnitType.Architectural:
                                    return 0;
                                case LinearUnitType.CM:
                                    return 1;
                                case LinearUnitType.Engineering:
                                    return 2;
                                case LinearUnitType.Feet:
                                    return 3;
                                case LinearUnitType.FractionalInches:
                                    return 4;
                                case LinearUnitType.Inches:
                                    return 5;
                                case LinearUnitType.Meters:
                                    return 6;
                                case LinearUnitType.Millimeters:
                                    return 7;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int StationCharacter(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Delimiter character codes are in alphabetical order of the listed
                            // values: Double 0, Plus 1, Single 2, Space 3 and Zero 4. An unlisted
                            // value shares 0 with Double.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.StationDelimiterCharacter.Value)
                            {
                                case StationDelimiterCharacterType.Double:
                                    return 0;
                                case StationDelimiterCharacterType.Plus:
                                    return 1;
                                case StationDelimiterCharacterType.Single:
                                    return 2;
                                case StationDelimiterCharacterType.Space:
                                    return 3;
                                case StationDelimiterCharacterType.Zero:
                                    return 4;
                                default:
                                    return 0;
                            }
                        }
                        public static int StationPosition(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Delimiter position codes run 0 to 4 in the listed order. An unlisted
                            // value gives 1, the same code as OneThousand.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Station.StationDelimiterPosition.Value)
                            {
                                case StationDelimiterPositionType.OneHundred:
                                    return 0;
                                case StationDelimiterPositionType.OneThousand:
                                    return 1;
                                case StationDelimiterPositionType.TenThousand:
                                    return 2;
                                case StationDelimiterPositionType.TenHundred:
                                    return 3;
                                case StationDelimiterPositionType.FluidStation:
                                    return 4;
                                default:
                                    return 1;
                            }
                        }
                    }
                    public static class Volume
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Volume unit codes are CubicMeters 0, CubicYards 1 and CubicFeet 2.
                            // An unlisted unit shares 0 with CubicMeters.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Unit.Value)
                            {
                                case VolumeUnitType.CubicMeters:
                                    return 0;
                                case VolumeUnitType.CubicYards:
                                    return 1;
                                case VolumeUnitType.CubicFeet:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Volume.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Coordinate
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Precision.Value; }
                        public static int Unit(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Coordinate units use the shared linear unit codes, 0 to 7, with 0
                            // for unlisted values.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Unit.Value)
                            {
                                case LinearUnitType.Architectural:
                                    return 0;
                                case LinearUnitType.CM:
                                    return 1;
                                case LinearUnitType.Engineering:
                                    return 2;
                                case LinearUnitType.Feet:
                                    return 3;
                                case LinearUnitType.FractionalInches:
                                    return 4;
                                case LinearUnitType.Inches:
                                    return 5;
                                case LinearUnitType.Meters:
                                    return 6;
                                case LinearUnitType.Millimeters:
                                    return 7;
                                default:
                                    return 0;
                            }
                        }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Coordinate.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                    public static class Unitless
                    {
                        public static int Precision(CivilDocument civilDocument = null) { if (civilDocument == null) civilDocument = Active.CivilDocument; return civilDocument.Settings.DrawingSettings.AmbientSettings.Unitless.Precision.Value; }
                        public static int Rounding(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            // Unitless values have only precision, rounding and sign, and no unit,
                            // so this class offers no Unit method.
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Unitless.Rounding.Value)
                            {
                                case RoundingType.Drop:
                                    return 0;
                                case RoundingType.Round:
                                    return 1;
                                case RoundingType.RoundUp:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                        public static int Sign(CivilDocument civilDocument = null)
                        {
                            if (civilDocument == null) civilDocument = Active.CivilDocument;
                            switch (civilDocument.Settings.DrawingSettings.AmbientSettings.Unitless.Sign.Value)
                            {
                                case SignType.Negative:
                                    return 0;
                                case SignType.Positive:
                                    return 1;
                                case SignType.Unsigned:
                                    return 2;
                                default:
                                    return 0;
                            }
                        }
                    }
                }
                public static class UnitZoneSettings
                {
                    public static bool DrawingUnitIsFeet(CivilDocument civilDocument = null)
                    {
                        if (civilDocument == null) civilDocument = Active.CivilDocument;
                        try
                        {
                            // Each link of the settings chain is checked for null, and any
                            // exception is caught. When the settings cannot be read, the method
                            // reports false rather than failing.
                            if (civilDocument != null && civilDocument.Settings != null && civilDocument.Settings.DrawingSettings != null && civilDocument.Settings.DrawingSettings.UnitZoneSettings != null)
                            {
                                DrawingUnitType mUnits = civilDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits;
                                // Only DrawingUnitType.Feet gives true; every other drawing unit
                                // gives false.
                                return civilDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Feet;
                            }
                        }
                        catch (System.Exception) { }
                        // Reached when the chain has a null link or reading it threw.
                        return false;
                    }
                    public static bool UseUSSurveyFoot(CivilDocument civilDocument = null)
                    {
                        if (civilDocument == null) civilDocument = Active.CivilDocument;
                        // Compares the integer form of ImperialToMetricConversion with a fixed
                        // value. The chain is read without null checks or a catch, so a null
                        // document or settings object surfaces as an exception.
                        return (int)civilDocument.Settings.DrawingSettings.UnitZoneSettings.ImperialToMetricConversion == 1073741824;
                    }
                }
            }
        }
    }
}
