using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces.Collections;
using Active = PipeNetworkToolsCore.Classes.AutoCAD.Active;

namespace CysaVia
{
    /// <summary>
    /// A collection of collectibles kept in the active drawing: a dictionary under the collection
    /// key in the named objects dictionary holds one Xrecord per collectible (entry name = its ID),
    /// each made of "Key=value" texts. The collection is read on first use and written on every
    /// change.
    /// </summary>
    public abstract class PnptStyleCollectionBase : ICollectionBase, IEnumerable<ICollectible>
    {
        private readonly string _key;
        protected List<ICollectible> collectibles;

        protected PnptStyleCollectionBase(string key)
        {
            _key = key;
        }

        /// <summary>The dictionary key and the type of collectible stored under it.</summary>
        public abstract List<KeyValuePair<string, Type>> CollectibleKeys { get; }

        /// <summary>Set while a change is made in several steps; Modified is not raised meanwhile.</summary>
        protected bool IsModifying { get; set; }

        public event EventHandler Modified;

        protected void OnModified()
        {
            if (!IsModifying)
            {
                Modified?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Count => GetCollectibles().Count;

        /// <summary>
        /// Reads the collection on first use. The list is in place before reading, so code that
        /// reaches back into the collection while it loads sees what is loaded so far.
        /// </summary>
        protected List<ICollectible> GetCollectibles()
        {
            if (collectibles == null)
            {
                collectibles = new List<ICollectible>();
                collectibles.AddRange(ReadFromDrawing(_key));
            }
            return collectibles;
        }

        protected virtual List<ICollectible> ReadFromDrawing(string styleKey)
        {
            return ReadFromDrawing();
        }

        /// <summary>Every collectible stored under the collection keys of the active drawing.</summary>
        protected List<ICollectible> ReadFromDrawing()
        {
            var retVal = new List<ICollectible>();
            Database db = Active.Database;
            if (db == null)
            {
                return retVal;
            }
            foreach (var keyPair in CollectibleKeys)
            {
                var records = new List<List<KeyValuePair<string, object>>>();
                using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                    if (!nod.Contains(keyPair.Key) || !(tr.GetObject(nod.GetAt(keyPair.Key), OpenMode.ForRead) is DBDictionary dict))
                    {
                        continue;
                    }
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        if (tr.GetObject(entry.Value, OpenMode.ForRead) is Xrecord xrec && xrec.Data != null)
                        {
                            records.Add(ToKeyValues(xrec.Data));
                        }
                    }
                }
                // Converted after the read transaction, since building an object may open others.
                foreach (var data in records)
                {
                    try
                    {
                        ICollectible item = ConvertXrecordDataToCollectible(data, keyPair);
                        if (item != null)
                        {
                            retVal.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                        // A record that cannot be read back is left out.
                    }
                }
            }
            return retVal;
        }

        /// <summary>"Key=value" texts split at the first '='; other values are keyed by their group code.</summary>
        private static List<KeyValuePair<string, object>> ToKeyValues(ResultBuffer data)
        {
            var retVal = new List<KeyValuePair<string, object>>();
            foreach (TypedValue tv in data)
            {
                string text = tv.Value as string;
                int pos = text?.IndexOf('=') ?? -1;
                retVal.Add(pos > 0
                    ? new KeyValuePair<string, object>(text.Substring(0, pos), text.Substring(pos + 1))
                    : new KeyValuePair<string, object>(tv.TypeCode.ToString(), tv.Value));
            }
            return retVal;
        }

        protected abstract ICollectible ConvertXrecordDataToCollectible(List<KeyValuePair<string, object>> data, KeyValuePair<string, Type> contentKeyPair);

        /// <summary>A new collectible of the collection's type with the name; it is not added.</summary>
        public virtual ICollectible NewCollectible(string collectibleName = "")
        {
            var item = (ICollectible)Activator.CreateInstance(CollectibleKeys[0].Value);
            if (item is CollectibleBase cb)
            {
                cb.Name = collectibleName;
            }
            return item;
        }

        public void Add(ICollectible item)
        {
            if (item == null)
            {
                return;
            }
            GetCollectibles().Add(item);
            WriteRecord(_key, item);
            OnModified();
        }

        /// <summary>
        /// Writes the changed collectible back: it replaces the one with the same ID, or is added
        /// when there is none.
        /// </summary>
        public void Update(ICollectible item)
        {
            if (item == null)
            {
                return;
            }
            var list = GetCollectibles();
            int index = list.FindIndex(x => ReferenceEquals(x, item) || IdOf(x) == IdOf(item));
            if (index >= 0)
            {
                list[index] = item;
            }
            else
            {
                list.Add(item);
            }
            WriteRecord(_key, item);
        }

        protected void Remove(int index)
        {
            var list = GetCollectibles();
            ICollectible item = list[index];
            list.RemoveAt(index);
            RemoveRecord(_key, IdOf(item).ToString());
            OnModified();
        }

        /// <summary>Replaces everything stored under the key with the given collectibles.</summary>
        protected void SaveToDrawing(List<ICollectible> items, string styleKey)
        {
            UsingDictionary(styleKey, (tr, dict) =>
            {
                foreach (string name in dict.Cast<DBDictionaryEntry>().Select(e => e.Key).ToList())
                {
                    tr.GetObject(dict.GetAt(name), OpenMode.ForWrite).Erase();
                    dict.Remove(name);
                }
                foreach (var item in items)
                {
                    SetRecord(tr, dict, item);
                }
            });
        }

        private void WriteRecord(string styleKey, ICollectible item)
        {
            UsingDictionary(styleKey, (tr, dict) => SetRecord(tr, dict, item));
        }

        private void RemoveRecord(string styleKey, string name)
        {
            UsingDictionary(styleKey, (tr, dict) =>
            {
                if (dict.Contains(name))
                {
                    tr.GetObject(dict.GetAt(name), OpenMode.ForWrite).Erase();
                    dict.Remove(name);
                }
            });
        }

        private static void SetRecord(Transaction tr, DBDictionary dict, ICollectible item)
        {
            object record = item is CollectibleBase cb ? cb.ToXRecord()
                : item is CollectibleLabelBase lb ? lb.ToXRecord(dict) : null;
            if (!(record is Xrecord xrec))
            {
                return;
            }
            string name = IdOf(item).ToString();
            if (dict.Contains(name))
            {
                tr.GetObject(dict.GetAt(name), OpenMode.ForWrite).Erase();
                dict.Remove(name);
            }
            dict.SetAt(name, xrec);
            tr.AddNewlyCreatedDBObject(xrec, true);
        }

        /// <summary>Opens (creating when missing) the collection's dictionary for write and commits.</summary>
        private static void UsingDictionary(string styleKey, Action<Transaction, DBDictionary> action)
        {
            Database db = Active.Database;
            if (db == null)
            {
                return;
            }
            PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(db, tr =>
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary dict;
                if (nod.Contains(styleKey))
                {
                    dict = (DBDictionary)tr.GetObject(nod.GetAt(styleKey), OpenMode.ForWrite);
                }
                else
                {
                    dict = new DBDictionary();
                    nod.SetAt(styleKey, dict);
                    tr.AddNewlyCreatedDBObject(dict, true);
                }
                action(tr, dict);
            });
        }

        private static long IdOf(ICollectible item)
        {
            return item?.ID ?? 0;
        }

        public IEnumerator<ICollectible> GetEnumerator()
        {
            return GetCollectibles().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
