// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): symbol tables and their records
// (blocks, layers, text styles, linetypes, registered applications, dimension styles).
// A table's records are the objects it owns (their Owner handle); names compare without case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// WorkingDatabase starts out null in this stub and changes only when something sets it. Inside
    /// the host it already names the current drawing's database.
    /// </summary>
    public static class HostApplicationServices
    {
        /// <summary>The database new entities take their defaults from; the host runner sets it to the open drawing's.</summary>
        public static Database WorkingDatabase { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<long> _records = new List<long>();

        private IEnumerable<SymbolTableRecord> Records() =>
            _records.Select(h => _db?.Lookup(h) as SymbolTableRecord).Where(r => r != null && r._ownerHandle == _handle);

        internal ObjectId Record(string name) =>
            Records().FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId ?? ObjectId.Null;

        public bool Has(string key) => !Record(key).IsNull;

        public ObjectId this[string key]
        {
            get
            {
                ObjectId id = Record(key);
                if (id.IsNull)
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
                return id;
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            AssertWriteEnabled();
            if (string.IsNullOrEmpty(value.Name))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            if (Has(value.Name))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.DuplicateRecordName, "eDuplicateRecordName");
            _db.AddObject(value, _handle);
            _records.Add(value._handle);
            return value.ObjectId;
        }

        /// <summary>The record of this name, created (outside any transaction) when missing.</summary>
        internal ObjectId EnsureRecord(string name, Func<SymbolTableRecord> create)
        {
            ObjectId id = Record(name);
            if (!id.IsNull)
                return id;
            SymbolTableRecord r = create();
            r._name = name;
            _db.AddObject(r, _handle);
            _records.Add(r._handle);
            return r.ObjectId;
        }

        internal void Attach(SymbolTableRecord r)
        {
            if (!_records.Contains(r._handle))
                _records.Add(r._handle);
        }

        public IEnumerator<ObjectId> GetEnumerator() => Records().Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        internal string _name = "";

        public string Name
        {
            get => _name;
            set
            {
                AssertWriteEnabled();
                if (_db != null && OwnerId.Target is SymbolTable t && !string.Equals(_name, value, StringComparison.OrdinalIgnoreCase) && t.Has(value))
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.DuplicateRecordName, "eDuplicateRecordName");
                _name = value;
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Name", _name);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _name = f.ReadString("Name", _name);
        }

        /// <summary>Type of the table records of this kind belong to.</summary>
        internal virtual Type TableType => null;

        protected internal override ObjectId DefaultOwnerId(Database db)
        {
            foreach (ObjectId id in new[] { db.BlockTableId, db.LayerTableId, db.TextStyleTableId, db.LinetypeTableId, db.RegAppTableId, db.DimStyleTableId })
                if (id.Target != null && TableType != null && TableType.IsInstanceOfType(id.Target))
                    return id;
            return ObjectId.Null;
        }

        protected internal override void OnLoaded() => (OwnerId.Target as SymbolTable)?.Attach(this);
    }

    public sealed class BlockTable : SymbolTable { }

    public sealed class LayerTable : SymbolTable { }

    public sealed class TextStyleTable : SymbolTable { }

    public sealed class LinetypeTable : SymbolTable { }

    public sealed class RegAppTable : SymbolTable { }

    public sealed class DimStyleTable : SymbolTable { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        private readonly List<long> _entities = new List<long>();

        internal override Type TableType => typeof(BlockTable);

        /// <summary>
        /// This stub decides by the name prefix alone. In the host, a record is a layout when it is
        /// linked to a layout object, whatever its name.
        /// </summary>
        public bool IsLayout => _name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || _name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);

        public ObjectId AppendEntity(Entity entity)
        {
            AssertWriteEnabled();
            if (_db == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase, "eNotInDatabase");
            Append(entity);
            return entity.ObjectId;
        }

        internal void Append(Entity entity)
        {
            _db.AddObject(entity, _handle);
            _entities.Add(entity._handle);
        }

        internal void Attach(Entity e)
        {
            if (!_entities.Contains(e._handle))
                _entities.Add(e._handle);
        }

        /// <summary>Ids of the entities in this block that are not erased.</summary>
        public IEnumerator<ObjectId> GetEnumerator() =>
            _entities.Select(h => _db.Lookup(h)).Where(o => o != null && o._ownerHandle == _handle && !o.IsErased).Select(o => o.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private bool _isLocked, _isFrozen, _isOff, _isPlottable = true;
        private Color _color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private string _linetype = "Continuous";
        private LineWeight _lineWeight = LineWeight.ByLineWeightDefault;
        private string _description = "";
        private byte _alpha = 255;

        internal override Type TableType => typeof(LayerTable);

        public Transparency Transparency { get => new Transparency(_alpha); set { AssertWriteEnabled(); _alpha = value.Alpha; } }

        public bool IsLocked { get => _isLocked; set { AssertWriteEnabled(); _isLocked = value; } }
        public bool IsFrozen { get => _isFrozen; set { AssertWriteEnabled(); _isFrozen = value; } }
        public bool IsOff { get => _isOff; set { AssertWriteEnabled(); _isOff = value; } }
        public bool IsPlottable { get => _isPlottable; set { AssertWriteEnabled(); _isPlottable = value; } }
        public Color Color { get => _color; set { AssertWriteEnabled(); _color = value; } }
        public LineWeight LineWeight { get => _lineWeight; set { AssertWriteEnabled(); _lineWeight = value; } }
        public string Description { get => _description; set { AssertWriteEnabled(); _description = value; } }

        public ObjectId LinetypeObjectId
        {
            // The layer keeps the linetype's name rather than its id, so renaming that linetype
            // makes this getter return Null. The host's layer holds the linetype id itself.
            get => _db == null ? ObjectId.Null : ((SymbolTable)_db.LinetypeTableId.Target).Record(_linetype);
            set
            {
                AssertWriteEnabled();
                _linetype = ((SymbolTableRecord)value.Target).Name;
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("IsLocked", _isLocked);
            f.Write("IsFrozen", _isFrozen);
            f.Write("IsOff", _isOff);
            f.Write("IsPlottable", _isPlottable);
            f.Write("Color", Entity.ColorText(_color));
            f.Write("Linetype", _linetype);
            f.Write("LineWeight", _lineWeight);
            f.Write("Description", _description);
            f.Write("Transparency", (long)_alpha);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _isLocked = f.ReadBool("IsLocked", _isLocked);
            _isFrozen = f.ReadBool("IsFrozen", _isFrozen);
            _isOff = f.ReadBool("IsOff", _isOff);
            _isPlottable = f.ReadBool("IsPlottable", _isPlottable);
            _color = f.Has("Color") ? Entity.ParseColor(f.ReadString("Color")) : _color;
            _linetype = f.ReadString("Linetype", _linetype);
            _lineWeight = f.ReadEnum("LineWeight", _lineWeight);
            _description = f.ReadString("Description", _description);
            _alpha = (byte)f.ReadInt("Transparency", _alpha);
        }
    }

    /// <summary>
    /// These text style, linetype, registered application and dimension style records carry only a
    /// name in this stub. The host's classes hold the font, pattern and dimension settings.
    /// </summary>
    public class TextStyleTableRecord : SymbolTableRecord
    {
        internal override Type TableType => typeof(TextStyleTable);
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        internal override Type TableType => typeof(LinetypeTable);
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
        internal override Type TableType => typeof(RegAppTable);
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
        internal override Type TableType => typeof(DimStyleTable);
    }

    /// <summary>A view: the part of the drawing shown, by its centre and size (the editor's current view uses it).</summary>
    public class ViewTableRecord : SymbolTableRecord
    {
        /// <summary>
        /// TableType is not overridden here, so DefaultOwnerId finds no owning table for a view. In
        /// the host, views belong to the drawing's view table.
        /// </summary>
        private Point2d _center;
        private double _height, _width;

        public Point2d CenterPoint { get => _center; set { AssertWriteEnabled(); _center = value; } }
        public double Height { get => _height; set { AssertWriteEnabled(); _height = value; } }
        public double Width { get => _width; set { AssertWriteEnabled(); _width = value; } }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("CenterPoint", _center);
            f.Write("Height", _height);
            f.Write("Width", _width);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _center = f.ReadPoint2d("CenterPoint", _center);
            _height = f.ReadDouble("Height", _height);
            _width = f.ReadDouble("Width", _width);
        }
    }
}
