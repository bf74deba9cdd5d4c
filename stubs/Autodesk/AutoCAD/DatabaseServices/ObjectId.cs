// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): object ids, handles and id collections.
// An ObjectId is the pair (database, handle); the object itself lives in Database's store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public struct Handle : IEquatable<Handle>, IComparable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool IsNull => Value == 0;

        public int CompareTo(Handle other) => Value.CompareTo(other.Value);
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>Upper-case hexadecimal, as the host prints handles.</summary>
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);

        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public static explicit operator long(Handle h) => h.Value;
    }

    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        private readonly Database _db;
        private readonly long _handle;

        internal ObjectId(Database db, long handle)
        {
            _db = db;
            _handle = handle;
        }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => _db == null || _handle == 0;

        /// <summary>The object exists in a live database (erased or not).</summary>
        public bool IsValid => !IsNull && _db.Lookup(_handle) != null;

        public bool IsErased => !IsNull && (Target == null || Target.IsErased);

        public bool IsEffectivelyErased => IsErased;

        public Handle Handle => new Handle(IsNull ? 0 : _handle);

        public Database Database => _db;

        public Database OriginalDatabase => _db;

        internal DBObject Target => IsNull ? null : _db.Lookup(_handle);

        public RXClass ObjectClass => Target == null ? null : RXObject.GetClass(Target.GetType());

        /// <summary>Opens the object through the top transaction of its database, as the host does.</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NullObjectId, "eNullObjectId");
            Transaction tr = _db.TransactionManager.TopTransaction;
            if (tr == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NoActiveTransactions, "eNoActiveTransactions");
            return tr.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
        }

        public int CompareTo(ObjectId other) => _handle.CompareTo(other._handle);
        public bool Equals(ObjectId other) => (IsNull && other.IsNull) || (_db == other._db && _handle == other._handle);
        public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
        public override int GetHashCode() => IsNull ? 0 : _handle.GetHashCode();
        public override string ToString() => "(" + (IsNull ? "0" : _handle.ToString(CultureInfo.InvariantCulture)) + ")";

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public class ObjectIdCollection : IList<ObjectId>, IList, IDisposable
    {
        private readonly List<ObjectId> _items = new List<ObjectId>();

        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] ids)
        {
            _items.AddRange(ids);
        }

        public ObjectId this[int index] { get => _items[index]; set => _items[index] = value; }
        object IList.this[int index] { get => _items[index]; set => _items[index] = (ObjectId)value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => _items;

        public int Add(ObjectId value)
        {
            _items.Add(value);
            return _items.Count - 1;
        }

        void ICollection<ObjectId>.Add(ObjectId item) => _items.Add(item);
        int IList.Add(object value) => Add((ObjectId)value);
        public void Clear() => _items.Clear();
        public bool Contains(ObjectId value) => _items.Contains(value);
        bool IList.Contains(object value) => value is ObjectId id && _items.Contains(id);
        public void CopyTo(ObjectId[] array, int index) => _items.CopyTo(array, index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public int IndexOf(ObjectId value) => _items.IndexOf(value);
        int IList.IndexOf(object value) => value is ObjectId id ? _items.IndexOf(id) : -1;
        public void Insert(int index, ObjectId value) => _items.Insert(index, value);
        void IList.Insert(int index, object value) => _items.Insert(index, (ObjectId)value);
        public bool Remove(ObjectId value) => _items.Remove(value);
        void IList.Remove(object value) => _items.Remove((ObjectId)value);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public IEnumerator<ObjectId> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public void Dispose() { }
    }

    public class DBObjectCollection : IList<DBObject>, IList, IDisposable
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public DBObject this[int index] { get => _items[index]; set => _items[index] = value; }
        object IList.this[int index] { get => _items[index]; set => _items[index] = (DBObject)value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => _items;

        public int Add(DBObject value)
        {
            _items.Add(value);
            return _items.Count - 1;
        }

        void ICollection<DBObject>.Add(DBObject item) => _items.Add(item);
        int IList.Add(object value) => Add((DBObject)value);
        public void Clear() => _items.Clear();
        public bool Contains(DBObject value) => _items.Contains(value);
        bool IList.Contains(object value) => _items.Contains(value as DBObject);
        public void CopyTo(DBObject[] array, int index) => _items.CopyTo(array, index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public int IndexOf(DBObject value) => _items.IndexOf(value);
        int IList.IndexOf(object value) => _items.IndexOf(value as DBObject);
        public void Insert(int index, DBObject value) => _items.Insert(index, value);
        void IList.Insert(int index, object value) => _items.Insert(index, (DBObject)value);
        public bool Remove(DBObject value) => _items.Remove(value);
        void IList.Remove(object value) => _items.Remove(value as DBObject);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public IEnumerator<DBObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public void Dispose() { }
    }
}
