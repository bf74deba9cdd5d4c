/*
 * Wraps a drawing object by its ObjectId and gives it value semantics: equality and hash code come
 * from the id, and ordering and ToString come from the numeric handle. Every property works from
 * that id, opening the object through the AutoCAD helper on each access instead of caching it, so
 * a wrapper stays valid only as long as its id does. Constructors accept an id, a database object
 * or a handle. The drawing, layer, extended data and data reference members return an empty, null
 * or false result when the id is null. Copy and Erase run inside committed transactions on the
 * active database.
 */
using System;

using MELMEVEX_Resources.Enums;
using PipeNetworkToolsCore.Classes;

using static PipeNetworkToolsCore.Classes.AutoCAD;
using MELMEVEX_Resources.Interfaces;
using Autodesk.Civil.DatabaseServices;
using Handle = Autodesk.AutoCAD.DatabaseServices.Handle;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;

namespace PipeNetworkToolsCore.Objects
{
    public class MelmevexEntity : IEntity, IComparable, IEquatable<MelmevexEntity>, IDataShortcut
    {
        public ObjectId ObjectId { get; set; }

        public event EventHandler Modified;

        /// <summary>
        /// Raises Modified with this wrapper as the sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnModified(EventArgs e)
        {
            Modified?.Invoke(this, e);
        }

        /// <summary>
        /// A new Drawing is built on every read, from the id's database, or from the active
        /// database when the id is null.
        /// </summary>
        public IDrawing ParentDrawing
        {
            get
            {
                if (!ObjectId.IsNull)
                {
                    return new Drawing(ObjectId.Database);
                }
                return new Drawing(AutoCAD.Active.Database);
            }
        }

        public bool IsDrawn => !ObjectId.IsNull && !ObjectId.IsErased;

