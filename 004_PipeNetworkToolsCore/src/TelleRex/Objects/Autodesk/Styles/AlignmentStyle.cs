using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Objects;
using MELMEVEX_Resources.Interfaces.Styles;

namespace TelleRex.Objects.Autodesk.Styles
{
    /// <summary>
    /// Provides functionality to create <see cref="AlignmentStyle"/> based on a input <see cref="ObjectId"/>
    /// </summary>
    public class AlignmentStyle : PipeNetworkToolsCore.Objects.DBObject, IAlignmentStyle
    {
        /// <summary>
        /// Creates a <see cref="AlignmentStyle"/> based on a input <see cref="ObjectId"/>
        /// </summary>
        /// <param name="objectId">The <see cref="ObjectId"/> to capture as <see cref="AlignmentStyle"/> base</param>
        public AlignmentStyle(ObjectId objectId) : base(objectId)
        {
        }
    }
}
