/*
 * Common base for style wrappers that identify a drawing style by ObjectId. Equality and hashing
 * depend only on that id, so two wrappers of the same style compare equal. Name reads and writes
 * go through committed transactions on the active database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces.Styles;
using System;

namespace PipeNetworkToolsCore.Objects.Styles;

[Serializable]
public abstract class StyleBase(ObjectId styleId) : IStyle, IEquatable<StyleBase>
{
    #region Private Fields

    private readonly ObjectId _styleId = styleId;

    #endregion

    #region Interfaces

    public bool Equals(StyleBase other)
    {
        try
        {
            // A null other throws on member access, which the catch turns into false.
            return _styleId == other._styleId;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as StyleBase);
    }

    public override int GetHashCode()
    {
        // Adds a constant to the id's hash, so equal ids still give equal hashes, matching Equals.
        return 241822014 + _styleId.GetHashCode();
    }

    #endregion

    #region Public Properties

    public long ID => _styleId.Handle.Value;

    public string Name
    {
        get
        {
            string retVal = null;
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                var styleBase = tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.StyleBase;
                retVal = styleBase.Name;
            });
            return retVal;
        }
        set
        {
            // Reading Name opens its own read transaction first, and the write transaction runs
            // only when the new value differs.
            if (Name != value)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    var styleBase = tr.GetObject(_styleId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Styles.StyleBase;

                    styleBase.Name = value;
                });
            }
        }
    }

    public ObjectId ObjectId => _styleId;

    #endregion

    #region Public Methods

    public virtual object ToXRecord()
    {
        return null;
    }

    #endregion
}
