using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using Settings;
using FlexLicense;
using MELMEVEX_Logger;
using System.Collections.Concurrent;
using PipeNetworkTools;
using static PipeNetworkToolsCore.Classes.Civil3D;
using static PipeNetworkToolsCore.Classes.AutoCAD;
using Autodesk.AutoCAD.Runtime;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// Adds nothing to MelmevexCivilEntity; it only wraps a profile object id.
    /// </summary>
    public class Profile: MelmevexCivilEntity
    {
        public Profile(ObjectId id) : base(id)
        {
        }
    }
}
