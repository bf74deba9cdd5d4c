/*
 * Marker style wrapper that adds nothing beyond StyleBase's id-based equality, ID and Name.
 */
using TelleRex.Classes;
using MELMEVEX_Resources.Interfaces.Styles;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace PipeNetworkToolsCore.Objects.Styles;
public class MarkerStyle(ObjectId styleId) : StyleBase(styleId), IMarkerStyle
{
    #region Private Fields
    private readonly ObjectId _styleId = styleId;

    #endregion
}
