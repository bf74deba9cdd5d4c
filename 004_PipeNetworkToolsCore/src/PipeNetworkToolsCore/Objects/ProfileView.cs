/*
 * Wraps a Civil 3D profile view by id or handle; its name, description and sorting all come from
 * the shared Civil entity base.
 */
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace PipeNetworkToolsCore.Objects;

public class ProfileView : MelmevexCivilEntity, IProfileView
{
    #region CONSTRUCTOR-DESTRUCTOR ----------------
    public ProfileView(ObjectId pvId) : base(pvId)
    {
    }

    public ProfileView(Handle handle, Database database = null) : base(handle, database)
    {
    }
    #endregion CONSTRUCTOR-DESTRUCTOR -------------
}
