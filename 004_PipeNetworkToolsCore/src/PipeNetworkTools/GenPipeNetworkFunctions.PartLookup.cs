using Autodesk.AutoCAD.DatabaseServices;
using Network = Autodesk.Civil.DatabaseServices.Network;
using Part = Autodesk.Civil.DatabaseServices.Part;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
        /// <summary>
        /// Id of the pipe, or else the structure, of the network that has the given name (exact,
        /// case-sensitive). Used to go from a profile view part to its plan part. ObjectId.Null
        /// when the network has no part of that name.
        /// </summary>
        public static ObjectId GetPipeOrStructureID(ObjectId networkId, string partName)
        {
            ObjectId retId = ObjectId.Null;
            if (networkId.IsNull || string.IsNullOrEmpty(partName))
            {
                return retId;
            }
            using (Transaction tr = networkId.Database.TransactionManager.StartOpenCloseTransaction())
            {
                if (!(tr.GetObject(networkId, OpenMode.ForRead) is Network network))
                {
                    return retId;
                }
                foreach (ObjectIdCollection ids in new[] { network.GetPipeIds(), network.GetStructureIds() })
                {
                    foreach (ObjectId id in ids)
                    {
                        if (tr.GetObject(id, OpenMode.ForRead) is Part part && part.Name == partName)
                        {
                            return id;
                        }
                    }
                }
            }
            return retId;
        }
    }
}
