/*
 * Wraps a polyline of any of the three AutoCAD kinds (lightweight, 2D or 3D) and reads its kind,
 * layer and elevation straight from the drawing through its ObjectId. The elevation properties
 * branch on the id's runtime class, because elevation is stored on the object for lightweight and
 * 2D polylines but in each vertex for a 3D polyline. Layer reads use an aborted transaction, so
 * nothing is written; the setters and Copy commit.
 */
using System;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace PipeNetworkToolsCore.Objects;

public class Polyline : DBObject, IPolyline
{

    /// <summary>
    /// Returns an empty string for a null id; otherwise the name is resolved from the layer id in
    /// the polyline's own database.
    /// </summary>
    public string LayerName
    {
        get
        {
            var retVal = "";
            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionAbort(ObjectId.Database,
                    a =>
                    {
                        var poly = ObjectId.GetObject(OpenMode.ForRead) as Entity;
                        retVal = AutoCAD.Layers.LayerName(poly.LayerId);
                    });
            }
            return retVal;
        }
        set
        {
            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ObjectId.Database,
                    a =>
                    {
                        // Opened as an entity so lightweight, 2D and 3D polylines all have their
                        // layer changed.
                        var poly = a.GetObject(ObjectId, OpenMode.ForWrite) as Entity;
                        // Looks up the layer by name in the polyline's database, not in the active
                        // one.
                        var layerId = AutoCAD.Layers.LayerId(value, ObjectId.Database);
                        if (poly != null)
                        {
                            poly.LayerId = layerId;
                        }
                    });
            }
        }
    }
    /// <summary>
    /// Only an exact Polyline3d or Polyline2d class is recognised; any other class, and a null id,
    /// report Regular.
    /// </summary>
    public PolylineType Type
    {
        get
        {
            if (ObjectId != ObjectId.Null)
            {
                if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    return PolylineType.ThreeD;
                }
                else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline2d)))
                {
                    return PolylineType.TwoD;
                }
            }
            return PolylineType.Regular;
        }
    }

    public double Elevation
    {
        get
        {
            double retVal = double.NaN;
            // A 3D polyline has no single elevation, so the Z of its start point, at distance 0,
            // is returned.
            if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
            {
                retVal = (AutoCAD.GetDBObject(ObjectId) as Polyline3d).GetPointAtDist(0).Z;
            }
            else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline2d)))
            {
                retVal = (AutoCAD.GetDBObject(ObjectId) as Polyline2d).Elevation;
            }
            else
            {
                // Any class other than the 3D and 2D kinds is read as a lightweight polyline.
                retVal = (AutoCAD.GetDBObject(ObjectId) as Autodesk.AutoCAD.DatabaseServices.Polyline).Elevation;
            }
            return retVal;
        }
        set
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
                tr =>
                {
                    // For a 3D polyline, every vertex is moved to the new Z while keeping its X
                    // and Y, so a sloped polyline becomes flat: vertices at Z 10 and 12 set to 5
                    // both end at Z 5.
                    if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                    {
                        var polyLine = tr.GetObject(ObjectId, OpenMode.ForWrite) as Polyline3d;
                        foreach (ObjectId v3d in polyLine)
                        {
                            var vVal = (PolylineVertex3d)tr.GetObject(v3d, OpenMode.ForWrite);
                            vVal.Position = new Point3d(vVal.Position.X, vVal.Position.Y, value);
                        }
                    }
                    else if (ObjectId.ObjectClass == RXObject.GetClass(typeof(Polyline2d)))
                    {
                        var polyLine = tr.GetObject(ObjectId, OpenMode.ForWrite) as Polyline2d;
                        polyLine.Elevation = value;
                    }
                    else
                    {
                        var polyLine = tr.GetObject(ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Polyline;
                        polyLine.Elevation = value;
                    }
                });
        }
    }

    #region CONSTRUCTOR-DESTRUCTOR ----------------
    /// <summary>
    /// The id is passed to the base and is also assigned to ObjectId.
    /// </summary>
    public Polyline(ObjectId polylineId) : base(polylineId) => ObjectId = polylineId;
    #endregion CONSTRUCTOR-DESTRUCTOR -------------

    /// <summary>
    /// Copies only through DeepCloneObjects into the original's owner and wraps the new id as a
    /// Polyline; any failure leaves the result null.
    /// </summary>
    public override IEntity Copy()
    {
        IEntity retObj = null;
        AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
            tr =>
            {
                try
                {
                    var current = new ObjectIdCollection();
                    current.Add(ObjectId);
                    var mapping = new IdMapping();

                    var parentOBJ = tr.GetObject(ObjectId, OpenMode.ForRead);
                    AutoCAD.Active.Database.DeepCloneObjects(current, parentOBJ.OwnerId, mapping, false);
                    var dataReference1 = mapping[ObjectId];
                    retObj = new Polyline(dataReference1.Value);
                }
                catch (global::System.Exception)
                {
                }
            });
        return retObj;
    }
}