        /// <summary>
        /// The handle's numeric value, or 0 for a null id; CompareTo and ToString both use this
        /// value.
        /// </summary>
        public long Handle
        {
            get
            {
                if (ObjectId != ObjectId.Null)
                {
                    return ObjectId.Handle.Value;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Each read returns a new extended data view over the object, or null when there is no id;
        /// assignments are ignored.
        /// </summary>
        public IXData XData
        {
            get
            {
                if (!ObjectId.IsNull)
                {
                    return new XData(ObjectId);
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads the layer of the object opened as an AutoCAD entity. The setter expects a Layer
        /// instance and writes its LayerId in a transaction on the active database.
        /// </summary>
        public ILayer Layer
        {
            get
            {
                ILayer retVal;
                if (!ObjectId.IsNull)
                {
                    using (Autodesk.AutoCAD.DatabaseServices.Entity obj = AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity)
                    {
                        retVal = new Layer(obj.LayerId);
                    }
                }
                else
                {
                    return null;
                }

                return retVal;
            }
            set =>
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
                tr =>
                {
                    var obj = tr.GetObject(ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    obj.LayerId = ((Layer)value).LayerId;
                });
        }


        /// <summary>
        /// True whenever the owning drawing does not equal the active drawing; this is how objects
        /// of referenced drawings are recognised.
        /// </summary>
        public bool IsInXRef => !ParentDrawing.Equals(AutoCAD.Active.Drawing);


        public virtual ReferenceType ReferenceType => ReferenceType.None;

        public bool IsDataReference
        {
            get
            {
                var result = false;
                if (!ObjectId.IsNull)
                {
                    // Only alignments, profiles, networks and classes derived from Surface are
                    // checked. The first three must match their class exactly, while surfaces
                    // match through IsDerivedFrom. Any other class, or a null id, gives false.
                    if (ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Alignment)) || ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Profile)) || ObjectId.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface))) || ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Network)))
                    {
                        result = (AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead) as Entity).IsReferenceObject;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Path of the source drawing for a data reference of the same classes that IsDataReference
        /// checks; otherwise an empty string.
        /// </summary>
        public string SourceDrawing
        {
            get
            {
                var result = "";
                if (!ObjectId.IsNull)
                {
                    if (ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Alignment)) || ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Profile)) || ObjectId.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface))) || ObjectId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Network)))
                    {
                        var e = AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead) as Entity;
                        if (e.IsReferenceObject)
                        {
                            result = e.GetReferenceInfo().SourceDrawing;
                        }
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// A null id here, or a null object in the next constructor, leaves ObjectId at its default
        /// value.
        /// </summary>
        public MelmevexEntity(ObjectId entityId)
        {
            if (entityId != ObjectId.Null)
            {
                ObjectId = entityId;
            }
        }
        public MelmevexEntity(Autodesk.AutoCAD.DatabaseServices.DBObject dbo)
        {
            if (dbo != null)
            {
                ObjectId = dbo.ObjectId;
            }
        }
        /// <summary>
        /// The database defaults to the active one. A handle that the database does not hold gives
        /// a null ObjectId rather than an exception.
        /// </summary>
        public MelmevexEntity(Handle handle, Autodesk.AutoCAD.DatabaseServices.Database database = null)
        {
            if (database is null)
            {
                database = AutoCAD.Active.Database;
            }
            ObjectId = IdOfHandle(database, handle);
        }

        /// <summary>
        /// The id of a handle in a database, looked up without creating one; null when the database
        /// holds no such handle.
        /// </summary>
        protected static ObjectId IdOfHandle(Autodesk.AutoCAD.DatabaseServices.Database database, Handle handle)
        {
            try
            {
                return database.GetObjectId(false, handle, 0);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return ObjectId.Null;
            }
        }

        protected bool _handlingEvent;

        public MelmevexEntity()
        {
        }

        /// <summary>
        /// Built only from ObjectId, so objects that are equal under Equals also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 241822014 + ObjectId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MelmevexEntity);
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same ObjectId, whatever their runtime types; a
        /// null or non-MelmevexEntity argument is never equal.
        /// </summary>
        public bool Equals(MelmevexEntity other)
        {
            if (other is null)
            {
                return false;
            }

            return ObjectId == other.ObjectId;
        }

        public void Erase()
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
                tr => tr.GetObject(ObjectId, OpenMode.ForWrite).Erase());
        }

        /// <summary>
        /// Clones the object into its own owner and wraps the new id. The first attempt deep-clones
        /// the opened object. If that throws, the id is cloned through DeepCloneObjects and the new
        /// id is read from the mapping. When both attempts fail, null is returned.
        /// </summary>
        public virtual IEntity Copy()
        {
            IEntity retObj = null;
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database,
                tr =>
                {
                    try
                    {
                        var dbParent = AutoCAD.GetDBObject(ObjectId);
                        var objParent = AutoCAD.GetDBObject(dbParent.OwnerId);
                        var map = new Autodesk.AutoCAD.DatabaseServices.IdMapping();
                        var newObj = dbParent.DeepClone(objParent, map, false);
                        retObj = new DBObject(newObj);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            var current = new Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection();
                            current.Add(ObjectId);
                            var mapping = new Autodesk.AutoCAD.DatabaseServices.IdMapping();

                            var parentOBJ = tr.GetObject(ObjectId, OpenMode.ForRead);
                            AutoCAD.Active.Database.DeepCloneObjects(current, parentOBJ.OwnerId, mapping, false);
                            var dataReference1 = mapping[ObjectId];
                            retObj = new DBObject(dataReference1.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            return retObj;
        }
        public virtual int CompareTo(object obj)
        {
            // An object of another runtime type gives -1; objects of the same type sort by numeric
            // handle, so handle 26 comes before handle 47.
            if (obj.GetType() != GetType())
            {
                return -1;
            }
            MelmevexEntity ent = obj as MelmevexEntity;
            return Handle.CompareTo(ent.Handle);
        }

        public override string ToString()
        {
            return Handle.ToString();
        }

        /// <summary>
        /// Two nulls are equal, and a null left side with a non-null right side is not; in every
        /// other case Equals decides by ObjectId.
        /// </summary>
        public static bool operator ==(MelmevexEntity thisEnt, MelmevexEntity otherEnt)
        {
            if (thisEnt is null)
            {
                if (otherEnt is null)
                {
                    return true;
                }

                return false;
            }

            return thisEnt.Equals(otherEnt);
        }

        public static bool operator !=(MelmevexEntity thisEnt, MelmevexEntity otherEnt)
        {
            return !(thisEnt == otherEnt);
        }
    }
}
