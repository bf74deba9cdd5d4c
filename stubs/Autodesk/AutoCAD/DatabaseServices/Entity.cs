// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): entities (objects drawn in a block),
// their common properties, extents and intersections.
// Geometry: an entity with a path overrides the internal Segments() (lines and arcs, see CurveSegment in
// Curve.cs); IntersectWith and the default GeometricExtents work from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect
    {
        OnBothOperands = 0,
        ExtendThis = 1,
        ExtendArgument = 2,
        ExtendBoth = 3
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByBlock = -2,
        ByLayer = -1,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d e)
        {
            AddPoint(e.MinPoint);
            AddPoint(e.MaxPoint);
        }

        /// <summary>Becomes the box around the transformed corners.</summary>
        public void TransformBy(Matrix3d mat)
        {
            Point3d a = MinPoint, b = MaxPoint;
            Point3d first = a.TransformBy(mat);
            MinPoint = MaxPoint = first;
            foreach (double x in new[] { a.X, b.X })
                foreach (double y in new[] { a.Y, b.Y })
                    foreach (double z in new[] { a.Z, b.Z })
                        AddPoint(new Point3d(x, y, z).TransformBy(mat));
        }

        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public abstract class Entity : DBObject
    {
        private string _layer = "0";
        private Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        private bool _visible = true;

        public string Layer
        {
            get => _layer;
            set
            {
                AssertWriteEnabled();
                CheckRecord(LookupDatabase?.LayerTableId, value);
                _layer = value;
            }
        }

        public ObjectId LayerId
        {
            get => LayerTable()?.Record(_layer) ?? ObjectId.Null;
            set => Layer = ((SymbolTableRecord)value.Target).Name;
        }

        public Color Color
        {
            get => _color;
            set
            {
                AssertWriteEnabled();
                _color = value;
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                AssertWriteEnabled();
                _visible = value;
            }
        }

        /// <summary>There is no screen here.</summary>
        public void Highlight() { }

        public void Unhighlight() { }

        /// <summary>Takes layer and colour from the working database's current settings.</summary>
        public void SetDatabaseDefaults() => SetDatabaseDefaults(_db ?? HostApplicationServices.WorkingDatabase);

        public void SetDatabaseDefaults(Database db)
        {
            if (db == null)
                return;
            AssertWriteEnabled();
            // Only layer and colour are set here, plus whatever OnSetDatabaseDefaults adds, and
            // colour is always ByLayer; AutoCAD takes the current colour, linetype, linetype
            // scale, lineweight and other current settings as well.
            _layer = ((SymbolTableRecord)db.Clayer.Target)?.Name ?? "0";
            _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            OnSetDatabaseDefaults(db);
        }

        /// <summary>Class-specific defaults from the database (text style, table style, ...).</summary>
        internal virtual void OnSetDatabaseDefaults(Database db) { }

        /// <summary>Takes over layer, colour and visibility of another entity.</summary>
        internal void CopyEntityFields(Entity e)
        {
            _layer = e._layer;
            _color = e._color;
            _visible = e._visible;
        }

        /// <summary>The database names are looked up in: the object's, else the working database (as the host does).</summary>
        private Database LookupDatabase => _db ?? HostApplicationServices.WorkingDatabase;

        private static void CheckRecord(ObjectId? tableId, string name)
        {
            if (tableId?.Target is SymbolTable table && !table.Has(name))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
        }

        private SymbolTable LayerTable() => _db == null ? null : (SymbolTable)_db.LayerTableId.Target;

        internal bool IsOnLockedLayer() => LayerId.Target is LayerTableRecord ltr && ltr.IsLocked;

        /// <summary>The path of this entity as line and arc segments (empty when it has none).</summary>
        internal virtual List<CurveSegment> Segments() => new List<CurveSegment>();

        /// <summary>True when the path may be extended beyond its ends (single lines and arcs).</summary>
        internal virtual bool CanExtend => false;

        public virtual Extents3d GeometricExtents
        {
            get
            {
                List<CurveSegment> segs = Segments();
                // An entity class without a Segments override has no extents here and throws,
                // whereas AutoCAD computes extents from the entity's own geometry.
                if (segs.Count == 0)
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidExtents, "eInvalidExtents");
                Extents3d ext = new Extents3d(segs[0].Start, segs[0].Start);
                foreach (CurveSegment s in segs)
                    foreach (Point3d p in s.BoundPoints())
                        ext.AddPoint(p);
                return ext;
            }
        }

        public virtual Extents3d? Bounds
        {
            get
            {
                try
                {
                    return GeometricExtents;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    return null;
                }
            }
        }

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points, 0L, 0L);

        /// <summary>Adds the points where the two paths meet in space (extended as asked) to points.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
        {
            // The graphics system markers are ignored in this stub, whereas AutoCAD uses them to
            // pick subentities; extension applies only where CanExtend is true.
            bool extThis = (intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth) && CanExtend;
            bool extOther = (intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth) && entityPointer.CanExtend;
            foreach (CurveSegment a in Segments())
                foreach (CurveSegment b in entityPointer.Segments())
                    foreach (Point3d p in CurveSegment.Intersections(a, extThis, b, extOther))
                        if (!points.Any(q => q.DistanceTo(p) <= CurveSegment.Tol))
                            points.Add(p);
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Layer", _layer);
            f.Write("Color", ColorText(_color));
            f.Write("Visible", _visible);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _layer = f.ReadString("Layer", _layer);
            _color = f.Has("Color") ? ParseColor(f.ReadString("Color")) : _color;
            _visible = f.ReadBool("Visible", _visible);
        }

        protected internal override ObjectId DefaultOwnerId(Database db) => db.ModelSpaceId;

        protected internal override void OnLoaded()
        {
            if (OwnerId.Target is BlockTableRecord btr)
                btr.Attach(this);
        }

        /// <summary>Colour as text: ByLayer, ByBlock, an index 1..255, or r,g,b.</summary>
        internal static string ColorText(Color c) =>
            c.IsByLayer ? "ByLayer" : c.IsByBlock ? "ByBlock" : c.IsByColor ? c.Red + "," + c.Green + "," + c.Blue : c.ColorIndex.ToString();

        internal static Color ParseColor(string s)
        {
            if (s.Equals("ByLayer", StringComparison.OrdinalIgnoreCase))
                return Color.FromColorIndex(ColorMethod.ByLayer, 256);
            if (s.Equals("ByBlock", StringComparison.OrdinalIgnoreCase))
                return Color.FromColorIndex(ColorMethod.ByBlock, 0);
            string[] rgb = s.Split(',');
            return rgb.Length == 3 ? Color.FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]))
                : Color.FromColorIndex(ColorMethod.ByAci, short.Parse(s));
        }
    }
}
