/*
 * Wraps a Civil 3D pipe network bound to an ObjectId and exposes its network type, its pipes and
 * its structures. Each member compares the id's runtime class with PressurePipeNetwork to choose
 * between the pressure network API and the general Network API. For pressure networks the type is
 * NetPipe, and fittings are reported as structures. The lists are built inside read-only
 * UsingTransactionAbort transactions, and each id is wrapped in a new Pipe or Structure.
 */
using MELMEVEX_Resources.Interfaces;
using System.Collections.Generic;
using MELMEVEX_Resources.Enums;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CivPS = Autodesk.Civil.DatabaseServices.PressurePipe;
using CivP = Autodesk.Civil.DatabaseServices.Pipe;
using PipeNetworkToolsCore.Classes;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// Pipe Network object
    /// </summary>
    public class PipeNetwork : MelmevexCivilEntity, IPipeNetwork
    {
        #region Properties
        /// <inheritdoc/>
        public NetworkType NetworkType
        {
            get
            {
                // The check uses only the id's class, so no transaction is needed. Any class other
                // than PressurePipeNetwork is reported as Network.
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipeNetwork)))
                {
                    return NetworkType.NetPipe;
                }
                return NetworkType.Network;
            }
        }
        /// <inheritdoc/>
        public List<IPipe> Pipes
        {
            get
            {
                // The list is empty when the object does not open as the expected network type.
                var retVal = new List<IPipe>();
                Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipeNetwork)))
                    {
                        // Pressure pipe ids are wrapped in the same Pipe type as gravity pipe ids.
                        if(tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.PressurePipeNetwork network)
                        {
                            foreach (var pipeId in network.GetPipeIds())
                            {
                                retVal.Add(new Pipe(pipeId));
                            }
                        }
                    }
                    else
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Network network)
                        {
                            foreach (var pipeId in network.GetPipeIds())
                            {
                                retVal.Add(new Pipe(pipeId));
                            }
                        }
                    }

                });
                return retVal;
            }
        }
        /// <inheritdoc/>
        public List<IStructure> Structures
        {
            get
            {
                // The list is empty when the object does not open as the expected network type.
                var retVal = new List<IStructure>();

                Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                {
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipeNetwork)))
                    {
                        var network = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.PressurePipeNetwork;
                        if (network != null)
                        {
                            // Pressure fittings are wrapped as Structure objects, so callers get
                            // one structure list for both kinds of network.
                            foreach (var fitId in network.GetFittingIds())
                            {
                                retVal.Add(new Structure(fitId));
                            }
                        }
                    }
                    else
                    {
                        // For a gravity network the list holds the network's structure ids.
                        var pipeNetwork = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                        if (pipeNetwork != null)
                        {
                            foreach (var fitId in pipeNetwork.GetStructureIds())
                            {
                                retVal.Add(new Structure(fitId));
                            }
                        }
                    }

                });
                return retVal;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a pipenetwork based on the it's id in the database
        /// </summary>
        /// <param name="networkId">The ObjectId of the network in the database</param>
        public PipeNetwork(ObjectId networkId) : base(networkId) { }
        #endregion
    }
}
