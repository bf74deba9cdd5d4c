/*
 * Wraps a surface style identified by an ObjectId, exposing its name, the contour color-scheme
 * flag and display-style lookup. Each access opens a committed transaction on the active database
 * and gives up quietly when the id is null or does not open as a surface style, returning an empty
 * string, false or null. Display-style lookup converts the interface's integer to the surface
 * display-style enum and chooses the plan, model or section getter from the requested view.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using TelleRex.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Styles;
using DisplayStyle = Autodesk.Civil.DatabaseServices.Styles.DisplayStyle;

namespace PipeNetworkToolsCore.Objects.Styles;

public class SurfaceStyle(ObjectId styleId) : DBObject(styleId), ISurfaceStyle
{
    #region Private Fields

    private readonly ObjectId _styleId = styleId;
    /// <summary>
    /// Built once at construction and reused; null when the id is null.
    /// </summary>
    private readonly ISurfaceDisplayStyle _displayStyle = styleId == ObjectId.Null ? null : new SurfaceDisplayStyles(styleId);
    #endregion
    #region Public Properties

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
                    if (tr.GetObject(_styleId, OpenMode.ForRead) is not Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle civilStyle) return;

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
                    if (tr.GetObject(_styleId, OpenMode.ForWrite) is not Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle civilStyle) return;

                    civilStyle.Name = value;
                });
            }
        }
    }

    public ISurfaceDisplayStyle DisplayStyle => _displayStyle;

    public bool ContourStyleUseColorScheme
    {
        get
        {
            // Stays false when the id is null or the object is not a surface style.
            var retVal = false;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if (tr.GetObject(_styleId, OpenMode.ForRead) is not Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle civilStyle) return;

                    retVal = civilStyle.ContourStyle.UseColorScheme;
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
                    if (tr.GetObject(_styleId, OpenMode.ForWrite) is not Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle civilStyle) return;

                    // Sets the flag on the style's contour sub-style, which is reached through the
                    // object opened for write.
                    civilStyle.ContourStyle.UseColorScheme = value;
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

    #region ISurfaceStyle

    /// <summary>
    /// Casting an int to the enum does not check its range, so any integer passes through to the
    /// Civil getters.
    /// </summary>
    object ISurfaceStyle.GetDisplayStyle(int displayStyleType, ObjectDisplayView objectDisplayView)
    {
        return GetDisplayStyle((SurfaceDisplayStyleType)displayStyleType, objectDisplayView);
    }

    #endregion
    #region Private Methods

    private DisplayStyle GetDisplayStyle(SurfaceDisplayStyleType displayStyleType, ObjectDisplayView objectDisplayView)
    {
        DisplayStyle retVal = null;
        if (_styleId != ObjectId.Null)
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                if (tr.GetObject(_styleId, OpenMode.ForWrite) is not Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle surfaceStyle) return;

                // Views other than plan, model and section leave the result null.
                if (objectDisplayView == ObjectDisplayView.Plan)
                {
                    retVal = surfaceStyle.GetDisplayStylePlan(displayStyleType);
                }
                else if (objectDisplayView == ObjectDisplayView.Model)
                {
                    retVal = surfaceStyle.GetDisplayStyleModel(displayStyleType);
                }
                else if (objectDisplayView == ObjectDisplayView.Section)
                {
                    // The section getter takes no type, so displayStyleType has no effect for this
                    // view.
                    retVal = surfaceStyle.GetDisplayStyleSection();
                }
            });
        }

        return retVal;
    }
    #endregion
}
