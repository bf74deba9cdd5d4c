/*
 * Wraps a Civil 3D site by its ObjectId, with name and description handled by the shared Civil
 * entity base.
 */
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace PipeNetworkToolsCore.Objects;

public class Site : MelmevexCivilEntity, ISite
{
    #region CONSTRUCTOR-DESTRUCTOR ----------------
    public Site(ObjectId siteId) : base(siteId) => ObjectId = siteId;
    #endregion CONSTRUCTOR-DESTRUCTOR -------------

}
