/*
 * Alignment style wrapper: hands its ObjectId to the PipeNetworkToolsCore DBObject base and
 * implements IAlignmentStyle without adding members.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Objects;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;

namespace TelleRex.Objects.Autodesk.Styles
{
    public class AlignmentStyle : PipeNetworkToolsCore.Objects.DBObject, IAlignmentStyle
    {
        public AlignmentStyle(ObjectId objectId) : base(objectId)
        {
        }
    }

}
