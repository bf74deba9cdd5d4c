/*
 * Wraps a Civil 3D entity, identified by its ObjectId, and exposes its name and description by
 * opening the entity in a transaction on the drawing that owns it each time a property is read or
 * written. Reads work for objects in any drawing, but writes go through only for entities of the
 * active drawing that are not in an external reference. Instances sort by name rather than by the
 * handle order of the base type.
 */
using PipeNetworkToolsCore.Classes;

using MELMEVEX_Resources.Interfaces;

using Autodesk.AutoCAD.DatabaseServices;
using Database = Autodesk.AutoCAD.DatabaseServices.Database;

namespace PipeNetworkToolsCore.Objects
{
    public abstract class MelmevexCivilEntity : DBObject, ICivilEntity
    {
        #region PROPERTIES ----------------

        public virtual string Name
        {
            // Returns an empty string when there is no ObjectId or the id does not open as a Civil
            // entity. For an entity in another drawing, the drawing name and a bar go in front, so
            // a pipe named Pipe-1 in drawing Base reads as Base|Pipe-1.
            get
            {
                string retVal = "";
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(ParentDrawing,
                    tr =>
                    {
                        Autodesk.Civil.DatabaseServices.Entity ent;
                        ent = ObjectId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                        if (ent != null)
                        {
                            if (IsInXRef)
                            {
                                retVal = ParentDrawing.Name + "|";
                            }
                            retVal += ent.Name;
                        }
                    });
                }
                return retVal;
            }

            set
            {
                // The write happens only if the entity has an id, belongs to the active drawing
                // and is not in an external reference; otherwise the assignment is skipped with no
                // error.
                if (ParentDrawing.Equals(AutoCAD.Active.Drawing) && !ObjectId.IsNull && !IsInXRef)
                {
                    AutoCAD.UsingTransactionCommit(ParentDrawing,
                        tr =>
                        {
                            Autodesk.Civil.DatabaseServices.Entity ent;
                            ent = ObjectId.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Entity;
                            if (ent != null)
                            {
                                ent.Name = value;
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Read and written like Name, but the getter never adds the drawing prefix for referenced
        /// entities.
        /// </summary>
        public virtual string Description
        {
            get
            {
                string retVal = "";
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(ParentDrawing,
                        tr =>
                        {
                            Autodesk.Civil.DatabaseServices.Entity ent;
                            ent = ObjectId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                            if (ent != null)
                            {
                                retVal = ent.Description;
                            }
                        });
                }
                return retVal;
            }

            set
            {
                if (ParentDrawing.Equals(AutoCAD.Active.Drawing) && !ObjectId.IsNull && !IsInXRef)
                {
                    AutoCAD.UsingTransactionCommit(ParentDrawing,
                        tr =>
                        {
                            Autodesk.Civil.DatabaseServices.Entity ent;
                            ent = ObjectId.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Entity;
                            if (ent != null)
                            {
                                ent.Description = value;
                            }
                        });
                }
            }
        }

        #endregion PROPERTIES -------------

        #region METHODS -------------------

        public override int CompareTo(object obj)
        {
            // An object of a different runtime type gives -1; objects of the same type compare by
            // Name, including any drawing prefix, using culture-sensitive string ordering.
            if (obj.GetType() != GetType())
            {
                return -1;
            }
            var ent = obj as MelmevexCivilEntity;
            return Name.CompareTo(ent.Name);
        }


        #endregion METHODS ----------------

        #region CONSTRUCTOR-DESTRUCTOR ----------------

        /// <summary>
        /// A null id leaves ObjectId unset, so the properties fall back to their empty values.
        /// </summary>
        protected MelmevexCivilEntity(ObjectId entityId) : base(entityId)
        {
            if (entityId != ObjectId.Null)
            {
                ObjectId = entityId;
            }
        }

        protected MelmevexCivilEntity(Autodesk.AutoCAD.DatabaseServices.DBObject dbo) : base(dbo)
        {
            if (dbo != null)
            {
                ObjectId = dbo.ObjectId;
            }
        }


        /// <summary>
        /// Without a database, the handle is looked up in the active drawing; an unknown handle
        /// yields a null ObjectId.
        /// </summary>
        protected MelmevexCivilEntity(Handle handle, Database database = null) : base(handle, database)
        {
            if (database is null)
            {
                database = AutoCAD.Active.Database;
            }
            ObjectId = IdOfHandle(database, handle);
        }

        protected MelmevexCivilEntity()
        {
        }
        #endregion CONSTRUCTOR-DESTRUCTOR -------------
    }
}
