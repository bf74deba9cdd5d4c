/*
 * Wraps an existing xrecord given by its ObjectId and keeps the name and parent dictionary passed
 * in. The base DBObject is built from the same id.
 */
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;

namespace PipeNetworkToolsCore.Objects
{
    public class XRecord : DBObject, IXRecord
    {
        private IDBDictionary _parentDict;
        private string _xrecordName;
        public IDBDictionary ParentDictionary { get { return this._parentDict; } }
        public string Name { get { return this._xrecordName; } }

        public bool Exists
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Nothing here checks that name or parentDict match the xrecord behind xrecordId.
        /// </summary>
        public XRecord(ObjectId xrecordId, string name, IDBDictionary parentDict) : base(xrecordId)
        {
            _parentDict = parentDict;
            _xrecordName = name;
            ObjectId = xrecordId;
        }
    }
}
