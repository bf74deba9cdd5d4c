/*
 * Wraps a surface elevation label style's database ObjectId as an ISurfaceElevationLabelStyle
 * built on StyleBase.
 */
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Logger;

namespace PipeNetworkToolsCore.Objects.Styles
{
    public class SurfaceElevationLabelStyle : StyleBase,
        MELMEVEX_Resources.Interfaces.Styles.ISurfaceElevationLabelStyle
    {
        private readonly ObjectId _styleId;

        /// <summary>
        /// StyleBase receives the id first, then this class keeps its own copy.
        /// </summary>
        public SurfaceElevationLabelStyle(ObjectId styleId) : base(styleId)
        {
            _styleId = styleId;
        }
    }
}
