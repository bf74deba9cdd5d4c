// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): civil base objects and the
// helper through which the civil stand-in reaches the in-memory database.
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A civil object that is not drawn (styles, part families, ...).</summary>
    public class DBObject : AcDb.DBObject
    {
        public virtual string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>A drawn civil object: a name, a description and a style.</summary>
    public class Entity : AcDb.Entity
    {
        public virtual string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ObjectId StyleId { get; set; }
        public string StyleName
        {
            get => CivilDb.Get<DBObject>(StyleId)?.Name ?? "";
            set { }
        }
    }

    internal static class CivilDb
    {
        /// <summary>Opens the object behind an id (no transaction needed here); null when it is none of T.</summary>
        internal static T Get<T>(ObjectId id) where T : AcDb.DBObject
        {
            if (id.IsNull || !id.IsValid) return null;
            return id.GetObject(OpenMode.ForRead) as T;
        }

        /// <summary>All live objects of type T in a database.</summary>
        internal static IEnumerable<T> ObjectsOf<T>(Database db) where T : AcDb.DBObject
        {
            foreach (var o in db.GetAllObjects())
                if (o is T t && !t.IsErased) yield return t;
        }

        /// <summary>Adds a new object to a database (drawn ones into model space) and returns its id.</summary>
        internal static ObjectId Add(Database db, AcDb.DBObject obj)
        {
            return db.AddNewObject(obj);
        }

        internal static ObjectIdCollection ToIds<T>(IEnumerable<T> objs) where T : AcDb.DBObject
        {
            var ids = new ObjectIdCollection();
            foreach (var o in objs) ids.Add(o.ObjectId);
            return ids;
        }
    }
}
