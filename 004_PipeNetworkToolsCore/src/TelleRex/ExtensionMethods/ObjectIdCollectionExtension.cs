using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace TelleRex.ExtensionMethods
{
    /// <summary>
    /// Extension methods for <see cref="ObjectIdCollection"/>
    /// </summary>
    public static class ObjectIdCollectionExtension
    {
        /// An AddRange extension method for the ObjectIdCollection type.
        /// <summary> 
        /// Adds the elements of the given ObjectIdCollection to this ObjectIdCollection.
        /// </summary>
        /// <param name="ids">This ObjectIdCollection</param>
        /// <param name="otherIds">The given ObjectIdCollection to take the id's from.</param>
        //this function exists because ObjectIdCollection does not, and autodesk keeps adding range functionality to their other types
        public static void AddRange(this ObjectIdCollection ids, ObjectIdCollection otherIds)
        {
            // Ids are added one by one; duplicates are kept and an empty source changes nothing.
            foreach (ObjectId zId in otherIds)
            {
                ids.Add(zId);
            }
        }

        /// <summary> 
        /// Concatenates two ObjectIdCollections to form one.
        /// </summary>
        /// <param name="ids">This ObjectIdCollection</param>
        /// <param name="otherIds">The object ids collection to join.</param>
        /// <returns>A list of object id's consisting of the two object id lists combined.</returns>
        public static IEnumerable<ObjectId> Concat (this ObjectIdCollection ids, IEnumerable<ObjectId> otherIds)
        {
            // Evaluation is deferred, so changes made to either source before enumeration show up
            // in the result.
            return ids.Cast<ObjectId>().Concat(otherIds);
        }

        /// <inheritdoc cref="Concat(ObjectIdCollection, IEnumerable{ObjectId})"/>
        public static IEnumerable<ObjectId> Concat(this ObjectIdCollection ids, ObjectIdCollection otherIds)
        {
            // Casts the second collection and passes it to the IEnumerable overload.
            return ids.Concat(otherIds.Cast<ObjectId>());
        }
    }
}
