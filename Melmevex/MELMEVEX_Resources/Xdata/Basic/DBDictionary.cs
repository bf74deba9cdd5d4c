using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces;

namespace MELMEVEX_Resources.Xdata.Basic
{
    /// <summary>A dictionary of the drawing (e.g. an object's extension dictionary), known by its id.</summary>
    public class DBDictionary : IDBDictionary
    {
        public DBDictionary(ObjectId dictionaryId)
        {
            DictionaryId = dictionaryId;
        }

        /// <summary>Null when the object has no such dictionary.</summary>
        public ObjectId DictionaryId { get; }
    }
}
