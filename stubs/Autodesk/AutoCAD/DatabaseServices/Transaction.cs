// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): transactions and the transaction manager.
// A transaction keeps a snapshot (DBObject.WriteFields) of every object the first time it opens it for
// write, and the objects added while it runs; Abort (or Dispose without Commit) restores the snapshots and
// removes the added objects. A nested transaction hands both to its outer one when it commits.
// Open-close transactions work the same but never become the top transaction.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TransactionManager
    {
        private readonly Database _db;
        private readonly List<Transaction> _stack = new List<Transaction>();
        internal readonly List<Transaction> Active = new List<Transaction>();

        protected internal TransactionManager(Database db)
        {
            _db = db;
        }

        public Transaction TopTransaction => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        public Transaction StartTransaction()
        {
            Transaction tr = new Transaction(this, TopTransaction);
            _stack.Add(tr);
            Active.Add(tr);
            return tr;
        }

        public OpenCloseTransaction StartOpenCloseTransaction()
        {
            OpenCloseTransaction tr = new OpenCloseTransaction(this);
            Active.Add(tr);
            return tr;
        }

        internal Database Database => _db;

        internal void End(Transaction tr)
        {
            _stack.Remove(tr);
            Active.Remove(tr);
        }

        /// <summary>Opens a read-open object for write (UpgradeOpen), in the transaction that opened it.</summary>
        internal void OpenForWrite(DBObject obj)
        {
            Transaction tr = Active.LastOrDefault(t => t.Holds(obj)) ?? TopTransaction;
            if (tr == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NoActiveTransactions, "eNoActiveTransactions");
            tr.Open(obj, OpenMode.ForWrite);
        }

        /// <summary>A new object joined the database: the top transaction owns it (removed again on abort).</summary>
        internal void ObjectAdded(DBObject obj)
        {
            Transaction tr = TopTransaction ?? Active.LastOrDefault();
            if (tr != null)
                tr.AddNewlyCreatedDBObject(obj, true);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly TransactionManager _tm;
        private readonly Transaction _outer;
        private readonly Dictionary<long, DwgFiler> _snapshots = new Dictionary<long, DwgFiler>();
        private readonly HashSet<DBObject> _added = new HashSet<DBObject>();
        private readonly HashSet<DBObject> _opened = new HashSet<DBObject>();
        private bool _ended;

        internal Transaction(TransactionManager tm, Transaction outer)
        {
            _tm = tm;
            _outer = outer;
        }

        internal bool Holds(DBObject obj) => _opened.Contains(obj);

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            CheckActive();
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NullObjectId, "eNullObjectId");
            DBObject obj = id.Target;
            if (obj == null || (obj.IsErased && !openErased))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.WasErased, "eWasErased");
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity ent && ent.IsOnLockedLayer())
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.OnLockedLayer, "eOnLockedLayer");
            Open(obj, mode);
            return obj;
        }

        internal void Open(DBObject obj, OpenMode mode)
        {
            _opened.Add(obj);
            if (mode == OpenMode.ForWrite)
            {
                if (!_added.Contains(obj) && !_snapshots.ContainsKey(obj._handle))
                {
                    DwgFiler f = new DwgFiler(obj._db);
                    obj.WriteFields(f);
                    _snapshots[obj._handle] = f;
                }
                obj._openMode = OpenMode.ForWrite;
            }
            else if (obj._openMode == null)
                obj._openMode = OpenMode.ForRead;
        }

        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            CheckActive();
            foreach (Transaction other in _tm.Active)
                other._added.Remove(obj);
            if (obj._db == null)
                return;
            if (add)
            {
                _added.Add(obj);
                _opened.Add(obj);
                obj._openMode = OpenMode.ForWrite;
            }
            else
                obj._db.RemoveObject(obj);
        }

        /// <summary>
        /// Commit does not check that this is the top transaction, whereas AutoCAD requires nested
        /// transactions to end innermost first.
        /// </summary>
        public virtual void Commit()
        {
            CheckActive();
            Transaction outer = _outer != null && !_outer._ended ? _outer : null;
            if (outer != null)
            {
                foreach (KeyValuePair<long, DwgFiler> s in _snapshots)
                    if (!outer._snapshots.ContainsKey(s.Key))
                        outer._snapshots[s.Key] = s.Value;
                outer._added.UnionWith(_added);
                outer._opened.UnionWith(_opened);
            }
            Close();
        }

        public virtual void Abort()
        {
            if (_ended)
                return;
            foreach (DBObject obj in _added)
                obj._db?.RemoveObject(obj);
            foreach (KeyValuePair<long, DwgFiler> s in _snapshots)
            {
                DBObject obj = _tm.Database.Lookup(s.Key);
                if (obj != null)
                    obj.ReadFields(s.Value);
            }
            Close();
        }

        private void Close()
        {
            _ended = true;
            _tm.End(this);
            foreach (DBObject obj in _opened)
                if (!_tm.Active.Any(t => t.Holds(obj)))
                    obj._openMode = null;
        }

        private void CheckActive()
        {
            if (_ended)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotTopTransaction, "eTransactionEnded");
        }

        public void Dispose()
        {
            if (!_ended)
                Abort();
        }
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager tm) : base(tm, null) { }
    }
}
