/*
 * Helpers for Civil 3D pipe network parts: they resolve a selected entity, including a
 * profile-view part, to its pipe or structure, and list a network's part ids. They also split a
 * selection into pipes and structures, check that it comes from one network, set or clear a part's
 * reference surface or alignment, and read a part's network, reference names, size name, size id
 * and type. Most methods run their work as a lambda on the active database through the
 * Base.AutoCAD transaction helpers. The lambdas write into captured locals that are returned once
 * the helper finishes, so callers get ids, names or enum values and never open objects. Only
 * ModifyReferenceObjects opens objects for write, and it commits. No state is shared between the
 * methods.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using Base = PipeNetworkToolsCore.Classes;
using Loc = MELMEVEX_PipeNetworkResources.Localization;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// Maps a selected entity to the id of a gravity pipe or structure. A ProfileViewPart is
        /// first resolved to its model object through ModelPartId; any other entity is tested
        /// directly. It starts no transaction, so ObjectId.GetObject runs on the caller's open top
        /// transaction. Types are compared with GetType() == typeof, so only the exact Pipe or
        /// Structure class matches. likePart is set to true on a match but is never set back to
        /// false, so the caller's starting value is kept when nothing matches and ObjectId.Null is
        /// returned.
        /// </summary>
        public static ObjectId GetPlanViewPartFromProfilePart(Autodesk.AutoCAD.DatabaseServices.Entity selEnt, ref bool likePart)
        {
            ObjectId compId = ObjectId.Null;

            // An exact type test: a ProfileViewPart here means the user picked a pipe or structure
            // as drawn in a profile view, not the plan object.
            if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.ProfileViewPart))
            {
                Autodesk.Civil.DatabaseServices.ProfileViewPart pvPart = (Autodesk.Civil.DatabaseServices.ProfileViewPart)selEnt;
                // ModelPartId is the plan-view pipe or structure that this profile-view part
                // draws; it is opened read-only only to learn its type.
                Autodesk.AutoCAD.DatabaseServices.Entity ent = pvPart.ModelPartId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                // Two separate ifs rather than else-if; an object cannot be both a Structure and a
                // Pipe, so at most one of them assigns compId.
                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                {
                    compId = ((Autodesk.Civil.DatabaseServices.Structure)ent).ObjectId;
                    likePart = true;
                }

                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    compId = ((Autodesk.Civil.DatabaseServices.Pipe)ent).ObjectId;
                    likePart = true;
                }
            }
            else
            {
                // A plan-view pick is already the part itself, so its own ObjectId is returned
                // without opening anything else.
                if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                {
                    compId = selEnt.ObjectId;
                    likePart = true;
                }

                if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    compId = selEnt.ObjectId;
                    likePart = true;
                }
            }

            return compId;
        }

        /// <summary>
        /// Lists every part of a gravity network: all structure ids first, then all pipe ids, in
        /// the order the network returns them. It starts its own transaction on the active document
        /// instead of using the Base.AutoCAD helpers, so it also works when no transaction is open.
        /// An empty network gives an empty list.
        /// </summary>
        public static List<ObjectId> GetPartIDs(ObjectId networkID)
        {
            List<ObjectId> objs = new List<ObjectId>();

            Autodesk.AutoCAD.ApplicationServices.Document doc =
              Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db =
              Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction tr =
              doc.TransactionManager.StartTransaction())
            {
                // Opened read-only; the network object is only asked for its part id collections.
                Autodesk.Civil.DatabaseServices.Network IDObj =
                  networkID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;

                // Structures go in first and pipes after, so callers that depend on the list order
                // see every structure before any pipe.
                ObjectIdCollection structObjIds = IDObj.GetStructureIds();
                foreach (ObjectId structId in structObjIds)
                {
                    objs.Add(structId);
                }

                ObjectIdCollection pipeObjIds = IDObj.GetPipeIds();
                foreach (ObjectId pipeId in pipeObjIds)
                {
                    objs.Add(pipeId);
                }

                // The transaction only read objects; committing ends it without changing the
                // drawing.
                tr.Commit();
            }

            return objs;
        }

        public static bool IsPipe(ObjectId partId)
        {
            // Compares the id's runtime class with Pipe's class without opening the object, so no
            // transaction is needed. Only the exact Pipe class counts; structures and pressure
            // parts give false.
            if (partId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Sorts the picked ids into pipe ids and structure ids and counts how many distinct
        /// network names they come from. With singleNetworkSelection the result is true only when
        /// exactly one name was found. For example, two pipes in network A and a structure in
        /// network B give two names, so the result is false, and a null or empty collection gives
        /// zero names, also false. Without it the result is always true. On true both ref
        /// collections are replaced with new collections, and on false the caller's collections are
        /// left as they were.
        /// </summary>
        public static bool SeparateCollectionAndPassToDialog(ObjectIdCollection objIdColl, bool singleNetworkSelection, bool swapParts, bool modDesc, bool filterParts, bool styles, ref ObjectIdCollection pipeObjIdColl, ref ObjectIdCollection structObjIdColl)
        {
            ObjectIdCollection selPipeIds = new ObjectIdCollection();
            ObjectIdCollection selStructIds = new ObjectIdCollection();
            List<string> selNetworkNms = new List<string>();
            ObjectId selNetworkId = ObjectId.Null;

            bool ret = false;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, tr =>
            {
                // A null collection is allowed: no loop runs, both output collections stay empty
                // and no network name is recorded.
                if (objIdColl != null)
                {
                    foreach (ObjectId id in objIdColl)
                    {
                        Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                        // Only exact Pipe and Structure types are sorted; any other entity in the
                        // selection is skipped and adds no network name.
                        if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                        {
                            selPipeIds.Add(id);

                            Autodesk.Civil.DatabaseServices.Pipe selPipe = (Autodesk.Civil.DatabaseServices.Pipe)selEnt;

                            // A linear scan over the names found so far keeps selNetworkNms free
                            // of duplicates, so its Count equals the number of distinct networks.
                            bool hasName = false;
                            foreach (string name in selNetworkNms)
                            {
                                if (name == selPipe.NetworkName)
                                {
                                    hasName = true;
                                }
                            }

                            if (!hasName)
                            {
                                selNetworkNms.Add(selPipe.NetworkName);
                                selNetworkId = selPipe.NetworkId;
                            }
                        }
                        else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                        {
                            selStructIds.Add(id);

                            Autodesk.Civil.DatabaseServices.Structure selStr = (Autodesk.Civil.DatabaseServices.Structure)selEnt;

                            bool hasName = false;
                            foreach (string name in selNetworkNms)
                            {
                                if (name == selStr.NetworkName)
                                {
                                    hasName = true;
                                }
                            }

                            if (!hasName)
                            {
                                selNetworkNms.Add(selStr.NetworkName);
                                selNetworkId = selStr.NetworkId;
                            }
                        }
                    }
                }

                // ret is set inside the lambda; the return statements only leave the lambda, and
                // the result is read after the helper call finishes.
                if (singleNetworkSelection)
                {
                    if (selNetworkNms.Count == 1)
                    {
                        ret = true;
                        return;
                    }
                    else
                    {
                        ret = false;
                        return;
                    }
                }
                else
                { 
                    ret = true;
                }
            });

            // The outputs are replaced only on success, so a rejected multi-network selection
            // never reaches the caller as split collections.
            if (ret)
            {
                pipeObjIdColl = selPipeIds;
                structObjIdColl = selStructIds;
            }
            
            return ret;
        }

        /// <summary>
        /// Returns true only when the exact-type pipes and structures in the selection all share
        /// one network name. Other entity types are ignored, so a pipe plus a surface still counts
        /// as one network, while an empty selection, or one with no pipes or structures, gives zero
        /// names and false. List.Contains removes duplicate names, so three pipes in the same
        /// network count as one.
        /// </summary>
        public static bool SelectionIsFromSingleNetwork(ObjectIdCollection objIdColl)
        {
            List<string> selNetworkNms = new List<string>();
            bool ret = false;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, tr =>
            {
                foreach (ObjectId id in objIdColl)
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                    if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                    {
                        Autodesk.Civil.DatabaseServices.Pipe selPipe = (Autodesk.Civil.DatabaseServices.Pipe)selEnt;
                        // Networks are told apart by name here, not by ObjectId.
                        if (!selNetworkNms.Contains(selPipe.NetworkName))
                        {
                            selNetworkNms.Add(selPipe.NetworkName);
                        }
                    }
                    else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                    {
                        Autodesk.Civil.DatabaseServices.Structure selStr = (Autodesk.Civil.DatabaseServices.Structure)selEnt;
                        if (!selNetworkNms.Contains(selStr.NetworkName))
                        {
                            selNetworkNms.Add(selStr.NetworkName);
                        }
                    }
                }

                // Exactly one name is required: zero or more than one both give false.
                if (selNetworkNms.Count == 1)
                {
                    ret = true;
                    return;
                }
                else
                {
                    ret = false;
                    return;
                }
            });
            return ret;
        }

        /// <summary>
        /// Sets or clears the reference surface or alignment on every part in objIdColl, according
        /// to selType, which is compared with the localized surface and alignment keywords. A null
        /// refObjId clears the chosen reference. Otherwise the reference object is opened, and the
        /// parts change only if its type fits selType: one of four surface classes for the surface
        /// keyword, Alignment for the alignment keyword. Any other pairing leaves every part
        /// unchanged. Pipes and structures are matched by exact type, while pressure parts are
        /// matched with is, so subclasses count. Other entities are skipped.
        /// </summary>
        public static void ModifyReferenceObjects(ObjectIdCollection objIdColl, ObjectId refObjId, string selType)
        {
            Base.AutoCAD.UsingTransactionCommit(Base.AutoCAD.Active.Database, tr =>
            {
                // A null reference id means clear: no reference object is opened, and each part's
                // reference is set to ObjectId.Null.
                if (refObjId.IsNull)
                {
                    // The surface and alignment branches are separate ifs keyed on the same
                    // selType, so one call clears only the reference that selType names.
                    if (selType == Loc.Keywords.KeywordSurface)
                    {
                        foreach (ObjectId id in objIdColl)
                        {
                            // Parts are opened for write because their reference properties are
                            // assigned below.
                            Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                            {
                                ((Autodesk.Civil.DatabaseServices.Pipe)selEnt).RefSurfaceId = ObjectId.Null;
                            }
                            else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                            {
                                ((Autodesk.Civil.DatabaseServices.Structure)selEnt).RefSurfaceId = ObjectId.Null;
                            }
                            else if (selEnt is Autodesk.Civil.DatabaseServices.PressurePart)
                            {
                                ((Autodesk.Civil.DatabaseServices.PressurePart)selEnt).ReferenceSurfaceId = ObjectId.Null;
                            }
                        }
                    }

                    if (selType == Loc.Keywords.KeywordAlignment)
                    {
                        foreach (ObjectId id in objIdColl)
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                            {
                                ((Autodesk.Civil.DatabaseServices.Pipe)selEnt).RefAlignmentId = ObjectId.Null;
                            }
                            else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                            {
                                ((Autodesk.Civil.DatabaseServices.Structure)selEnt).RefAlignmentId = ObjectId.Null;
                            }
                            else if (selEnt is Autodesk.Civil.DatabaseServices.PressurePart)
                            {
                                ((Autodesk.Civil.DatabaseServices.PressurePart)selEnt).ReferenceAlignmentId = ObjectId.Null;
                            }
                        }
                    }
                }
                else
                {
                    // The reference object is opened read-only only so its runtime type can be
                    // checked against selType.
                    Autodesk.AutoCAD.DatabaseServices.Entity refEnt = refObjId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                    // Only TIN, grid, TIN volume and grid volume surfaces are accepted, each by
                    // exact type; a surface of any other class, or an alignment passed with the
                    // surface keyword, changes nothing.
                    if ((selType == Loc.Keywords.KeywordSurface && refEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinSurface))
                        || (selType == Loc.Keywords.KeywordSurface && refEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.GridSurface))
                        || (selType == Loc.Keywords.KeywordSurface && refEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinVolumeSurface))
                        || (selType == Loc.Keywords.KeywordSurface && refEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.GridVolumeSurface)))
                    {
                        foreach (ObjectId id in objIdColl)
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                            {
                                ((Autodesk.Civil.DatabaseServices.Pipe)selEnt).RefSurfaceId = refObjId;
                            }
                            else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                            {
                                ((Autodesk.Civil.DatabaseServices.Structure)selEnt).RefSurfaceId = refObjId;
                            }
                            else if (selEnt is Autodesk.Civil.DatabaseServices.PressurePart)
                            {
                                ((Autodesk.Civil.DatabaseServices.PressurePart)selEnt).ReferenceSurfaceId = refObjId;
                            }
                        }
                    }
                    else if (selType == Loc.Keywords.KeywordAlignment && refEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Alignment))
                    {
                        foreach (ObjectId id in objIdColl)
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity selEnt = id.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                            {
                                ((Autodesk.Civil.DatabaseServices.Pipe)selEnt).RefAlignmentId = refObjId;
                            }
                            else if (selEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                            {
                                ((Autodesk.Civil.DatabaseServices.Structure)selEnt).RefAlignmentId = refObjId;
                            }
                            else if (selEnt is Autodesk.Civil.DatabaseServices.PressurePart)
                            {
                                ((Autodesk.Civil.DatabaseServices.PressurePart)selEnt).ReferenceAlignmentId = refObjId;
                            }
                        }
                    }
                }

                // The commit is what keeps the new reference ids; the objects were opened for
                // write inside this same transaction.
                tr.Commit();
            });
        }

        /// <summary>
        /// Reads a part's network name and returns null when no branch applies. The id's runtime
        /// class is compared for exact equality with the Part class and the PressurePart class, and
        /// the object is opened only after one of them matches.
        /// </summary>
        public static string GetPartNetworkName(ObjectId partID)
        {
            string nm = null;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, tr =>
            {
                if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Part)))
                {
                    Autodesk.Civil.DatabaseServices.Part partIDEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                    nm = partIDEnt.NetworkName;
                    return;
                }
                else if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePart)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePart prsPart = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePart;
                    nm = prsPart.NetworkName;
                    return;
                }
            });

            return nm;
        }

        /// <summary>
        /// Returns the name of a gravity Network or a PressurePipeNetwork, chosen by the id's exact
        /// runtime class. Any other class, or a failed cast, leaves the result null.
        /// </summary>
        public static string GetNetworkName(ObjectId networkId)
        {
            string nm = null;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
            {
                if (networkId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Network)))
                {
                    Autodesk.Civil.DatabaseServices.Network netId = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;

                    if (netId != null)
                    {
                        nm = netId.Name;
                        return;
                    }
                }
                else if (networkId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipeNetwork)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePipeNetwork prsNetId = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePipeNetwork;

                    if (prsNetId != null)
                    { 
                        nm = prsNetId.Name;
                    }
                }
            }));

            return nm;
        }

        /// <summary>
        /// Returns the id of the network a part belongs to, or ObjectId.Null. Besides an exact
        /// class match, it also accepts a class whose direct parent class is Part or PressurePart,
        /// so a class one level below either one qualifies; a class two levels down does not. A
        /// null input id returns before ObjectClass is read. A part whose NetworkId is null also
        /// yields ObjectId.Null.
        /// </summary>
        public static ObjectId GetPartRefNetworkId(ObjectId partID)
        {
            ObjectId nm = ObjectId.Null;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
            {
                if (partID.IsNull)
                    return;

                // The single | evaluates both class comparisons every time; both are plain
                // comparisons with no side effects, so the result is the same as with ||.
                if ((partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Part))) | (partID.ObjectClass.MyParent == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Part))))
                {
                    Autodesk.Civil.DatabaseServices.Part refNetEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                    if (!refNetEnt.NetworkId.IsNull)
                    {
                        nm = refNetEnt.NetworkId;
                        return;
                    }
                }
                else if ((partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePart))) | (partID.ObjectClass.MyParent == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePart))))
                {
                    Autodesk.Civil.DatabaseServices.PressurePart prsNetEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePart;
                    if (!prsNetEnt.NetworkId.IsNull)
                    {
                        nm = prsNetEnt.NetworkId;
                    }
                }
            }));
            return nm;
        }

        /// <summary>
        /// Returns the name of a part's reference alignment, or null for a null id, a class that is
        /// not exactly Part or PressurePart, or a part whose NetworkId is null. Unlike
        /// GetPartRefNetworkId, there is no parent-class check here.
        /// </summary>
        public static string GetPartRefAlignmentName(ObjectId partID)
        {
            string nm = null;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
            {
                if (partID.IsNull)
                    return;

                if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Part)))
                {
                    Autodesk.Civil.DatabaseServices.Part partIDEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                    // The name is read only for a part that belongs to a network; otherwise the
                    // result stays null.
                    if (!(partIDEnt.NetworkId.IsNull))
                    {
                        nm = partIDEnt.RefAlignmentName;
                        return;
                    }
                }
                else if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePart)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePart prsPartIDEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePart;
                    if (!(prsPartIDEnt.NetworkId.IsNull))
                    {
                        nm = prsPartIDEnt.ReferenceAlignmentName;
                    }
                }
            }));

            return nm;
        }

        /// <summary>
        /// The same pattern as GetPartRefAlignmentName, reading the reference surface name instead:
        /// null for a null id, a class that is not exactly Part or PressurePart, or a part with no
        /// network.
        /// </summary>
        public static string GetPartRefSurfaceName(ObjectId partID)
        {
            string nm = null;

            Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
            {
                if (partID.IsNull)
                    return;

                if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Part)))
                {
                    Autodesk.Civil.DatabaseServices.Part partIDEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                    if (!(partIDEnt.NetworkId.IsNull))
                    {
                        nm = partIDEnt.RefSurfaceName;
                        return;
                    }
                }
                else if (partID.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePart)))
                {
                    Autodesk.Civil.DatabaseServices.PressurePart prsPartIDEnt = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePart;
                    if (!(prsPartIDEnt.NetworkId.IsNull))
                    {
                        nm = prsPartIDEnt.ReferenceSurfaceName;
                    }
                }
            }));

            return nm;
        }
        
        /// <summary>
        /// Returns a part's size name. A null id, or an object that is not a Part, gives an empty
        /// string. If a CivilException reaches this call, the localized NullStructure text is
        /// returned in its place, so callers get a display string in every case and never null from
        /// this method itself.
        /// </summary>
        public static string GetPartSizeName(ObjectId partID)
        {
            string nm = "";

            if (partID != ObjectId.Null)
            {
                try
                {
                    Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
                    {
                        // The as cast yields null for any object that is not a Part, and that case
                        // leaves the empty-string default in place.
                        Autodesk.Civil.DatabaseServices.Part part = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;

                        if (part != null)
                        {
                            nm = part.PartSizeName;
                        }
                    }));
                }
                catch (Autodesk.Civil.CivilException)
                {
                    nm = Loc.StringResources.NullStructure;
                }
            }
            return nm;
        }
        
        /// <summary>
        /// The same guard and fallback as GetPartSizeName, returning the part's Name: an empty
        /// string for a null id or a non-Part, and the NullStructure text when a CivilException
        /// comes through.
        /// </summary>
        public static string GetPartName(ObjectId partID)
        {     
            string nm = "";

            if (partID != ObjectId.Null)
            {
                try
                {
                    Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
                    {
                        Autodesk.Civil.DatabaseServices.Part part = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        if (part != null)
                        {
                            nm = part.Name;
                        }
                    }));
                }
                catch (Autodesk.Civil.CivilException)
                {
                    nm = Loc.StringResources.NullStructure;
                }
            }
            return nm;
        }

        /// <summary>
        /// Returns a part's PartType: None for a null id and Unknown when a CivilException comes
        /// through. Callers can therefore tell an empty input apart from a failed read by the value
        /// returned.
        /// </summary>
        public static PartType GetPartType(ObjectId partID)
        {
            PartType retVal = PartType.None;

            if (partID != ObjectId.Null)
            {
                try
                {
                    Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
                    {
                        Autodesk.Civil.DatabaseServices.Part part = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        retVal = part.PartType;
                    }));
                }
                catch (Autodesk.Civil.CivilException)
                {
                    retVal = PartType.Unknown;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Finds the id of the PartSize in the part's family whose Name equals the part's
        /// PartSizeName. Every size is checked and the loop never stops early, so when names repeat
        /// the last match wins. For example, with three sizes where the second and third both carry
        /// the part's size name, the third size's id is returned. With no family or no match the
        /// result is ObjectId.Null, and a CivilException also leaves it null.
        /// </summary>
        public static ObjectId GetPartSizeId(ObjectId partID)
        {
            ObjectId partSizeId = ObjectId.Null;

            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.DatabaseServices.Database db = Application.DocumentManager.MdiActiveDocument.Database;

                Base.AutoCAD.UsingTransactionAbort(Base.AutoCAD.Active.Database, new Action<Transaction>(tr =>
                {
                    Autodesk.Civil.DatabaseServices.Part part = partID.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                    // The family is found through the part's PartFamilyId; a null cast result
                    // skips the search and leaves the result null.
                    Autodesk.Civil.DatabaseServices.Styles.PartFamily partFamily = part.PartFamilyId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PartFamily;

                    if (partFamily != null)
                    {
                        for (int i = 0; i < partFamily.PartSizeCount; i++)
                        {
                            // The family indexer gives the ObjectId of the size at position i,
                            // which is opened read-only to read its Name; entries that are not
                            // PartSize objects are skipped.
                            PartSize size = partFamily[i].GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PartSize;

                            if (size != null)
                            {
                                if (size.Name == part.PartSizeName)
                                {
                                    partSizeId = size.Id;
                                }
                            }
                        }
                    }                    
                }));
            }
            catch (Autodesk.Civil.CivilException)
            {
            }

            return partSizeId;
        }
    }
}
