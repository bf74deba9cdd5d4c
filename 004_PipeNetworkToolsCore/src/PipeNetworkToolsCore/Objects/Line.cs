/*
 * Wraps an AutoCAD line entity, referenced by the ObjectId held in the base class, behind ILine
 * properties that open the entity every time they are read or written. Each accessor first checks
 * for a null ObjectId and then runs inside Classes.AutoCAD.UsingTransactionCommit, reads included,
 * casting the object with as so that an id of something other than a line yields null or NaN
 * rather than an error. Unlike the layer wrapper, no exceptions are caught here, so failures from
 * the helpers or from AutoCAD reach the caller. The explicit conversions find the entity by handle
 * and hand back clones.
 */
using _Autodesk = Autodesk.AutoCAD.DatabaseServices;
using Point = PipeNetworkToolsCore.Objects.Point;

using MELMEVEX_Resources;
using MELMEVEX_Resources.Interfaces;



namespace PipeNetworkToolsCore.Objects
{
    public class Line : DBObject, ILine
    {
        #region Properties

        public IPoint StartPoint
        {
            get
            {
                IPoint retVal = null;

                // Null id or an object that is not a line both leave the result null, so callers
                // must check for null before using the point.
                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;
                        if (entity != null)
                        {
                            // A new Point built from the entity's Point3d, so later edits to the
                            // entity do not change it.
                            retVal = new Point(entity.StartPoint);
                        }
                    });
                }
                return retVal;

            }
            set
            {
                // Writes are silently skipped when the id is null or the object is not a line;
                // value must be non-null, because its X, Y and Z are read inside the transaction.
                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForWrite) as _Autodesk.Line;
                        if (entity != null)
                        {
                            entity.StartPoint = new Autodesk.AutoCAD.Geometry.Point3d(x: value.X, y: value.Y, z: value.Z);
                        }
                    });
                }
            }
        }
        public IPoint EndPoint
        {
            get
            {
                IPoint retVal = null;

                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;
                        if (entity != null)
                        {
                            retVal = new Point(entity.EndPoint);
                        }
                    });
                }
                return retVal;

            }
            set
            {
                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForWrite) as _Autodesk.Line;
                        if (entity != null)
                        {
                            entity.EndPoint = new Autodesk.AutoCAD.Geometry.Point3d(x: value.X, y: value.Y, z: value.Z);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only through StartPoint and EndPoint.
        /// </summary>
        public double Length
        {
            get
            {
                // NaN marks no id or not a line; test it with double.IsNaN, because NaN never
                // compares equal to itself.
                double retVal = double.NaN;

                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;
                        if (entity != null)
                        {
                            retVal = entity.Length;
                        }
                    });
                }
                return retVal;

            }
        }
        /// <summary>
        /// Read-only value taken from the entity's own Angle, which AutoCAD reports in radians; NaN
        /// on the same conditions as Length.
        /// </summary>
        public double Angle
        {
            get
            {
                double retVal = double.NaN;

                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;
                        if (entity != null)
                        {
                            retVal = entity.Angle;
                        }
                    });
                }
                return retVal;

            }
        }

        public object Color
        {
            get
            {
                // Stays null when there is no id or the object is not a line, so the object result
                // may be null.
                Autodesk.AutoCAD.Colors.Color retVal = null;

                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;
                        if (entity != null)
                        {
                            retVal = entity.Color;
                        }
                    });
                }
                return retVal;

            }

            set
            {
                if (ObjectId != _Autodesk.ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                    {
                        _Autodesk.Line entity = tr.GetObject(ObjectId, _Autodesk.OpenMode.ForWrite) as _Autodesk.Line;
                        if (entity != null)
                        {
                            // Converted with as, so a value that is not an AutoCAD Color, or null,
                            // is assigned as null rather than throwing a cast exception.
                            entity.Color = value as Autodesk.AutoCAD.Colors.Color;
                        }
                    });
                }
            }
        }
        #endregion

        #region DATA STRUCTURE

        /// <summary>
        /// Creates a new line entity through Classes.AutoCAD.CreateLine and keeps only the id it
        /// returns; the wrapper holds no geometry of its own.
        /// </summary>
        public Line(IPoint startPoint, IPoint endPoint)
        {
            _Autodesk.Database db = Classes.AutoCAD.Active.Database;
            ObjectId = Classes.AutoCAD.CreateLine(startPoint: startPoint, endPoint: endPoint);
        }

        /// <summary>
        /// Passes the id to the base constructor and also assigns ObjectId here, so both hold the
        /// same id.
        /// </summary>
        public Line(_Autodesk.ObjectId lineId) : base(lineId)
        {
            ObjectId = lineId;
        }
        #endregion


        public static explicit operator _Autodesk.Line(Line convLine)
        {
            _Autodesk.Line retVal = null;
            // The entity is found again by the base class's Handle rather than by ObjectId, so the
            // result depends on GetObjectId resolving that handle in the active database.
            var id = Classes.AutoCAD.GetObjectId(handle: convLine.Handle);
            if (id != _Autodesk.ObjectId.Null)
            {
                Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                {
                    // The entity is opened inside a transaction that ends when this call returns,
                    // so a copy that is not in the database is returned; changes to it do not
                    // reach the drawing, so write through the properties above instead.
                    _Autodesk.Line entity = tr.GetObject(id, _Autodesk.OpenMode.ForRead) as _Autodesk.Line;                    
                    if (entity != null)
                    {
                        retVal = entity.Clone() as _Autodesk.Line;
                    }
                });
            }
            // Null when the handle does not resolve or the object is not a line.
            return retVal;
        }

        /// <summary>
        /// Same lookup by handle as the Line conversion, but without the type check, so any object
        /// found is cloned and returned as a DBObject.
        /// </summary>
        public static explicit operator _Autodesk.DBObject(Line convLine)
        {
            _Autodesk.DBObject retVal =null;
            var id = Classes.AutoCAD.GetObjectId(handle: convLine.Handle);
            if (id != _Autodesk.ObjectId.Null)
            {
                Classes.AutoCAD.UsingTransactionCommit(acDocMgd: Classes.AutoCAD.Active.Database, command: tr =>
                {
                    _Autodesk.DBObject entity = tr.GetObject(id, _Autodesk.OpenMode.ForRead);
                    if (entity != null)
                    {
                        // A clone, like the Line conversion, so edits to the result stay off the
                        // drawing; null when the handle does not resolve.
                        retVal = entity.Clone() as _Autodesk.DBObject;
                    }
                });
            }
            return retVal;
        }
    }
}
