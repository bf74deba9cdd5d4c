/*
 * Extensions for merging ObjectIdCollection contents. AddRange appends into the target collection
 * in place. The Concat overloads return a deferred ObjectId sequence and leave both collections
 * unchanged.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;
using System.Linq;

namespace TelleRex.ExtensionMethods
{
    public static class ObjectIdCollectionExtension
    {
        public static void AddRange(this ObjectIdCollection ids, ObjectIdCollection otherIds)
        {
            foreach (ObjectId id in otherIds)
                ids.Add(id);
        }

        /// <summary>
        /// The cast turns the non-generic collection into IEnumerable&lt;ObjectId&gt; so that LINQ
        /// Concat applies. Nothing is read until the result is enumerated.
        /// </summary>
        public static IEnumerable<ObjectId> Concat(this ObjectIdCollection ids, IEnumerable<ObjectId> otherIds)
        {
            var objectIds = ids.Cast<ObjectId>();
            return objectIds.Concat(otherIds);
        }

        public static IEnumerable<ObjectId> Concat(this ObjectIdCollection ids, ObjectIdCollection otherIds)
        {
            var otherObjectIds = otherIds.Cast<ObjectId>();
            // Delegates to the IEnumerable overload, so both overloads share one concatenation
            // path.
            return Concat(ids, otherObjectIds);
        }
    }
}
