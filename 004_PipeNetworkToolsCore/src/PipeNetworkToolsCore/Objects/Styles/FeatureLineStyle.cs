/*
 * Wraps a feature line style identified by an ObjectId, reading and writing its name through short
 * transactions on the active database that are committed on completion. A null id yields an empty
 * name and ignores writes, as does an id that does not open as a feature line style.
 */
using PipeNetworkToolsCore.Classes;
using TelleRex.Classes;
using MELMEVEX_Resources.Interfaces.Styles;
using Autodesk.AutoCAD.DatabaseServices;

namespace PipeNetworkToolsCore.Objects.Styles;

public class FeatureLineStyle(ObjectId styleId) : DBObject(styleId), IFeatureLineStyle
{
    // Private Fields
    private readonly Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle _civilStyle;
    private readonly ObjectId _styleId = styleId;
    #region Public Properties
    /// <summary>
    /// Handle value of the wrapped id.
    /// </summary>
    public long ID => _styleId.Handle.Value;

    public string Name
    {
        get
        {
            string retVal = "";
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    // When the object is not a feature line style, the lambda returns early and
                    // the getter yields the empty string.
                    if (tr.GetObject(_styleId, OpenMode.ForRead) is not Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle civilStyle) return;

                    retVal = civilStyle.Name;
                });
            }

            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    // Writes are dropped without error when the object is not a feature line
                    // style.
                    if (tr.GetObject(_styleId, OpenMode.ForWrite) is not Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle civilStyle) return;

                    civilStyle.Name = value;
                });
            }
        }
    }
    #endregion
    #region Public Methods
    public object ToXRecord()
    {
        return null;
    }

    #endregion
}
