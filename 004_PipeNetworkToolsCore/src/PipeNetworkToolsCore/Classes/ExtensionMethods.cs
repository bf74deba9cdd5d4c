/*
 * Extension helpers that read typed AutoCAD objects out of id collections, plus a substring test
 * with a chosen comparison. The three OfType overloads share one pipeline: get the runtime class
 * of T, keep the ids whose class derives from it, then open each id through the given transaction
 * and cast it. The result is lazily evaluated, so objects are opened only while it is enumerated,
 * and the transaction must still be active at that point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace PipeNetworkToolsCore.Classes {
    public static class ExtensionMethods {
        public static IEnumerable<T> OfType<T>(this IEnumerable<ObjectId> enumerable, Transaction tr, OpenMode openMode = OpenMode.ForRead)
    where T : DBObject {
            // Filtering on ObjectClass before GetObject means only ids of T or a subclass are
            // opened, so the cast in Select never meets an unrelated type.
            var rxClass = RXObject.GetClass(typeof(T));
            return enumerable.Cast<ObjectId>()
                .Where(objectId => { var id = objectId; return id.ObjectClass.IsDerivedFrom(rxClass); })
                .Select(objectId => (T)tr.GetObject(objectId, openMode));
        }

        public static IEnumerable<T> OfType<T>(this ObjectIdCollection enumerable, Transaction tr, OpenMode openMode = OpenMode.ForRead)
            where T : DBObject {
            var rxClass = RXObject.GetClass(typeof(T));
            return enumerable.Cast<ObjectId>()
                .Where(objectId => { var id = objectId; return id.ObjectClass.IsDerivedFrom(rxClass); })
                .Select(objectId => (T)tr.GetObject(objectId, openMode));
        }

        public static IEnumerable<T> OfType<T>(this Autodesk.Civil.DatabaseServices.Styles.LabelStyleCollection enumerable,
                                               Transaction tr, OpenMode openMode = OpenMode.ForRead)
            where T : DBObject {
            var rxClass = RXObject.GetClass(typeof(T));
            return enumerable.Cast<ObjectId>()
                .Where(objectId => { var id = objectId; return id.ObjectClass.IsDerivedFrom(rxClass); })
                .Select(objectId => (T)tr.GetObject(objectId, openMode));
        }

        /// <summary>
        /// An empty value always matches, because IndexOf returns 0 for it.
        /// </summary>
        public static bool Contains(this string str, string value, System.StringComparison comparisonType) {
            return str.IndexOf(value, comparisonType) != -1;
        }

    }
}
