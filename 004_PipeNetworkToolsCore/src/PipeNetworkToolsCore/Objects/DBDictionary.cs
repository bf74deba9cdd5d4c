/*
 * Wraps one AutoCAD dictionary, identified by its ObjectId, behind the IDBDictionary interface.
 * Each member opens the dictionary for read in a transaction on the active database through
 * UsingTransactionCommit and builds its answer there. Only the id is stored, so every call reads
 * the current state. Entries are split by type: an Xrecord comes back as an XRecord wrapper that
 * keeps its key and this dictionary as parent, and any other entry is wrapped as a nested
 * DBDictionary. A null id makes each lookup return null or an empty list.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects;

public class DBDictionary : DBObject, IDBDictionary
{
    /// <summary>
    /// Id of the wrapped dictionary, set once by the constructor.
    /// </summary>
    private ObjectId _dictId;

    /// <summary>
    /// A dictionary holds no key of its own, so its name is found by scanning the owner's entries
    /// for this id. An ownerless dictionary is reported as the Named Object Dictionary. The result
    /// is null when the id is null, the object is not a dictionary, or no entry matches.
    /// </summary>
    public string Name
    {
        get
        {
            string retVal = null;
            if (!_dictId.IsNull)
            {
                PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(
                    PipeNetworkToolsCore.Classes.AutoCAD.Active.Database,
                    tr =>
                    {
                        var nod = tr.GetObject(_dictId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                        if (nod != null)
                        {
                            if (nod.OwnerId == ObjectId.Null)
                            {
                                retVal = "Named Object Dictionary";
                            }
                            else
                            {
                                var parentDict = tr.GetObject(nod.OwnerId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                                if (parentDict != null)
                                {
                                    // If the id appears under more than one key, the last key in
                                    // enumeration order wins.
                                    foreach (DBDictionaryEntry e in parentDict)
                                    {
                                        if (e.Value == _dictId)
                                        {
                                            retVal = e.Key;
                                        }
                                    }
                                }
                            }
                        }
                    });
            }

            return retVal;
        }
        // Assignments are ignored; the name is always read back from the owner.
        set { }
    }

    /// <summary>
    /// Always 0, whatever the dictionary holds.
    /// </summary>
    public int Count => 0;

    public List<IDBDictionary> Contents
    {
        get
        {
            List<IDBDictionary> retVal = new List<IDBDictionary>();
            if (!_dictId.IsNull)
            {
                PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(
                    PipeNetworkToolsCore.Classes.AutoCAD.Active.Database,
                    tr =>
                    {
                        var nod = tr.GetObject(_dictId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                        if (nod != null)
                        {
                            foreach (DBDictionaryEntry e in nod)
                            {
                                // Every entry that is not an Xrecord is wrapped as a dictionary,
                                // whatever its actual type.
                                if (tr.GetObject(e.Value, OpenMode.ForRead) as Xrecord == null)
                                {
                                    IDBDictionary dic = new DBDictionary(e.Value);
                                    retVal.Add(dic);
                                }
                            }
                        }
                    });
            }

            return retVal;
        }
    }

    public List<IXRecord> XRecords
    {
        get
        {
            List<IXRecord> retVal = new List<IXRecord>();
            if (!_dictId.IsNull)
            {
                PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(
                    PipeNetworkToolsCore.Classes.AutoCAD.Active.Database,
                    tr =>
                    {
                        var nod = tr.GetObject(_dictId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                        if (nod != null)
                        {
                            foreach (DBDictionaryEntry e in nod)
                            {
                                if (tr.GetObject(e.Value, OpenMode.ForRead) as Xrecord != null)
                                {
                                    // The entry key becomes the record name, and this wrapper is
                                    // passed as its parent.
                                    IXRecord x = new XRecord(e.Value, e.Key, this);
                                    retVal.Add(x);
                                }
                            }
                        }
                    });
            }

            return retVal;
        }
    }


    public IXRecord GetXRecordAt(string name)
    {
        IXRecord retVal = null;
        if (!_dictId.IsNull)
        {
            PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(
                PipeNetworkToolsCore.Classes.AutoCAD.Active.Database,
                tr =>
                {
                    var nod = tr.GetObject(_dictId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                    // A missing name, or an entry that is not an Xrecord, returns null.
                    if (nod != null && nod.Contains(name) && tr.GetObject(nod.GetAt(name), OpenMode.ForRead) is Xrecord)
                    {
                        retVal = new XRecord(nod.GetAt(name), nod.NameAt(nod.GetAt(name)), this);
                    }
                });
        }

        return retVal;
    }

    /// <summary>
    /// The index counts all entries from zero in enumeration order, Xrecords or not; e.g. with
    /// entries [dictionary, record], index 1 returns the record, while index 0 or any index past
    /// the end returns null.
    /// </summary>
    public IXRecord GetXRecordAt(int index)
    {
        IXRecord retVal = null;
        if (!_dictId.IsNull)
        {
            PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(
                PipeNetworkToolsCore.Classes.AutoCAD.Active.Database,
                tr =>
                {
                    var nod = tr.GetObject(_dictId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                    DbDictionaryEnumerator de = nod.GetEnumerator();
                    int i = 0;
                    while (de.MoveNext())
                    {
                        if (i == index)
                        {
                            DBDictionaryEntry x = de.Current;
                            if (tr.GetObject(x.Value, OpenMode.ForRead) is Xrecord)
                            {
                                retVal = new XRecord(x.Value, x.Key, this);
                            }
                        }

                        i++;
                    }
                });
        }

        return retVal;
    }

    public DBDictionary(ObjectId dictId) : base(dictId)
    {
        _dictId = dictId;
        // Reading Name here runs the owner lookup once at construction; its result is discarded.
        _ = Name;
    }
}
