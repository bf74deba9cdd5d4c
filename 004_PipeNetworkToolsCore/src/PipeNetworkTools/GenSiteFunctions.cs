using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Localization;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PipeNetworkTools
{
    /// <summary>
    /// Provides utility methods for working with Civil 3D sites, including retrieving site names,
    /// checking for site existence, getting site IDs, and creating new sites within the active Civil 3D document.
    /// </summary>
    /// <remarks>GenSiteFunctions encapsulates common site operations required by pipe network tools.
    /// All methods operate on the currently active  Civil 3D document in AutoCAD, ensuring that site-related tasks
    /// such as site creation and lookup are performed  within the correct document context. These methods are
    /// intended for internal use in workflows involving pipe network  design or analysis, where site information is
    /// required for reporting or automation.</remarks>
    public class GenSiteFunctions
    {
        /// <summary>
        /// Retrieves a list of site names from the active AutoCAD document.
        /// </summary>
        /// <remarks>The list includes all site names found in the active document plus the "none" filter item,
        /// sorted in ascending order. If no sites are present, the list contains only the "none" filter item.</remarks>
        /// <returns>A list of strings containing the names of all sites present in the active document. Returns a list with a
        /// single "none" filter item if site list is empty.</returns>
        public static List<string> getSites()
        {
            // The transaction here is only for read access; it is never committed and is rolled
            // back on dispose, which changes nothing because nothing is written.
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            CivilDocument civilDocument2 = CivilApplication.ActiveDocument;
            List<string> retLst = new List<string>();

            // Start the transaction
            using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
            {
                // The "none" item is added before sorting, so it lands wherever its localized text
                // sorts among the site names, not necessarily first.
                retLst.Add(MELMEVEX_AppCoreResources.Localization.UIStrings.FilterListItemNone);

                foreach (ObjectId id in civilDocument2.GetSiteIds())
                {
                    Site site = acTrans.GetObject(id, OpenMode.ForRead) as Site;
                    // The "as Site" cast yields null for a non-Site object, and the Name access
                    // would then throw; GetSiteIds is expected to return only sites.
                    retLst.Add(site.Name);
                }
            }
            // The default string sort is culture-sensitive, so the order can differ between UI
            // languages.
            retLst.Sort();
            return retLst;
        }

        /// <summary>
        /// Determines whether a site with the specified name exists in the active Civil 3D document.
        /// </summary>
        /// <param name="siteNm">The name of the site to search for. The comparison is case-sensitive and must exactly match the site's name.</param>
        /// <returns>true if a site with the specified name exists in the active document; otherwise, false.</returns>
        public static bool hasSite(string siteNm)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            CivilDocument civilDocument2 = CivilApplication.ActiveDocument;
            bool fnd = false;

            // Start the transaction
            using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
            {
                // The loop does not stop at the first match; it opens every site even after a hit.
                foreach (ObjectId id in civilDocument2.GetSiteIds())
                {
                    Site site = acTrans.GetObject(id, OpenMode.ForRead) as Site;
                    // The comparison is ordinal and case-sensitive, so "Site A" and "site a" count
                    // as different names.
                    if (siteNm == site.Name) { fnd = true; }
                }
            }
            return fnd;
        }

        /// <summary>
        /// Retrieves the unique identifier for the site with the specified name in the active document.
        /// </summary>
        /// <remarks>If no site with the specified name exists, the method attempts to create a new site
        /// with that name. If site creation fails, an error message is written to the AutoCAD command line. The method
        /// operates on the currently active Civil 3D document.</remarks>
        /// <param name="siteNm">The name of the site for which to retrieve the ObjectId. The comparison is case-sensitive and must exactly
        /// match the site's name.</param>
        /// <returns>An ObjectId that identifies the site with the specified name. Returns ObjectId.Null if the site cannot be
        /// found or created.</returns>
        public static ObjectId getSiteId(string siteNm)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            CivilDocument civilDocument2 = CivilApplication.ActiveDocument;
            ObjectId retId = ObjectId.Null;

            // Start the transaction
            using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
            {
                // The read transaction is disposed before createSite runs, so the creating
                // transaction is never nested inside it.
                foreach (ObjectId id in civilDocument2.GetSiteIds())
                {
                    Site site = acTrans.GetObject(id, OpenMode.ForRead) as Site;
                    // Without a break, duplicate names resolve to the last matching site in
                    // GetSiteIds order.
                    if (siteNm == site.Name) { retId = site.ObjectId; }
                }
            }
            // A name that is missing is created on demand, so calling this method can add a site
            // to the drawing.
            if (retId == ObjectId.Null)
            {
                retId = createSite(siteNm);
                // This message is written only when the lookup and the creation both fail;
                // createSite has already reported its own error by this point.
                if (retId == ObjectId.Null) { acDoc.Editor.WriteMessage(Environment.NewLine + String.Format(ErrorMessages.ErrorSiteNotFoundFLSiteless, siteNm)); }
            }
            return retId;
        }

        /// <summary>
        /// Creates a new site with the specified name in the active Civil 3D document.
        /// </summary>
        /// <remarks>If site creation fails, an error message is displayed in the AutoCAD Editor and a
        /// null ObjectId is returned. The method requires an active Civil 3D document and AutoCAD session.</remarks>
        /// <param name="siteNm">The name to assign to the new site. Cannot be null or empty.</param>
        /// <returns>An ObjectId that identifies the newly created site. Returns ObjectId.Null if the site could not be created.
        /// </returns>
        public static ObjectId createSite(string siteNm)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            CivilDocument civilDocument2 = CivilApplication.ActiveDocument;
            ObjectId createdSiteId = ObjectId.Null;

            // Start the transaction
            using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
            {
                try
                {
                    // Site.Create runs inside the transaction, and Commit is what keeps the new
                    // site; when Create throws, Commit is skipped and the transaction rolls back.
                    createdSiteId = Site.Create(civilDocument2, siteNm);
                    acTrans.Commit();
                }
                catch (Exception ex)
                {
                    // The exception is absorbed here, so callers see only ObjectId.Null and get no
                    // exception.
                    acDoc.Editor.WriteMessage(Environment.NewLine + ErrorMessages.ErrorCreatingSite + ex.Message);
                }
            }
            return createdSiteId;
        }
    }
}
