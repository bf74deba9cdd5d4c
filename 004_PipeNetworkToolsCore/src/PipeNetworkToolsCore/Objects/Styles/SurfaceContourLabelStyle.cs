/*
 * Wraps a Civil 3D label style by its ObjectId and builds the parent/child tree of styles around
 * it. For a non-null id, the constructor registers the instance in two static caches, then reads
 * the style in a committed transaction. It resolves the parent and each child either from the
 * cache or by recursively constructing a new wrapper. Equality and hashing rest only on the
 * ObjectId, so the cache treats two wrappers of one style as equal.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PipeNetworkToolsCore.Objects.Styles
{
  public class SurfaceContourLabelStyle : ISurfaceContourLabelStyle, INestableStyle, IStyle, IEquatable<SurfaceContourLabelStyle>
  {
    public bool Equals(SurfaceContourLabelStyle other)
    {
      try
      {
        // A null other throws here, and the catch turns that into false.
        return _styleId == other._styleId;
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as SurfaceContourLabelStyle);
    }

    public override int GetHashCode()
    {
      // Hash uses only the id, matching Equals.
      return 241822014 + this._styleId.GetHashCode();
    }

    private ObjectId _styleId;

    public ObjectId ObjectId
    {
      get { return _styleId; }
    }

    public long ID
    {
      get { return _styleId.Handle.Value; }
    }

    public ISurfaceContourLabelStyle Parent { get; set; }

    public List<ISurfaceContourLabelStyle> Children { get; set; }

    public string Name
    {
      get
      {
        string retVal = "";
        // Opens a new transaction on every read of Name.
        AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, delegate (Transaction tr)
        {
          LabelStyle valueStyle = tr.GetObject(_styleId, OpenMode.ForRead) as LabelStyle;
          retVal = valueStyle.Name;
        });

        return retVal;
      }

      set
      {
      }
    }


    IStyle INestableStyle.Parent
    {
      get { return Parent; }
    }

    List<IStyle> INestableStyle.Children
    {
      get
      {
        // Builds a new list per call, so changes to the returned list do not reach Children.
        List<IStyle> retVal = new List<IStyle>();
        foreach (ISurfaceContourLabelStyle style in Children)
        {
          retVal.Add(style);
        }
        
        return retVal;
      }
    }

    /// <summary>
    /// Shared by all instances and only added to here; it records which style ids already have a
    /// wrapper.
    /// </summary>
    static ObjectIdCollection surfaceContourLabelIds = new ObjectIdCollection();

    static List<SurfaceContourLabelStyle> surfaceContourLabelStyles = new List<SurfaceContourLabelStyle>();

    public SurfaceContourLabelStyle(ObjectId styleId)
    {
      if (!styleId.IsNull)
      {
        _styleId = styleId;

        // Registering before the transaction matters: a recursively built child whose parent is
        // this style then finds it here and reuses it instead of constructing it again.
        if (!surfaceContourLabelIds.Contains(styleId))
        {
          surfaceContourLabelIds.Add(styleId);
        }

        if (!surfaceContourLabelStyles.Contains(this))
        {
          surfaceContourLabelStyles.Add(this);
        }

        AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, delegate (Transaction tr)
        {
          LabelStyle valueStyle = tr.GetObject(styleId, OpenMode.ForRead) as LabelStyle;

          // Any exception while resolving the parent is swallowed, leaving Parent null.
          try
          {
            if (!valueStyle.ParentLabelStyleId.IsNull)
            {
              if (!surfaceContourLabelIds.Contains(valueStyle.ParentLabelStyleId))
              {
                Parent = new SurfaceContourLabelStyle(valueStyle.ParentLabelStyleId);
              }
              else
              {
                // FirstOrDefault yields null if the id is registered but no wrapper matches.
                Parent = surfaceContourLabelStyles.Where(s => s._styleId == valueStyle.ParentLabelStyleId).FirstOrDefault();
              }
            }
          }
          catch (Exception ex)
          {

          }

          Children = new List<ISurfaceContourLabelStyle>();

          // The style's indexer returns the child id at positions 0 to ChildrenCount - 1.
          for (int i = 0; i < valueStyle.ChildrenCount; i++)
          {
            if (!surfaceContourLabelIds.Contains(valueStyle[i]))
            {
              Children.Add(new SurfaceContourLabelStyle(valueStyle[i]));
            }
            else
            {
              Children.Add(surfaceContourLabelStyles.Where(s => s._styleId == valueStyle[i]).FirstOrDefault());
            }
          }
        });
      }
    }

    public object ToXRecord()
    {
      return null;
    }
  }
}
