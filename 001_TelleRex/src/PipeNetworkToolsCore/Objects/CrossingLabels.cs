/*
 * Keeps the current drawing's crossing labels in two lists held in the document's UserData table,
 * one for live labels and one for labels marked deleted, and persists the live list into the
 * drawing database. The Crossings and DeletedCrossings getters create and store an empty list on
 * first use, so Add and Remove change those stored lists in place.
 * SaveLabelDataToExtensionDictionary registers an application name, then rewrites one Xrecord per
 * label inside the extension dictionary of a single Xrecord in the named objects dictionary, and
 * GetLabelDataFromExtensionDictionary reads them back. Changes are announced through
 * CrossingChangedEventHandler, and many steps turn undo recording off while they run.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AcCore = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PipeNetworkToolsCore.Objects
{    
    public static class CrossingLabels
    {
        /// <summary>
        /// Key of the Xrecord in the drawing's named objects dictionary whose extension dictionary
        /// holds one Xrecord per saved label.
        /// </summary>
        public const string CrossingAppName = "MelmevexCrossingLabels";
        /// <summary>
        /// UserData key of the live label list; it is also sent as the Command of the events raised
        /// by Add, Remove and the Crossings setter.
        /// </summary>
        internal const string crossingsKey = "MelmevexCrossings";
        /// <summary>
        /// UserData key of the list of labels that Remove has recorded as deleted.
        /// </summary>
        internal const string deletedCrossingsKey = "MelmevexDelCrossings";

        /// <summary>
        /// The live list is held only in memory in the document's UserData; it reaches the drawing
        /// file through SaveLabelDataToExtensionDictionary.
        /// </summary>
        public static List<CrossingLabel> Crossings
        {
            get
            {
                try
                {
                    var doc = AcCore.DocumentManager.CurrentDocument;
                    if (doc != null)
                    {
                        doc.Database.DisableUndoRecording(true);
                        Hashtable ht = doc.UserData;
                        // The as cast yields null both when the key is absent and when it holds
                        // something other than a label list.
                        var labeldata = ht[crossingsKey] as List<CrossingLabel>;
                        if (labeldata == null)
                        {
                            labeldata = new List<CrossingLabel>();
                            // The new list is stored only when the key is absent; once stored,
                            // later reads return this same instance, which lets callers such as
                            // Add change it in place.
                            if (!ht.ContainsKey(crossingsKey))
                            {
                                ht.Add(crossingsKey, labeldata);
                            }
                        }
                        doc.Database.DisableUndoRecording(false);
                        return labeldata as List<CrossingLabel>;
                    }
                    // With no current document an empty list is returned that is not stored
                    // anywhere, so changes made to it are not kept.
                    return new List<CrossingLabel>();
                    
                }
                catch (Exception)
                {
                    // Any failure gives null instead of a list, so callers that use the result end
                    // up in their own catch blocks.
                    return null;
                }

            }
            set
            {
                try
                {
                    var doc = AcCore.DocumentManager.CurrentDocument;
                    var db = doc.Database;
                    doc.Database.DisableUndoRecording(true);
                    Hashtable ht = doc.UserData;
                    // An absent key and a key holding null both read as null here; for an absent
                    // key Add inserts the value.
                    if (ht[crossingsKey] == null)
                    {
                        ht.Add(crossingsKey, value);
                    }
                    else
                    {
                        ht[crossingsKey] = value;
                    }
                    // Handlers receive a Saved change with the Crossings key as its Command.
                    OnCrossingChanged(new PipeNetworkEventArgs() { Command = crossingsKey, Change = EventMods.Saved });
                    doc.Database.DisableUndoRecording(false);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Labels that Remove has recorded; Add takes a label back out of this list. Unlike
        /// Crossings, this getter does not check for a missing document, so that case lands in the
        /// catch and gives null.
        /// </summary>
        public static List<CrossingLabel> DeletedCrossings
        {
            get
            {
                try
                {
                    var doc = AcCore.DocumentManager.CurrentDocument;
                    doc.Database.DisableUndoRecording(true);
                    Hashtable ht = doc.UserData;
                    var labeldata = ht[deletedCrossingsKey] as List<CrossingLabel>;
                    if (labeldata == null)
                    {
                        labeldata = new List<CrossingLabel>();
                        if (!ht.ContainsKey(deletedCrossingsKey))
                        {
                            ht.Add(deletedCrossingsKey, labeldata);
                        }
                    }
                    doc.Database.DisableUndoRecording(false);
                    return labeldata as List<CrossingLabel>;
                }
                catch (Exception)
                {
                    return null;
                }

            }
            set
            {
                try
                {
                    var doc = AcCore.DocumentManager.CurrentDocument;
                    doc.Database.DisableUndoRecording(true);
                    Hashtable ht = doc.UserData;
                    if (ht[deletedCrossingsKey] == null)
                    {
                        ht.Add(deletedCrossingsKey, value);
                    }
                    else
                    {
                        ht[deletedCrossingsKey] = value;
                    }
                    OnCrossingChanged(new PipeNetworkEventArgs() { Command = deletedCrossingsKey, Change = EventMods.Saved });
                    doc.Database.DisableUndoRecording(false);
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Finds or creates the single Xrecord stored under CrossingAppName in the named objects
        /// dictionary and returns its ObjectId; callers reopen it by that id in their own
        /// transaction.
        /// </summary>
        public static ObjectId CreateLabelDataExtensionDictionary()
        {
            Xrecord xrec = null;
            try
            {
                var doc = AcCore.DocumentManager.CurrentDocument;
                var db = doc.Database;

                doc.Database.DisableUndoRecording(true);

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary namedObjDict =
                      tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead)
                        as DBDictionary;

                    if (namedObjDict != null)
                    {
                        // If the dictionary exists see if our entry exists
                        if (namedObjDict.Contains(CrossingAppName))
                        {
                            // If the item exists, get it
                            xrec = tr.GetObject(namedObjDict.GetAt(CrossingAppName), OpenMode.ForRead) as Xrecord;
                        }
                        else
                        {
                            // Otherwise create a new Xrecord and add it as an entry
                            xrec = new Xrecord();

                            // The dictionary was opened for read, so it must be upgraded to write
                            // before SetAt can add the entry.
                            namedObjDict.UpgradeOpen();
                            namedObjDict.SetAt(CrossingAppName, xrec);
                            // Registering the new Xrecord with the transaction lets the commit add
                            // it to the database.
                            tr.AddNewlyCreatedDBObject(xrec, true);

                            // Only a newly created Xrecord gets an extension dictionary here; an
                            // existing one is returned as found, which is why the reader checks
                            // for a null extension dictionary.
                            xrec.CreateExtensionDictionary();
                        }
                    }
                    tr.Commit();
                }
                doc.Database.DisableUndoRecording(false);
            }
            catch (Exception)
            {
            }
            return xrec.ObjectId;
        }

        /// <summary>
        /// Rebuilds labels from the saved Xrecords, each from the XData of one entry. Because it
        /// calls CreateLabelDataExtensionDictionary first, reading a drawing that has never been
        /// saved to adds the empty container Xrecord to it.
        /// </summary>
        public static List<CrossingLabel> GetLabelDataFromExtensionDictionary()
        {
            Document doc = AcCore.DocumentManager.CurrentDocument;
            Database db = doc.Database;
            var labelList = new List<CrossingLabel>();
            try
            {
                ObjectId dicId = CreateLabelDataExtensionDictionary();

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Xrecord xrec = tr.GetObject(dicId, OpenMode.ForRead) as Xrecord;

                    if (xrec != null && xrec.ExtensionDictionary != ObjectId.Null)
                    {
                        DBDictionary extDict = tr.GetObject(xrec.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                        var dictEnumerator = extDict.GetEnumerator();
                        while (dictEnumerator.MoveNext())
                        {
                            var entry = dictEnumerator.Current;
                            var record = tr.GetObject(entry.Value, OpenMode.ForRead) as Xrecord;
                            try
                            {
                                // An entry whose XData cannot be turned into a label is skipped by
                                // the inner catch, so one bad record does not stop the rest from
                                // loading.
                                var lbl = new CrossingLabel(record.XData);
                                // Labels equal to one already read, by CrossingLabel's own
                                // equality, are not added again.
                                if (!labelList.Contains(lbl))
                                {
                                    labelList.Add(lbl);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    tr.Commit();
                }
            }
            catch (Exception)
            {
            }
            // After an outer failure this returns whatever labels were read before it, possibly
            // none.
            return labelList;
        }

        /// <summary>
        /// Replaces every saved label record with the current Crossings list and returns the
        /// container Xrecord's id.
        /// </summary>
        public static ObjectId SaveLabelDataToExtensionDictionary()
        {
            var doc = AcCore.DocumentManager.CurrentDocument;

            var db = doc.Database;

            // The application name is registered only when there is at least one label. The first
            // value of that label's result buffer is taken as the registered application name,
            // since XData may only use names present in the RegApp table.
            if (Crossings != null && Crossings.Count > 0)
                AddRegApp(Crossings[0].AsResultBuffer.AsArray()[0].Value.ToString());
            ObjectId dicId = CreateLabelDataExtensionDictionary();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Xrecord xrec = tr.GetObject(dicId, OpenMode.ForWrite) as Xrecord;
                try
                {
                    // Remove all
                    var extDict = tr.GetObject(xrec.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                    // The entries are copied to a list first because the loop removes entries from
                    // extDict, which would disturb an enumerator over the dictionary itself.
                    var dictEnumerator = extDict.Cast<DBDictionaryEntry>().ToList().GetEnumerator();
                    while (dictEnumerator.MoveNext())
                    {
                        var entry = dictEnumerator.Current;
                        var record = tr.GetObject(entry.Value, OpenMode.ForWrite) as Xrecord;
                        try
                        {
                            // The record is taken out of the dictionary and erased; each failure
                            // is swallowed, so some entries may outlive this pass.
                            extDict.Remove(record.ObjectId);
                            record.Erase();
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Now write/update all
                    foreach (var label in Crossings)
                    {
                        Xrecord labelData = new Xrecord();
                        // A key that survived the clearing pass, or a repeated ID, has its older
                        // record removed and erased so SetAt takes the key fresh; for two labels
                        // whose ID prints as 7, the second replaces the first and only one record
                        // is kept.
                        if (extDict.Contains(label.ID.ToString()))
                        {
                            var id = extDict.GetAt(label.ID.ToString());
                            extDict.Remove(label.ID.ToString());
                            (tr.GetObject(id, OpenMode.ForWrite) as Xrecord).Erase();
                        }
                        extDict.SetAt(label.ID.ToString(), labelData);
                        tr.AddNewlyCreatedDBObject(labelData, true);
                        // Each label record gets an extension dictionary of its own, though
                        // nothing is stored in it here.
                        labelData.CreateExtensionDictionary();
                        var rb = label.AsResultBuffer;
                        labelData.UpgradeOpen();
                        // XData may only name applications in the RegApp table, which is why
                        // AddRegApp runs before this loop.
                        labelData.XData = rb;
                    }
                }
                catch (Exception ex)
                {
                    // The error is only printed; the transaction is still committed, so records
                    // written before the failure are kept.
                    doc.Editor.WriteMessage(Environment.NewLine + ex.Message);
                }

                tr.Commit();
            }
            return dicId;
        }

        /// <summary>
        /// Adds regAppname to the drawing's RegApp table if it is not already there; calling it
        /// again with the same name changes nothing.
        /// </summary>
        public static void AddRegApp(string regAppname)
        {
            Document doc = AcCore.DocumentManager.CurrentDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                if (!rat.Has(regAppname))
                {
                    // The table is upgraded to write only when a record must be added, so a name
                    // already present needs only a read.
                    rat.UpgradeOpen();
                    // Create our new app Id and enter it int the table
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppname;
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
                // Commit the changes and dispose of the transaction

                tr.Commit();
            }
        }

        /// <summary>
        /// Brings a label into the live list, first taking it off the deleted list. A label already
        /// present is not added twice and raises no event.
        /// </summary>
        public static void Add(CrossingLabel labelToAdd)
        {
            try
            {
                var doc = AcCore.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                // Each property read goes through the getter, which returns the stored list, so
                // this Remove changes the document's own list.
                if (DeletedCrossings.Contains(labelToAdd))
                {
                    DeletedCrossings.Remove(labelToAdd);
                }
                if (!Crossings.Contains(labelToAdd))
                {
                    Crossings.Add(labelToAdd);
                    OnCrossingChanged(new PipeNetworkEventArgs() { Command = crossingsKey, Change = EventMods.Added });
                }
                doc.Database.DisableUndoRecording(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records the label as deleted and drops it from the live list unless its Keep flag is
        /// set. A kept label stays in Crossings while also sitting in DeletedCrossings; the Removed
        /// event fires in both cases, but only if the label was in Crossings.
        /// </summary>
        public static void Remove(CrossingLabel labelToRemove)
        {
            try
            {
                var doc = AcCore.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                if (!DeletedCrossings.Contains(labelToRemove))
                {
                    DeletedCrossings.Add(labelToRemove);
                }
                if (Crossings.Contains(labelToRemove))
                {
                    if (!labelToRemove.Keep)
                    {
                        Crossings.Remove(labelToRemove);
                    }
                    OnCrossingChanged(new PipeNetworkEventArgs() { Command = crossingsKey, Change = EventMods.Removed });
                }
                doc.Database.DisableUndoRecording(false);
            }
            catch (Exception)
            {
            }
        }

        public static event EventHandler<PipeNetworkEventArgs> CrossingChangedEventHandler;

        /// <summary>
        /// Raises the change event with the live Crossings list as sender rather than the class.
        /// </summary>
        public static void OnCrossingChanged(PipeNetworkEventArgs e)
        {
            // Copying the delegate first means a handler unsubscribing between the null check and
            // the call cannot cause a null invocation.
            var handler = CrossingChangedEventHandler;
            if (handler != null)
            {
                var doc = AcCore.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                handler(Crossings, e);
                doc.Database.DisableUndoRecording(false);
            }
        }
    }
}
