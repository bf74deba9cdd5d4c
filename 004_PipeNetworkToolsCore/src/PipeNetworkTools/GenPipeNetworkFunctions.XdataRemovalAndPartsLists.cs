/*
 * Static helpers for Civil 3D pipe networks: clearing application xdata entries from entities,
 * writing a settings value to the current user's registry, resolving a network's parts list name
 * or ID from a network, pipe or structure, looking up pipe and structure rule set and style names
 * and IDs, testing whether a collection holds a given part type, and moving a service pipe's end
 * to an elevation derived from the main pipe it joins. Most methods fetch the active document
 * themselves and open their own transaction, while the collection overload of GetPartsListName
 * relies on a transaction the caller already has open. Lookups abort their transaction after
 * reading, and methods that change objects commit. The suffixed xdata removers call
 * ResolveLegacyAppName before they build the name they clear. SetServiceConnectionElevation gets
 * its offset from CalculateConnPipeElevation and passes the service pipe's structures to
 * UpdateStructures after moving the pipe's end.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Microsoft.Win32;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

using Settings.Enums;
using Settings;
using static PipeNetworkTools.GenACADFunctions;
using FlexLicense;
using System.Windows;
using Autodesk.Civil.Settings;
using System.Windows.Documents;
using System.Collections.Concurrent;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Asdk = Autodesk.AutoCAD.ApplicationServices.Application; // Alias for AutoCAD Application

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {



        #region XDATA-Section
        //REMOVE FUNCTION ------------------------------------------
        public static void RemoveXDATA (ObjectId objId, FlexAppData appData) {


            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Removes the xdata the entity holds under the plain appData.AppName and keeps entries
            // stored under other application names, including the suffixed names that the methods
            // below clear.
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            // Start a transaction
            using (Transaction myTrans = acDoc.Database.TransactionManager.StartOpenCloseTransaction())
            {

                // The entity is opened for write at once because its xdata may be replaced in this
                // same transaction; an open-close transaction works on the object directly instead
                // of through the top transaction that the other remove methods use.
                Autodesk.AutoCAD.DatabaseServices.Entity ent = myTrans.GetObject(objId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // GetXDataForApplication returns null when the entity has no xdata under that
                // name; nothing is then written, and the commit below changes nothing.
                ResultBuffer resBuf = ent.GetXDataForApplication(appData.AppName);

                if (resBuf != null)
                {
                    // Any failure while clearing is swallowed, so the caller gets no signal, and
                    // the transaction is still committed with whatever state the entity reached.
                    try
                    {
                        if (!ent.IsWriteEnabled)
                        {
                            ent.UpgradeOpen();
                        }
                        // Assigning a buffer that holds only the registered application name
                        // (group code 1001) makes AutoCAD drop all xdata stored under that name.
                        // The name is known to be registered here because the entity has just
                        // returned data for it.
                        ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName));
                        // The buffer read above only serves as a presence test, so it is disposed
                        // once the replacement has been set.
                        resBuf.Dispose();
                    }
                    catch (System.Exception)
                    {
                        // Ignore any errors that may occur
                    }
                }

                // Commit is reached on both the found and the not-found path; when nothing changed
                // it has no effect on the drawing.
                myTrans.Commit();
            }
        }    //end REMOVE FUNCTION ---------------------------------------

        //REMOVE DROW-XDATA FUNCTION ---------------------------------
        public static void RemoveStructureDropXDATA(ObjectId objId, FlexAppData appData)
        {

            // Clears the xdata stored under appData.AppName plus the "-StructureDrop" suffix. For
            // an AppName of X the cleared entry is X-StructureDrop, and other entries on the
            // entity, including the unsuffixed one, are kept.
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            // ResolveLegacyAppName is called before the transaction starts, so the suffixed name
            // below is built from appData only after that call has run.
            ResolveLegacyAppName(objId, appData);
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                Editor ed = acDoc.Editor;
                // ObjectId.GetObject goes through the database's top transaction and depends on
                // StartTransaction above having made myTrans the top one; without an open
                // transaction this call throws.
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                ResultBuffer resBuf = ent.GetXDataForApplication(appData.AppName + "-StructureDrop");

                // This method has no try/catch, unlike RemoveXDATA. An exception leaves the using
                // block without Commit, and disposing an uncommitted transaction rolls the change
                // back.
                if (resBuf != null)
                {
                    if (!ent.IsWriteEnabled)
                    {
                        ent.UpgradeOpen();
                    }
                    // A buffer holding only the suffixed application name removes that
                    // application's xdata and nothing else.
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-StructureDrop"));
                    resBuf.Dispose();
                }

                myTrans.Commit();
            }
        }    //end REMOVE DROP-XDATA FUNCTION -----------------------------
        //REMOVE XDATA-FUNCTION -----------------------------------------
        public static void RemoveStructureSkipXDATA(ObjectId objId, FlexAppData appData)
        {

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Follows the same steps as RemoveStructureDropXDATA but targets the "-StructureSkip"
            // entry. The suffix here and the one in the clearing buffer must match exactly,
            // because the lookup compares the full application name.
            Database acCurDb = acDoc.Database;
            ResolveLegacyAppName(objId, appData);
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                Editor ed = acDoc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // Returns null when no -StructureSkip xdata exists, and the entity is then left
                // untouched.
                ResultBuffer resBuf = ent.GetXDataForApplication(appData.AppName + "-StructureSkip");

                if (resBuf != null)
                {
                    if (!ent.IsWriteEnabled)
                    {
                        ent.UpgradeOpen();
                    }
                    // Only the -StructureSkip entry is dropped; the drop, pipe slope and plain
                    // entries remain.
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-StructureSkip"));
                    resBuf.Dispose();
                }

                myTrans.Commit();
            }
        }    //end REMOVE XDATA-FUNCTION ----------------------------------
        //REMOVE XDATA-SERVICEPIPE FUNCTION -----------------------------
        public static void RemovePipeServiceXDATA(ObjectId objId, FlexAppData appData)
        {

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Clears the entry stored under appData.AppName plus "-WyePipe" in the same order as
            // the other suffixed removers: resolve the name, open the entity for write, test for
            // xdata, then replace that entry with a name-only buffer.
            Database acCurDb = acDoc.Database;
            ResolveLegacyAppName(objId, appData);
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                Editor ed = acDoc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // The lookup and the clearing buffer below use the same "-WyePipe" suffix; if they
                // differed, the test would pass while a different entry was cleared.
                ResultBuffer resBuf = ent.GetXDataForApplication(appData.AppName + "-WyePipe");

                if (resBuf != null)
                {
                    if (!ent.IsWriteEnabled)
                    {
                        ent.UpgradeOpen();
                    }
                    // Writing only the -WyePipe name removes that single entry from the entity.
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-WyePipe"));
                    resBuf.Dispose();
                }

                myTrans.Commit();
            }
        }    //end REMOVE XDATA-SERVICEPIPE FUNCTION -------------------------------
        //REMOVE XDATA-PIPESLOPE FUNCTION -------------------------------
        public static void RemovePipeSlopeXDATA(ObjectId objId, FlexAppData appData)
        {

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Clears the "-PipeSlope" entry of appData.AppName with the same resolve, test and
            // clear sequence used for the structure drop and skip entries.
            Database acCurDb = acDoc.Database;

            // The name is resolved before the transaction opens, so the suffixed lookup below uses
            // the result.
            ResolveLegacyAppName(objId, appData);

            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                Editor ed = acDoc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // A null result means no slope data is stored, and the entity is not modified.
                ResultBuffer resBuf = ent.GetXDataForApplication(appData.AppName + "-PipeSlope");

                if (resBuf != null)
                {
                    if (!ent.IsWriteEnabled)
                    {
                        ent.UpgradeOpen();
                    }
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-PipeSlope"));
                    resBuf.Dispose();
                }

                // On the normal path the transaction ends committed, whether or not any xdata was
                // found.
                myTrans.Commit();
            }
        }    //end REMOVE XDATA-PIPESLOPE FUNCTION -------------------------------------
        #endregion


        #region SETTINGS
        public static void CheckAndWarnOnSlopeCatalog(Settings.SettingsCollection settingsCollection)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var slopeSetting = settingsCollection.CommandSettings[0];
        }//end CheckAndWarnOnSlopeCatalog()

        /// <summary>
        /// This function drops a Registry-Key in the Windows Registry to check if the Settings-Editor was openened
        /// </summary>
        public static void DropEditorOpenedKeyToRegistry(string keyValue)
        {
            // CreateSubKey opens the Settings subkey under HKEY_CURRENT_USER and creates it if it
            // is missing. It sits outside the try block, so an error here reaches the caller,
            // while errors from SetValue below are swallowed.
            Registry.CurrentUser.CreateSubKey(ConstantsCore.Literal.PNT_ComputerRegistryPath + "\\Settings");
            try
            {
                // Registry.SetValue expects a full key name that begins with a root key name, and
                // it stores keyValue as a REG_SZ string under the value name
                // PNT_SettingsEditorOpenKey. Any exception, such as access denied, is discarded.
                Registry.SetValue(ConstantsCore.Literal.PNT_ComputerRegistryPath + "\\Settings", ConstantsCore.Literal.PNT_SettingsEditorOpenKey, keyValue);
            }
            catch
            {
            }
        }//end DropEditorOpenedKeyToRegistry()

        #endregion

        #region PartsListSection
        /// <summary>
        /// Returns the name of the Civil3D Partslist of a catalog network object or of a network part within this network
        /// </summary>
        /// <param name="networkId"></param>
        /// <returns></returns>
        public static string GetPartsListName(ObjectId networkId)
        {
            // Accepts a network, pipe or structure ID and returns the parts list name of the
            // owning network, or an empty string when the object matches none of these cases or a
            // lookup fails.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            // The empty string is the result on every unmatched or failed path, so callers test
            // for "" instead of null.
            string strPartsListName = "";
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                try
                {
                    // This is a direct cast, not an as-cast: an object that is not a Civil entity
                    // throws InvalidCastException here and falls through to the fallback in the
                    // catch block.
                    Autodesk.Civil.DatabaseServices.Entity ent = (Autodesk.Civil.DatabaseServices.Entity)networkId.GetObject(OpenMode.ForRead);
                    // GetType() compares the exact runtime type, so a class derived from Network
                    // would not match this branch.
                    if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Network))
                    {
                        Autodesk.Civil.DatabaseServices.Network netwPart = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                        if (netwPart != null)
                        {
                            strPartsListName = netwPart.PartsListName;
                        }
                    }

                    // Pipes and structures have no parts list of their own; the name is read from
                    // the network they belong to through Part.NetworkId.
                    if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe) || ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                    {
                        Autodesk.Civil.DatabaseServices.Part pipeOrStr = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        if (pipeOrStr != null)
                        {
                            ObjectId netwId = pipeOrStr.NetworkId;
                            Autodesk.Civil.DatabaseServices.Network netwPart = netwId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                            if (netwPart != null)
                            {
                                strPartsListName = netwPart.PartsListName;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {

                    // This is a second attempt after any exception in the first. The object is
                    // read as a Part with an as-cast, so a non-Part gives null and the result
                    // stays empty. An exception here is swallowed as well.
                    try
                    {
                        //seems to be a pipe or structure (profileview or planview part)
                        Autodesk.Civil.DatabaseServices.Part pipeOrStr = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        if (pipeOrStr != null)
                        {
                            ObjectId netwId = pipeOrStr.NetworkId;
                            Autodesk.Civil.DatabaseServices.Network netwPart = netwId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                            if (netwPart != null)
                            {
                                strPartsListName = netwPart.PartsListName;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                // Abort rather than Commit, because the method only reads objects.
                myTrans.Abort();
            }
            return strPartsListName;

        }

        /// <summary>
        /// This function returns the list name of an Civil3D partslist of an objectid collection, based on the first item of the collection
        /// </summary>
        /// <param name="partCollection"></param>
        /// <returns></returns>
        public static string GetPartsListName(ObjectIdCollection partCollection)
        {
            // Only the first element is examined, so a mixed collection gets the list name of its
            // first part's network. An empty collection returns "".
            if (partCollection.Count > 0)
            {
                // This GetObject runs outside any transaction started in this method, so the
                // caller must have a top transaction open. The part's NetworkId is passed on and
                // reaches the Network branch of the overload above.
                return GetPartsListName((partCollection[0].GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part).NetworkId);
            }
            else { return ""; }
        }

        /// <summary>
        /// Returns the ID of the Civil3D Partslist of a network pipe, structure or network
        /// </summary>
        /// <param name="networkId"></param>
        /// <returns></returns>
        public static ObjectId GetPartsListId(ObjectId networkId)
        {
            // Performs the same lookup as GetPartsListName(ObjectId) but returns the network's
            // PartsListId. ObjectId.Null means not found, so callers should check IsNull before
            // opening the result.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            ObjectId idOutput = ObjectId.Null;
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                try
                {
                    // A failed cast or read here moves control to the Part-based fallback in the
                    // catch block.
                    Autodesk.Civil.DatabaseServices.Entity ent = (Autodesk.Civil.DatabaseServices.Entity)networkId.GetObject(OpenMode.ForRead);
                    if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Network))
                    {
                        Autodesk.Civil.DatabaseServices.Network netwPart = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                        if (netwPart != null)
                        {
                            idOutput = netwPart.PartsListId;
                        }
                    }

                    // The test is an exact type match; a pipe or structure is resolved through its
                    // owning network's PartsListId.
                    if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe) || ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Structure))
                    {
                        Autodesk.Civil.DatabaseServices.Part pipeOrStr = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        if (pipeOrStr != null)
                        {
                            ObjectId netwId = pipeOrStr.NetworkId;
                            Autodesk.Civil.DatabaseServices.Network netwPart = netwId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                            if (netwPart != null)
                            {
                                idOutput = netwPart.PartsListId;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {

                    // This fallback mirrors the one in the name lookup; if it also throws,
                    // idOutput keeps ObjectId.Null.
                    try
                    {
                        //seems to be a pipe or structure (profileview or planview part)
                        Autodesk.Civil.DatabaseServices.Part pipeOrStr = networkId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Part;
                        if (pipeOrStr != null)
                        {
                            ObjectId netwId = pipeOrStr.NetworkId;
                            Autodesk.Civil.DatabaseServices.Network netwPart = netwId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                            if (netwPart != null)
                            {
                                idOutput = netwPart.PartsListId;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                // The transaction is aborted because nothing was modified.
                myTrans.Abort();
            }
            return idOutput;

        }
        #endregion

        #region RulesSection
        /// <summary>
        /// Returns a list of all rulesets by PartType
        /// </summary>
        /// <param name="partType"></param>
        /// <returns></returns>
        public static List<string> GetObjectRules(PartType partType)
        {
            // Lists the rule set style names of the active Civil document for pipes or structures;
            // any other PartType value gives an empty list.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            List<string> outputList = new List<string>();
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                if (partType == PartType.Pipe)
                {
                    // Names are added in the order the PipeRuleSetStyles collection enumerates
                    // them, and duplicates are not filtered.
                    foreach (ObjectId pipeRuleSetId in civilDoc.Styles.PipeRuleSetStyles)
                    {
                        // Each style is read in its own try block, so an unreadable entry is
                        // skipped and the remaining names are still listed.
                        try
                        {
                            Autodesk.Civil.DatabaseServices.Styles.PipeRuleSetStyle rulePipe = pipeRuleSetId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PipeRuleSetStyle;
                            outputList.Add(rulePipe.Name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                else if (partType == PartType.Structure)
                {
                    // The structure branch reads the StructureRuleSetStyles collection in the same
                    // way, skipping entries that fail to open.
                    foreach (ObjectId structureRuleSetId in civilDoc.Styles.StructureRuleSetStyles)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.Styles.StructureRuleSetStyle ruleStructure = structureRuleSetId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.StructureRuleSetStyle;
                            outputList.Add(ruleStructure.Name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                }

                // The transaction is aborted because only reads took place.
                myTrans.Abort();
            }

            return outputList;
        }//end GetObjectRules()

        /// <summary>
        /// Returns the objectId of a rule by the rule name and type and returns ObjectId.Null if nothing found
        /// </summary>
        /// <param name="ruleName"></param>
        /// <param name="partType"></param>
        /// <returns></returns>
        public static ObjectId GetRulesSetStyleIdByNameAndType(string ruleName, PartType partType)
        {
            // Searches the pipe or structure rule set styles for ruleName and returns the ID of
            // the first match. For any other PartType both loops are skipped and ObjectId.Null is
            // returned.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                if (partType == PartType.Pipe)
                {
                    foreach (ObjectId pipeRuleSetId in civilDoc.Styles.PipeRuleSetStyles)
                    {
                        try
                        {

                            Autodesk.Civil.DatabaseServices.Styles.PipeRuleSetStyle rulePipe = pipeRuleSetId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PipeRuleSetStyle;
                            // String == compares ordinally and case-sensitively, so "Basic" does
                            // not match "basic".
                            if (ruleName == rulePipe.Name)
                            {
                                // Returning from inside the using block disposes the transaction
                                // without Commit, which aborts it; only reads were made, so
                                // nothing is lost.
                                return pipeRuleSetId;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                else if (partType == PartType.Structure)
                {
                    foreach (ObjectId structureRuleSetId in civilDoc.Styles.StructureRuleSetStyles)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.Styles.StructureRuleSetStyle ruleStructure = structureRuleSetId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.StructureRuleSetStyle;
                            // The structure names are compared in the same exact, case-sensitive
                            // way, and the first hit wins.
                            if (ruleName == ruleStructure.Name)
                            {
                                return structureRuleSetId;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                myTrans.Abort();
            }

            // This line is reached only when no readable entry matched.
            return ObjectId.Null;
        }//end GetRulesSetStyleIdByNameAndType()

        #endregion

        #region PartStylesSection
        /// <summary>
        /// Returns a list of style names of a certain type
        /// </summary>
        /// <param name="partType"></param>
        /// <returns></returns>
        public static List<string> GetStyleNamesByPartType(PartType partType)
        {
            // Collects pipe or structure style names from the active Civil document's style
            // collections; other PartType values return an empty list.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            List<string> outputList = new List<string>();
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                if (partType == PartType.Pipe)
                {
                    foreach (ObjectId pipeStyleId in civilDoc.Styles.PipeStyles)
                    {

                        // A style that cannot be opened or cast is skipped by the empty catch, and
                        // the loop moves on to the next ID.
                        try
                        {
                            PipeStyle pStyle = pipeStyleId.GetObject(OpenMode.ForRead) as PipeStyle;
                            outputList.Add(pStyle.Name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                else if (partType == PartType.Structure)
                {
                    foreach (ObjectId stStyleId in civilDoc.Styles.StructureStyles)
                    {

                        // Structure styles are handled the same way, one try per entry.
                        try
                        {
                            StructureStyle stStyle = stStyleId.GetObject(OpenMode.ForRead) as StructureStyle;
                            outputList.Add(stStyle.Name);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                }



                // The transaction is aborted because nothing was changed.
                myTrans.Abort();
            }

            return outputList;
        }


        /// <summary>
        /// Returns the objectId of a style by the style name and type and returns ObjectId.Null if nothing found
        /// </summary>
        /// <param name="styleName"></param>
        /// <param name="partType"></param>
        /// <returns></returns>
        public static ObjectId GetStyleIdByNameAndType(string styleName, PartType partType)
        {
            // Looks up a pipe or structure style by exact, case-sensitive name and returns the
            // first matching ID. It returns ObjectId.Null when nothing matches or when partType is
            // neither Pipe nor Structure.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // Start a transaction
            using (Transaction myTrans = acCurDb.TransactionManager.StartTransaction())
            {

                if (partType == PartType.Pipe)
                {
                    foreach (ObjectId pipeStyleId in civilDoc.Styles.PipeStyles)
                    {
                        try
                        {

                            PipeStyle pStyle = pipeStyleId.GetObject(OpenMode.ForRead) as PipeStyle;
                            if (pStyle.Name == styleName)
                            {
                                // The early return disposes the transaction uncommitted; the
                                // lookup only reads, so no change is lost.
                                return pipeStyleId;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                else if (partType == PartType.Structure)
                {
                    foreach (ObjectId stStyleId in civilDoc.Styles.StructureStyles)
                    {
                        try
                        {

                            StructureStyle stStyle = stStyleId.GetObject(OpenMode.ForRead) as StructureStyle;
                            if (stStyle.Name == styleName)
                            {
                                // Returns the first structure style whose name matches, so later
                                // styles with the same name are never reached.
                                return stStyleId;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }



                myTrans.Abort();
            }

            return ObjectId.Null;
        }//end GetStyleIdByNameAndType()

        /// <summary>
        /// Checks if the network objects for a datatype exists in an ObjectIdCollection and returns boolean result
        /// </summary>
        /// <param name="objColl"></param>
        /// <param name="partType"></param>
        /// <returns></returns>
        public static bool CollectionContainsPartType(ObjectIdCollection objColl, Type partType)
        {
            // The result becomes true as soon as one entry has exactly partType as its runtime
            // type, either directly or through the plan view part behind a profile view part. An
            // empty collection gives false.
            bool inputPartsLstContainsStructures = false;

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // The transaction is started on the document's transaction manager, which also makes
            // it the top transaction for the GetObject calls in the loop.
            using (Transaction myTrans = acDoc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objColl)
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity ent = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                    // This is an exact type comparison: passing typeof(Structure) matches
                    // structures, but not subclasses or base types such as Part.
                    if (ent.GetType() == partType)
                    {
                        inputPartsLstContainsStructures = true;
                        // Break stops at the first hit, so later entries are not opened.
                        break;
                    }
                    else if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.ProfileViewPart))
                    {
                        bool isCrossing = false;
                        // A profile view part stands for a plan view pipe or structure.
                        // GetPlanViewPartFromProfilePart maps it back so that the underlying
                        // part's type can be tested against partType.
                        Autodesk.AutoCAD.DatabaseServices.Entity pvPartEnt = GetPlanViewPartFromProfilePart(ent, ref isCrossing).GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                        if (pvPartEnt.GetType() == partType)
                        {
                            inputPartsLstContainsStructures = true;
                            break;
                        }
                    }
                }

                // The transaction is aborted because this is a read-only check.
                myTrans.Abort();

            }

            return inputPartsLstContainsStructures;
        }//end CollectionContainsPartType()
        #endregion

        #region ServicePipesSection

        public static void GetMainPipeVertix(
            ObjectId mainPipeId, 
            Point3d servicePipeStructurePointOnMain, 
            Point3d servicePipeEndPoint,
            Point3dCollection idsMainPipeVertix, 
            Point3dRefCollection intersectPoints ) {

            //currently blocked becasue not working and causing issues
        }

        public static double GetElevOnMainAtPoint(Autodesk.Civil.DatabaseServices.Entity mainPipe, Point2d mainPipePoint)
        {
            double outputElevation = -999.99;
            return outputElevation;
        }

        /// <summary>
        /// Returns Z-Value of the service pipe connection elevation based on the main elevation
        /// </summary>
        /// <param name="mainPipe"></param>
        /// <param name="servicePipe"></param>
        /// <param name="mainElevation"></param>
        /// <param name="elevationMode"></param>
        /// <returns></returns>
        public static double CalculateConnPipeElevation(Autodesk.Civil.DatabaseServices.Entity mainPipe, Autodesk.Civil.DatabaseServices.Entity servicePipe, double mainElevation, AlignMode elevationMode, ref double mainOriginalElevation)
        {
            // The result stays 0 when mainPipe is not exactly a Pipe or when elevationMode is
            // neither atCenter nor atOuterEdge, so callers get 0 instead of an error in those
            // cases.
            double outputElevation = 0;


            if (mainPipe.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
            {
                Pipe mPipe = mainPipe as Pipe;

                switch (elevationMode)
                {
                    // atCenter subtracts half the inner diameter: a mainElevation of 100.00 with
                    // an inner diameter of 0.30 gives 99.85.
                    case AlignMode.atCenter:
                        outputElevation = mainElevation - (mPipe.InnerDiameterOrWidth / 2);
                        break;
                    // atOuterEdge subtracts the full outer diameter: a mainElevation of 100.00
                    // with an outer diameter of 0.35 gives 99.65.
                    case AlignMode.atOuterEdge:
                        outputElevation = mainElevation - mPipe.OuterDiameterOrWidth;
                        break;
                }
            }
            

            return outputElevation;
        }

        /// <summary>
        /// Sets the elevation of a service pipe the same as given by the connected wye-main pipe elevation
        /// </summary>
        /// <param name="mainPipeId"></param>
        /// <param name="servicePipeId"></param>
        public static void SetServiceConnectionElevation(ObjectId mainPipeId, ObjectId servicePipeId, AlignMode elevationMode, double connectionElevationAdjustment)
        {

            // The service pipe is opened for read first to check its type, and upgraded to write
            // further down inside the same transaction.
            using (Transaction myTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
            {

                // Both objects are fetched through the open-close transaction. The main pipe is
                // only read; the service pipe is upgraded further down once it is known to be a
                // Pipe.
                Autodesk.Civil.DatabaseServices.Entity ent = myTrans.GetObject(servicePipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                Autodesk.Civil.DatabaseServices.Entity mainPipEntity = myTrans.GetObject(mainPipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;

                // Only a plain Civil Pipe can act as the main pipe. For anything else the method
                // returns before making any change, and leaving the using block disposes the
                // transaction uncommitted.
                if (mainPipEntity.GetType() != typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    return;
                }

                Pipe mainPipe = mainPipEntity as Pipe;
                // Collects the service pipe's connected structures so they can be recalculated
                // after the pipe's end point moves.
                ObjectIdCollection idsToBeRecalced = new ObjectIdCollection();

                //ckeck if valid object
                if (ent.GetType() == typeof(Autodesk.Civil.DatabaseServices.Pipe))
                {
                    ent.UpgradeOpen();
                    Pipe servicePipe = ent as Pipe;

                    //drop structure id's of service pipes to be recalced as well upon service pipe changed
                    if (servicePipe.StartStructureId != ObjectId.Null) { idsToBeRecalced.Add(servicePipe.StartStructureId); }
                    // The structure IDs are taken before the end point is moved; an end with no
                    // structure adds nothing to the list.
                    if (servicePipe.EndStructureId != ObjectId.Null) { idsToBeRecalced.Add(servicePipe.EndStructureId); }

                    //found end of pipe which has closer distance... the far end point will be skipped cause it belongs to another structure..
                    double distToMainPipeStart = DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.StartPoint);
                    // DistanceToLine measures each service pipe end against the line from the main
                    // pipe's start point to its end point; the smaller distance marks the end that
                    // meets the main pipe.
                    double distToMainPipeEnd = DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.EndPoint);

                    //change the closer one
                    //startpoint closer
                    if (distToMainPipeStart < distToMainPipeEnd) {

                        //get main pipe elevation on connection point and calc service pipe elevation start point
                        double mainElevation = GetElevOnMainAtPoint(mainPipe, new Point2d(servicePipe.StartPoint.X, servicePipe.StartPoint.Y));
                        // The connection Z is the main elevation lowered by the AlignMode offset
                        // that CalculateConnPipeElevation returns.
                        double connElevation = CalculateConnPipeElevation(mainPipe, servicePipe, mainElevation, elevationMode, ref mainElevation);
                        // Only Z changes; X and Y of the start point are kept. For example, a
                        // connElevation of 99.85 with a connectionElevationAdjustment of 0.05
                        // gives a new Z of 99.90.
                        Point3d connPntNew = new Point3d(servicePipe.StartPoint.X, servicePipe.StartPoint.Y, connectionElevationAdjustment + connElevation);

                        servicePipe.StartPoint = connPntNew;
                    }

                    //endpoint closer
                    else
                    {

                        //get main pipe elevation on connection point and calc service pipe elevation end point
                        double mainElevation = GetElevOnMainAtPoint(mainPipe, new Point2d(servicePipe.EndPoint.X, servicePipe.EndPoint.Y));
                        // Equal distances fall into this branch because the test above is strict,
                        // so on a tie the end point is the one moved.
                        double connElevation = CalculateConnPipeElevation(mainPipe, servicePipe, mainElevation, elevationMode, ref mainElevation);
                        Point3d connPntNew = new Point3d(servicePipe.EndPoint.X, servicePipe.EndPoint.Y, connectionElevationAdjustment + connElevation);

                        // Setting EndPoint with the new Z moves only that end of the service pipe;
                        // its start point stays where it was.
                        servicePipe.EndPoint = connPntNew;

                    }

                    //recalc drops of connected structures
                    UpdateStructures(idsToBeRecalced);

                }


                // Commit writes the moved end point. When the service object is not exactly a
                // Pipe, nothing was modified and the commit changes nothing.
                myTrans.Commit();
            }
        }
        #endregion


    }


}
