/*
 * Wraps a surface slope label style's database ObjectId in a StyleBase subclass, so callers can
 * use it through ISurfaceSlopeLabelStyle.
 */
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Logger;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects.Styles
{
    public class SurfaceSlopeLabelStyle : StyleBase,
        MELMEVEX_Resources.Interfaces.Styles.ISurfaceSlopeLabelStyle
    {
        private readonly ObjectId _styleId;

        /// <summary>
        /// The base constructor runs before the field assignment and receives the same id.
        /// </summary>
        public SurfaceSlopeLabelStyle(ObjectId styleId) : base(styleId)
        {
            _styleId = styleId;
        }
    }
}
