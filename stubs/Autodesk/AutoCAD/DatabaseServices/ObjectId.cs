// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): object ids, handles and id collections.
// An ObjectId is the pair (database, handle); the object itself lives in Database's store.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public struct Handle : IEquatable<Handle>, IComparable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public int CompareTo(Handle other) => Value.CompareTo(other.Value);
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>Upper-case hexadecimal, as the host prints handles.</summary>
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);

        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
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

        public Handle Handle => new Handle(IsNull ? 0 : _handle);

        public Database Database => _db;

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

    /// <summary>A plain list of ids; Add gives the new item's index, as the host's does.</summary>
    public class ObjectIdCollection : List<ObjectId>, IDisposable
    {
        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }

        public new int Add(ObjectId value)
        {
            base.Add(value);
            return Count - 1;
        }

        public void Dispose() { }
    }

    /// <summary>A plain list of objects; Add gives the new item's index, as the host's does.</summary>
    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public new int Add(DBObject value)
        {
            base.Add(value);
            return Count - 1;
        }

        public void Dispose() { }
    }
}
