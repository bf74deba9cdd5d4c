// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): dictionaries (named-object dictionary,
// extension dictionaries, style dictionaries) and xrecords. Entry names compare without case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private List<KeyValuePair<string, long>> _entries = new List<KeyValuePair<string, long>>();

        private IEnumerable<KeyValuePair<string, long>> Live() =>
            _entries.Where(e => _db?.Lookup(e.Value) is DBObject o && !o.IsErased);

        private int Find(string key) =>
            _entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && _db?.Lookup(e.Value) is DBObject o && !o.IsErased);

        public bool Contains(string searchKey) => Find(searchKey) >= 0;

        public ObjectId GetAt(string entryName)
        {
            int i = Find(entryName);
            if (i < 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
            return new ObjectId(_db, _entries[i].Value);
        }

        public string NameAt(ObjectId id)
        {
            foreach (KeyValuePair<string, long> e in Live())
                if (e.Value == id.Handle.Value)
                    return e.Key;
            throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
        }

        /// <summary>Adds the object under the name (a new object joins the database), replacing an entry of that name.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            AssertWriteEnabled();
            if (_db == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase, "eNotInDatabase");
            if (newValue._db == null)
                _db.AddObject(newValue, _handle);
            else
                newValue._ownerHandle = _handle;
            if (newValue is INamedStyle named)
                named.SetName(searchKey);
            int i = Find(searchKey);
            if (i >= 0)
            {
                DBObject old = _db.Lookup(_entries[i].Value);
                if (old != null && old != newValue)
                    old._erased = true;
                _entries[i] = new KeyValuePair<string, long>(searchKey, newValue._handle);
            }
            else
                _entries.Add(new KeyValuePair<string, long>(searchKey, newValue._handle));
            return newValue.ObjectId;
        }

        public ObjectId Remove(string key)
        {
            ObjectId id = GetAt(key);
            AssertWriteEnabled();
            _entries.RemoveAll(e => e.Value == id.Handle.Value);
            return id;
        }

        public void Remove(ObjectId id)
        {
            AssertWriteEnabled();
            if (_entries.RemoveAll(e => e.Value == id.Handle.Value) == 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
        }

        /// <summary>The entry of this name, created (outside any transaction) when missing.</summary>
        internal ObjectId EnsureEntry(string name, Func<DBObject> create)
        {
            int i = Find(name);
            if (i >= 0)
                return new ObjectId(_db, _entries[i].Value);
            DBObject obj = create();
            _db.AddObject(obj, _handle);
            if (obj is INamedStyle named)
                named.SetName(name);
            _entries.Add(new KeyValuePair<string, long>(name, obj._handle));
            return obj.ObjectId;
        }

        /// <summary>
        /// Entries come out in the order they were added or read from the file, and a replaced name
        /// keeps its place. AutoCAD's dictionary yields them sorted by key. The list is copied
        /// here, so changes made while enumerating are not seen.
        /// </summary>
        public DbDictionaryEnumerator GetEnumerator() =>
            new DbDictionaryEnumerator(Live().Select(e => new DBDictionaryEntry(e.Key, new ObjectId(_db, e.Value))).ToList());

        IEnumerator<DBDictionaryEntry> IEnumerable<DBDictionaryEntry>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            foreach (KeyValuePair<string, long> e in _entries)
                f.Write("Entry", e.Key + "," + new Handle(e.Value));
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _entries = f.ReadAll("Entry").Select(s =>
            {
                int c = s.LastIndexOf(',');
                return new KeyValuePair<string, long>(s.Substring(0, c), DwgFiler.ParseHandle(s.Substring(c + 1)));
            }).ToList();
        }
    }

    public sealed class DbDictionaryEnumerator : IEnumerator<DBDictionaryEntry>
    {
        private readonly List<DBDictionaryEntry> _entries;
        private int _i = -1;

        internal DbDictionaryEnumerator(List<DBDictionaryEntry> entries)
        {
            _entries = entries;
        }

        public DBDictionaryEntry Current => _entries[_i];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_i < _entries.Count;
        public void Reset() => _i = -1;
        public void Dispose() { }
    }

    /// <summary>A style kept in a dictionary whose Name follows its entry name.</summary>
    internal interface INamedStyle
    {
        void SetName(string name);
    }

    public class Xrecord : DBObject, IEnumerable<TypedValue>
    {
        private List<TypedValue> _data = new List<TypedValue>();

        public ResultBuffer Data
        {
            get => _data.Count == 0 ? null : new ResultBuffer(_data.ToArray());
            set
            {
                AssertWriteEnabled();
                _data = value == null ? new List<TypedValue>() : value.AsArray().ToList();
            }
        }

        public IEnumerator<TypedValue> GetEnumerator() => _data.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            foreach (TypedValue tv in _data)
                f.Write("Data", tv);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _data = f.ReadAll("Data").Select(f.ParseTypedValue).ToList();
        }
    }
}
