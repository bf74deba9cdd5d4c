/*
 * Reads and edits Civil 3D pipe network objects in the active drawing. It writes structure rim and
 * surface-adjustment properties, reads connected pipe elevations, lists networks by name or id,
 * and gathers sets of pipe and structure ids for later commands. Most methods fetch the active
 * document themselves and start a transaction of their own, so no state is shared between calls.
 * The setters commit their change, while the readers only dispose their transaction. The four
 * collecting methods end in the same locked-layer check and return null instead of a partial set
 * when it reports a lock.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Settings;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_AppCoreResources;
using System;
using System.Collections.Generic;
using System.Linq;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// Sets the structure's automatic rim surface adjustment flag. Both branches assign adj, so
        /// the flag always ends equal to adj. The id is opened for write through the transaction
        /// just started. An id that is not a Structure gives null from the as-cast, so the
        /// assignment throws.
        /// </summary>
        public static void setStructureSurfAdj(ObjectId structId, bool adj)
        {
            // Every lookup goes through MdiActiveDocument, so only the drawing active at call time
            // is touched.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            Transaction acTrans;
            using (acTrans = acDoc.TransactionManager.StartTransaction())
            {
                Structure str = structId.GetObject(OpenMode.ForWrite) as Structure;
                if (adj)
                {
                    str.AutomaticRimSurfaceAdjustment = adj;
                }
                else
                {
                    str.AutomaticRimSurfaceAdjustment = adj;
                }
                // Commit is what keeps the change; leaving the using block without it would abort
                // the write.
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Stores adjValue in SurfaceAdjustmentValue as given, with no range check here, using the
        /// same open-for-write and commit pattern.
        /// </summary>
        public static void setStructureSurfAdjValue(ObjectId structId, double adjValue)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            Transaction acTrans;
            using (acTrans = acDoc.TransactionManager.StartTransaction())
            {
                Structure str = structId.GetObject(OpenMode.ForWrite) as Structure;
                str.SurfaceAdjustmentValue = adjValue;
                acTrans.Commit();
            }

        }

        /// <summary>
        /// Writes RimElevation directly, with no check against surfaces or connected pipes.
        /// verifyStructureRimElev reads the stored value back for comparison.
        /// </summary>
        public static void setStructureRimElev(ObjectId structId, double rimElev)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            Transaction acTrans;
            using (acTrans = acDoc.TransactionManager.StartTransaction())
            {
                Structure str = structId.GetObject(OpenMode.ForWrite) as Structure;
                str.RimElevation = rimElev;
                acTrans.Commit();
            }

        }

        /// <summary>
        /// Returns, per connected pipe, the elevation of its end in the structure, in connection-index
        /// order, using the given alignment mode. A structure with no connected pipes yields an empty
        /// list, not null.
        /// </summary>
        public static List<double> GetStructurePipeElevations(ObjectId structId, Settings.Enums.AlignMode alignmode)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;


            List<double> PipeElevs = new List<double>();

            Transaction tr;
            // The structure and pipes are only read, so the transaction is disposed without a
            // commit.
            using (tr = acDoc.TransactionManager.StartTransaction())
            {
                Structure str = structId.GetObject(OpenMode.ForRead) as Structure;
                // This guard skips the loop when no pipes are connected, which leaves the list
                // empty.
                if (str.ConnectedPipesCount > 0)
                {
                    for (int i = 0; i < str.ConnectedPipesCount; i++)
                    {
                        ObjectId pipeID = str.get_ConnectedPipe(i);
                        Pipe pipe = pipeID.GetObject(OpenMode.ForRead) as Pipe;
                        // A pipe whose StartStructureId is this structure contributes its start
                        // elevation, and every other connected pipe is treated as ending here.
                        // Example: structure S with pipe P1 running S to A and P2 running B to S
                        // gives [start elevation of P1, end elevation of P2].
                        PipeElevs.Add(pipe.StartStructureId == structId ? GetPipeStartElevation(pipe, alignmode) : GetPipeEndElevation(pipe, alignmode));
                    }
                }
            }

            return PipeElevs;
        }


        /// <summary>
        /// Compares the stored rim elevation with rimElev by exact double equality, so even a
        /// rounding-sized difference returns false. refVal is written only on a mismatch, and then
        /// it receives the stored value; on a match the caller's refVal is left as it was. Example:
        /// stored 101.25 and asked 101.2 returns false and sets refVal to 101.25.
        /// </summary>
        public static bool verifyStructureRimElev(ObjectId structId, double rimElev, ref double refVal)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            bool check = false;

            Transaction tr;
            using (tr = acDoc.TransactionManager.StartTransaction())
            {
                Structure str = structId.GetObject(OpenMode.ForRead) as Structure;
                if (str.RimElevation == rimElev)
                {
                    check = true;

                }
                else
                {
                    refVal = str.RimElevation;
                    check = false;
                }
            }
            return check;
        }

        public static bool CheckForPipeNetworks()
        {
            bool retVal = false;
            // retVal is captured by the callback and set there. It starts false, so the method
            // returns false unless the callback runs and finds networks.
            AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, (tr) =>
            {
                ObjectIdCollection PipeNetworkIds = Civil3D.Active.CivilDocument.GetPipeNetworkIds();
                // Any network id counts, data-referenced ones included, because no
                // IsReferenceObject filter is applied here.
                if (PipeNetworkIds.Count > 0) retVal = true;
                else retVal = false;
            });
            return retVal;
        }

        /// <summary>
        /// Lists network names in the order GetPipeNetworkIds returns them. With excludeReferences
        /// true, networks whose IsReferenceObject is set are skipped. With no networks in the
        /// drawing, the list comes back empty.
        /// </summary>
        public static List<string> GetPipeNetworkNamesInDwg(bool excludeReferences = false)
        {
            List<string> names = new List<string>();

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            CivilDocument civDoc = CivilDocument.GetCivilDocument(db);
            ObjectIdCollection pnIds = civDoc.GetPipeNetworkIds();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pnIds)
                {
                    Network pn = tr.GetObject(id, OpenMode.ForRead) as Network;
                    if (excludeReferences)
                    {
                        if (!pn.IsReferenceObject)
                        {
                            names.Add(pn.Name);
                        }
                    }
                    else
                    {
                        names.Add(pn.Name);
                    }
                }
            }

            return names;
        }
        /// <summary>
        /// Uses the same filtering as GetPipeNetworkNamesInDwg but returns the ids of the opened
        /// networks instead of their names.
        /// </summary>
        public static List<ObjectId> GetPipeNetworkIdsInDwg(bool excludeReferences = false)
        {
            List<ObjectId> Ids = new List<ObjectId>();

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            CivilDocument civDoc = CivilDocument.GetCivilDocument(db);
            ObjectIdCollection pnIds = civDoc.GetPipeNetworkIds();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pnIds)
                {
                    Network pn = tr.GetObject(id, OpenMode.ForRead) as Network;
                    if (excludeReferences)
                    {
                        if (!pn.IsReferenceObject)
                        {
                            Ids.Add(pn.ObjectId);
                        }
                    }
                    else
                    {
                        Ids.Add(pn.ObjectId);
                    }
                }
            }

            return Ids;
        }

        /// <summary>
        /// Returns the first network whose Name equals name under C#'s case-sensitive ordinal
        /// string comparison. It returns ObjectId.Null when nothing matches or there are no
        /// networks. Returning from inside the using block still disposes the transaction.
        /// </summary>
        public static ObjectId GetPipeNetworkIdByName(string name)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            CivilDocument civDoc = CivilDocument.GetCivilDocument(db);
            ObjectIdCollection pnIds = civDoc.GetPipeNetworkIds();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pnIds)
                {
                    Network pn = tr.GetObject(id, OpenMode.ForRead) as Network;
                    if (pn.Name == name)
                    {
                        return pn.ObjectId;
                    }
                }
            }
            return ObjectId.Null;
        }
        /// <summary>
        /// Collects every network whose name appears in names, using the list's default
        /// case-sensitive string equality. Results follow drawing order, not the order of names.
        /// Listed names with no matching network are simply absent from the result. An empty names
        /// list gives an empty collection.
        /// </summary>
        public static ObjectIdCollection GetPipeNetworkIdsByName(List<string> names)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            CivilDocument civDoc = CivilDocument.GetCivilDocument(db);
            ObjectIdCollection pnIds = civDoc.GetPipeNetworkIds();

            ObjectIdCollection foundIds = new ObjectIdCollection();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pnIds)
                {
                    Network pn = tr.GetObject(id, OpenMode.ForRead) as Network;
                    if (names.Contains(pn.Name))
                    {
                        foundIds.Add(pn.ObjectId);
                    }
                }
            }
            return foundIds;
        }

        /// <summary>
        /// Prompts for a start part and an end part and passes each pick through
        /// GetPlanViewPartFromProfilePart, working from the id it returns. It then returns the
        /// shortest network path between the two parts, with len set by FindShortestNetworkPath. It
        /// returns null when either prompt is cancelled, when the path search reports a gap, or
        /// when IsLayerLocked reports a locked layer among the ids.
        /// </summary>
        public static ObjectIdCollection CollectPipeRun(ref double len)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            ObjectIdCollection Ids = null;

            // select start and end parts
            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {

                // Start - ask for start and end parts

                // Select Start
                string startPartName = null;
                ObjectId part;
                // Repeats until a start pick converts to a non-null id. A cancelled prompt comes
                // back as ObjectId.Null and ends the method with null instead of looping.
                do
                {
                    startPartName = null;
                    part = GenSelectionPrompts.PromptForStartPart(acDoc, "");
                    if (part == ObjectId.Null)
                    {
                        acDoc.Editor.WriteMessage(MELMEVEX_PipeNetworkResources.Localization.StringResources.CommandCancelled);
                        tr.Dispose();
                        return null;
                    }
                    Entity ent = part.GetObject(OpenMode.ForRead) as Entity;
                    bool ProfilePart = false;
                    part = GetPlanViewPartFromProfilePart(ent, ref ProfilePart);
                    // A failed conversion only prints an error, and the do-while then asks again.
                    if (part == ObjectId.Null) acDoc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorSelectingStartPart);
                } while (part == ObjectId.Null);

                // Highlight start part
                ObjectIdCollection startPartIdColl = new ObjectIdCollection();
                startPartIdColl.Add(part);
                // Existing highlights are cleared first, so only the start part is shown while the
                // end part is picked.
                GenACADFunctions.UnhighlightAllEntities(tr);
                GenACADFunctions.HighlightSelectedEntities(tr, GetPartIDs(startPartIdColl));

                // Now Select End Part
                bool endOK = false;
                string endPartName = null;
                ObjectId endPart;
                // endOK stays false until an end pick passes both the network check and the
                // distinct-part check below, so every rejection leads back to the prompt.
                do
                {
                    endPartName = null;
                    endPart = GenSelectionPrompts.PromptForEndPart(acDoc);
                    if (endPart == ObjectId.Null)
                    {
                        acDoc.Editor.WriteMessage(MELMEVEX_PipeNetworkResources.Localization.StringResources.CommandCancelled);
                        tr.Dispose();
                        return null;
                    }
                    Entity ent = endPart.GetObject(OpenMode.ForRead) as Entity;
                    bool ProfilePart = false;
                    endPart = GetPlanViewPartFromProfilePart(ent, ref ProfilePart);
                    // In a do-while, continue jumps to the condition. endOK is still false there,
                    // so an end pick that fails conversion re-prompts without any message.
                    if (endPart == ObjectId.Null) continue;

                    endOK = false;
                    ObjectId startNetwork = ObjectId.Null;
                    ObjectId EndNetwork = ObjectId.Null;

                    Entity e1 = part.GetObject(OpenMode.ForRead) as Entity;
                    Entity e2 = endPart.GetObject(OpenMode.ForRead) as Entity;

                    // Uses an exact type comparison, so only Pipe and Structure objects supply a
                    // network id. For any other type the id stays ObjectId.Null.
                    if (e1.GetType() == typeof(Pipe))
                    {
                        startNetwork = (e1 as Pipe).NetworkId;
                    }
                    else if (e1.GetType() == typeof(Structure))
                    {
                        startNetwork = (e1 as Structure).NetworkId;
                    }
                    if (e2.GetType() == typeof(Pipe))
                    {
                        EndNetwork = (e2 as Pipe).NetworkId;
                    }
                    else if (e2.GetType() == typeof(Structure))
                    {
                        EndNetwork = (e2 as Structure).NetworkId;
                    }
                    // The end part must be in the start part's network and must be a different
                    // object. Picking the start part again, or a part in another network, prints a
                    // message and re-prompts.
                    if (EndNetwork != startNetwork)
                    {
                        acDoc.Editor.WriteMessage(Environment.NewLine + String.Format(MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorEndPartNotInSameNetworkAsStartReselect, endPartName, startPartName));
                    }
                    else
                    {
                        if (part != endPart)
                        {
                            endOK = true;
                        }
                        else
                        {
                            acDoc.Editor.WriteMessage(Environment.NewLine + String.Format(MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorEndPartSameAsStartPartReselect, endPartName, startPartName));
                        }
                    }
                }
                while (!endOK);

                // End - ask for start and end parts

                if (endOK)
                {
                    try
                    {
                        // FindShortestNetworkPath sets len by reference. An ArgumentException from
                        // it is reported in a message box as a gap in the run, and the method
                        // returns null.
                        Ids = Network.FindShortestNetworkPath(part, endPart, ref len);
                    }
                    catch (ArgumentException)
                    {
                        System.Windows.Window hWnd = null;
                        MELMEVEX_AppCoreResources.Core.UiUtility.ShowMessageBoxError(MELMEVEX_PipeNetworkResources.Localization.Product.PipeNetworkTools, MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorGapInPipeRun, MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorTitleFoundDisconnectedPipe, hWnd); ;
                        tr.Dispose();
                        return null;
                    }
                    // The end part is appended only to a non-empty path. An empty path goes on to
                    // the lock check unchanged.
                    if (Ids.Count > 0)
                    {
                        Ids.Add(endPart);
                    }
                    // check to make sure none of the pipes or strucutres are on a Locked layer
                    if (GenACADFunctions.IsLayerLocked(acDoc, Ids))
                    {
                        // This branch is the only place here that clears highlighting. On success
                        // the start part stays highlighted for the caller.
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        acDoc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNetworkOnLockedLayer);
                        tr.Dispose();
                        return null;
                    }
                }

            }
            return Ids;
        }

        /// <summary>
        /// Gathers the id of every pipe in every network of the active drawing, reference networks
        /// included, in network order and then pipe order. If IsLayerLocked reports a lock among
        /// them, a message is printed and null is returned, so callers must check for null before
        /// using the result.
        /// </summary>
        public static ObjectIdCollection CollectAllPipes()
        {
            ObjectIdCollection Ids = new ObjectIdCollection();
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // The network list comes from CivilApplication.ActiveDocument, while the transaction
            // runs on the active document's database.
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                ObjectIdCollection PipeNetworkIds = civDoc.GetPipeNetworkIds();
                foreach (ObjectId id in PipeNetworkIds)
                {
                    Network pn = id.GetObject(OpenMode.ForRead) as Network;
                    ObjectIdCollection PNStructIds = pn.GetPipeIds();
                    foreach (ObjectId pid in PNStructIds)
                    {
                        Ids.Add(pid);
                    }
                }
                // check to make sure none of the pipes or structures are on a Locked layer
                if (GenACADFunctions.IsLayerLocked(acDoc, Ids))
                {
                    acDoc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNetworkOnLockedLayer);
                    tr.Dispose();
                    return null;
                }
            }
            return Ids;
        }

        /// <summary>
        /// Works like CollectAllPipes but takes ids from GetStructureIds, with the same null return
        /// when IsLayerLocked reports a lock.
        /// </summary>
        public static ObjectIdCollection CollectAllStructures()
        {
            ObjectIdCollection Ids = new ObjectIdCollection();
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                ObjectIdCollection PipeNetworkIds = civDoc.GetPipeNetworkIds();
                foreach (ObjectId id in PipeNetworkIds)
                {
                    Network pn = id.GetObject(OpenMode.ForRead) as Network;
                    ObjectIdCollection PNStructIds = pn.GetStructureIds();
                    foreach (ObjectId pid in PNStructIds)
                    {
                        Ids.Add(pid);
                    }
                }
                // check to make sure none of the pipes or strucutres are on a Locked layer
                if (GenACADFunctions.IsLayerLocked(acDoc, Ids))
                {
                    acDoc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNetworkOnLockedLayer);
                    tr.Dispose();
                    return null;
                }
            }

            return Ids;
        }


        /// <summary>
        /// Builds the ids of pipes, and optionally structures, found near or crossing the selected
        /// alignments, for every pairing of a selected alignment with a selected network. Pipes are
        /// tested by endpoint station and offset when PipeLocateCoords is set, and by plan crossing
        /// when PipeLocateCross is set. Structures are tested by location when LocateStructures is
        /// set. Nothing checks Ids for an id already present, so a part that qualifies for two
        /// alignments is added once for each.
        /// </summary>
        public static ObjectIdCollection CollectAllPipesAndStructuresAlongAlignment(SettingsAlignmentSelectionPrompts settingsASP)
        {
            ObjectIdCollection Ids = new ObjectIdCollection();
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // loop through all the selected alignments, then the selected networks
                foreach (ObjectId alID in settingsASP.SelectedAlignmentIds)
                {
                    Alignment align = alID.GetObject(OpenMode.ForRead) as Alignment;
                    foreach (ObjectId id in settingsASP.SelectedNetworkIds)
                    {
                        Network pn = id.GetObject(OpenMode.ForRead) as Network;
                        foreach (ObjectId pipeId in pn.GetPipeIds())
                        {
                            Pipe pipe = pipeId.GetObject(OpenMode.ForRead) as Pipe;
                            if (settingsASP.PipeLocateCoords)
                            {
                                #region pipe within locate constraints of alignment
                                // Stat and Off are shared by the start and end point tests. added
                                // records that the start point passed, for use in
                                // inside-constraints mode.
                                double Stat = 0.0;
                                double Off = 0.0;
                                bool added = false;

                                try
                                {
                                    bool out_of_bound = true;
                                    // Converts the start point to station and offset while
                                    // accepting points beyond the alignment ends, so the widened
                                    // station window below can apply. A CivilException here skips
                                    // only the start point test.
                                    align.StationOffsetAcceptOutOfRange(pipe.StartPoint.X, pipe.StartPoint.Y, ref Stat, ref Off, ref out_of_bound);

                                    // The station test first tries the alignment's own range, then
                                    // a range widened by OffsetStart before it and OffsetEnd after
                                    // it; both branches apply the same lateral test. A negative
                                    // offset is checked against OffsetLeft, and a zero or positive
                                    // offset against OffsetRight. Example: stations 0 to 100,
                                    // OffsetStart 10, OffsetLeft 5. A point at station -8 with
                                    // offset -3 falls outside 0 to 100 but inside -10 to 110, and
                                    // passes because 3 ≤ 5.
                                    if (Stat >= align.StartingStation && Stat <= align.EndingStation)
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                // When PipeLocateCoordsInsideConstraints is false,
                                                // one qualifying endpoint is enough. The pipe is
                                                // added, and continue moves to the next pipe, which
                                                // skips the crossing test so the pipe is not added
                                                // twice in this pass.
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    // In inside-constraints mode the start point alone
                                                    // never adds the pipe; it only sets added for the
                                                    // end point test.
                                                    added = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    added = true;
                                                }
                                            }
                                        }

                                    }
                                    else if (Stat >= (align.StartingStation - settingsASP.OffsetStart) && Stat <= (align.EndingStation + settingsASP.OffsetEnd))
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    added = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    added = true;
                                                }
                                            }
                                        }
                                    }

                                }
                                catch (CivilException)
                                {
                                    // not found
                                }

                                try
                                {
                                    bool out_of_bound = true;
                                    // Converts the end point the same way. A CivilException here
                                    // leaves the pipe to the crossing test only.
                                    align.StationOffsetAcceptOutOfRange(pipe.EndPoint.X, pipe.EndPoint.Y, ref Stat, ref Off, ref out_of_bound);

                                    // The end point uses the same windows. In inside-constraints
                                    // mode the pipe is added only if added is already true, so
                                    // both ends must qualify. Example: the start passed, but the
                                    // end sits at station 50 with offset 7 against OffsetRight 6,
                                    // so it fails and the pipe falls through to the crossing test.
                                    if (Stat >= align.StartingStation && Stat <= align.EndingStation)
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (added)
                                                    {
                                                        Ids.Add(pipeId);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (added)
                                                    {
                                                        Ids.Add(pipeId);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (Stat >= (align.StartingStation - settingsASP.OffsetStart) && Stat <= (align.EndingStation + settingsASP.OffsetEnd))
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (added)
                                                    {
                                                        Ids.Add(pipeId);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                if (!settingsASP.PipeLocateCoordsInsideConstraints)
                                                {
                                                    Ids.Add(pipeId);
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (added)
                                                    {
                                                        Ids.Add(pipeId);
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                catch (CivilException)
                                {
                                    // not found
                                }
                                #endregion
                            }
                            // Reached only by pipes the coordinate test did not add, or by every
                            // pipe when PipeLocateCoords is off.
                            if (settingsASP.PipeLocateCross)
                            {
                                Point3dCollection ptcol = new Point3dCollection();
                                // Both ends are set to Z 0 so the crossing is judged in plan. This
                                // temporary Line is never added to the database, and it is
                                // disposed on both the success and the exception path.
                                Line ln = new Line(new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, 0),
                                    new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, 0));
                                try
                                {
                                    // Intersect.OnBothOperands keeps only points lying on both the
                                    // alignment and the segment, so an extension of either one
                                    // does not count. Any exception is treated as no crossing.
                                    align.IntersectWith(ln, Intersect.OnBothOperands, ptcol, IntPtr.Zero, IntPtr.Zero);
                                    if (ptcol.Count > 0)
                                    {
                                        Ids.Add(pipeId);
                                    }
                                    ln.Dispose();
                                }
                                catch (System.Exception)
                                {
                                    // unable to find intersection
                                    ln.Dispose();
                                }
                            }
                        }
                        // Each structure is tested once per alignment-network pair, by its
                        // Location point only, with the same station windows and lateral limits as
                        // pipes. PipeLocateCoordsInsideConstraints plays no part here.
                        if (settingsASP.LocateStructures)
                        {
                            // structures
                            foreach (ObjectId strucId in pn.GetStructureIds())
                            {
                                Structure struc = strucId.GetObject(OpenMode.ForRead) as Structure;
                                double Stat = 0.0;
                                double Off = 0.0;
                                try
                                {
                                    bool out_of_bound = true;
                                    align.StationOffsetAcceptOutOfRange(struc.Location.X, struc.Location.Y, ref Stat, ref Off, ref out_of_bound);
                                    if (Stat >= align.StartingStation && Stat <= align.EndingStation)
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                Ids.Add(strucId);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                Ids.Add(strucId);
                                                continue;
                                            }
                                        }

                                    }
                                    else if (Stat >= (align.StartingStation - settingsASP.OffsetStart) && Stat <= (align.EndingStation + settingsASP.OffsetEnd))
                                    {
                                        if (Off < 0)
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetLeft)
                                            {
                                                Ids.Add(strucId);
                                            }
                                        }
                                        else
                                        {
                                            if (Math.Abs(Off) <= settingsASP.OffsetRight)
                                            {
                                                Ids.Add(strucId);
                                            }
                                        }
                                    }

                                }
                                catch (CivilException)
                                {
                                    // not found
                                }

                            }
                        }
                    }
                }
                // check to make sure none of the pipes or strucutres are on a Locked layer
                if (GenACADFunctions.IsLayerLocked(acDoc, Ids))
                {
                    // A lock reported anywhere in the set discards all of it and returns null
                    // rather than the parts found so far.
                    acDoc.Editor.WriteMessage(Environment.NewLine + MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorNetworkOnLockedLayer);
                    tr.Dispose();
                    return null;
                }

            }
            return Ids;
        }

    }
}
