/*
 * Wraps a network structure's object id as an IStructure. When built from a profile-view part, it
 * switches to the model part that the view shows. Network and ConnectedPipes always return null,
 * and connecting or disconnecting always returns false without changing anything.
 */
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using Settings;
using FlexLicense;
using static PipeNetworkToolsCore.Classes.AutoCAD;

namespace PipeNetworkToolsCore.Objects
{
    public class Structure : MelmevexCivilEntity, MELMEVEX_Resources.Interfaces.IStructure
    {
        public MELMEVEX_Resources.Interfaces.IPipeNetwork Network { get => null; }

        public List<IPipe> ConnectedPipes { get => null; }

        public IPoint Location { get; set; }

        public Structure(ObjectId structId) : base(structId)
        {
            //take care of structure non-struct issue
            if ((structId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.ProfileViewPart))))
            {
                var partView = structId.GetDBObject() as Autodesk.Civil.DatabaseServices.ProfileViewPart;
                this.ObjectId = partView.ModelPartId;
            }
            if ((structId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.ProfileViewPressurePart))))
            {
                var partView = structId.GetDBObject() as Autodesk.Civil.DatabaseServices.ProfileViewPressurePart;
                this.ObjectId = partView.ModelPartId;
            }
        }

        /// <summary>
        /// Does nothing and reports failure.
        /// </summary>
        public bool ConnectToPipe(IPipe pipe)
        {
            return false;
        }
        public bool DisconnectFromPipe(IPipe pipe)
        {
            return false;
        }
    }
}
