// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): civil base objects, the helper
// through which the civil stand-in reaches the in-memory database, and the drawing-file persistence
// of civil objects.
//
// Drawing file (format in stubs/Autodesk/AutoCAD/DatabaseServices/DBObject.cs): a civil object writes
// every auto-property it holds of a plain type under the property's name ("StartPoint = 0,0,99.5",
// "NetworkId = 2B", "PartSizeName = 300 mm"), and its lists under the names given by [Saved]
// (one line per item). Fields a hand-written file leaves out keep their defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A civil object that is not drawn (styles, part families, ...).</summary>
    public class DBObject : AcDb.DBObject
    {
        public string Name { get; set; } = "";

        protected internal override void WriteFields(DwgFiler f) { base.WriteFields(f); CivilFiler.Write(this, f); }
        protected internal override void ReadFields(DwgFiler f) { base.ReadFields(f); CivilFiler.Read(this, f); }
    }

    /// <summary>A drawn civil object: a name, a description and a style.</summary>
    public class Entity : AcDb.Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ObjectId StyleId { get; set; }
        public string StyleName
        {
            get => CivilDb.Get<Styles.StyleBase>(StyleId)?.Name ?? "";
            set
            {
                AssertWriteEnabled();
                // the style of that name in this kind of object's style collection
                var st = ApplicationServices.CivilDocument.GetCivilDocument(Database).Styles;
                Styles.StyleCollectionBase styles = this is FeatureLine ? st.FeatureLineStyles : null;
                var style = styles != null && styles.Contains(value) ? CivilDb.Get<Styles.StyleBase>(styles[value])
                    : CivilDb.ObjectsOf<Styles.StyleBase>(Database).FirstOrDefault(s => s.Name == value);
                StyleId = style?.ObjectId ?? throw new ArgumentException("No style named " + value + ".");
            }
        }
        /// <summary>For a data reference, the drawing it comes from (empty for an object of this drawing).</summary>
        public string ReferenceSourceDrawing { get; set; } = "";
        public bool IsReferenceObject => ReferenceSourceDrawing.Length > 0;
        public ReferenceInfo GetReferenceInfo()
            => IsReferenceObject ? new ReferenceInfo(ReferenceSourceDrawing) : throw new InvalidOperationException("The object is not a data reference.");

        protected internal override void WriteFields(DwgFiler f) { base.WriteFields(f); CivilFiler.Write(this, f); }
        protected internal override void ReadFields(DwgFiler f) { base.ReadFields(f); CivilFiler.Read(this, f); }
    }

    public class ReferenceInfo
    {
        internal ReferenceInfo(string source) { SourceDrawing = source; }
        public string SourceDrawing { get; }
    }

    /// <summary>Marks a list field saved in the drawing file, one line per item under the given name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class SavedAttribute : Attribute
    {
        public SavedAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Writes and reads the fields of civil objects (see the file comment).</summary>
    internal static class CivilFiler
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<Type, List<(FieldInfo field, string name)>> cache = new Dictionary<Type, List<(FieldInfo, string)>>();

        static List<(FieldInfo field, string name)> Fields(Type t)
        {
            lock (cache)
            {
                if (cache.TryGetValue(t, out var list)) return list;
                list = new List<(FieldInfo, string)>();
                for (var c = t; c != null && c.Namespace != null && c.Namespace.StartsWith("Autodesk.Civil"); c = c.BaseType)
                    foreach (var fi in c.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        var saved = fi.GetCustomAttribute<SavedAttribute>();
                        if (saved != null) list.Add((fi, saved.Name));
                        else if (fi.Name.StartsWith("<") && fi.Name.EndsWith(">k__BackingField") && Simple(fi.FieldType))
                            list.Add((fi, fi.Name.Substring(1, fi.Name.IndexOf('>') - 1)));
                    }
                return cache[t] = list;
            }
        }

        static bool Simple(Type t) => t == typeof(string) || t == typeof(double) || t == typeof(int) || t == typeof(bool)
            || t.IsEnum || t == typeof(Point3d) || t == typeof(Point2d) || t == typeof(ObjectId) || t == typeof(string[]);

        static string Num(double d) => d.ToString("R", Inv);

        static string Format(object v, DwgFiler f) => v switch
        {
            double d => Num(d),
            bool b => b ? "true" : "false",
            Point3d p => Num(p.X) + "," + Num(p.Y) + "," + Num(p.Z),
            Point2d p => Num(p.X) + "," + Num(p.Y),
            ObjectId id => Remember(f, id),
            string[] a => string.Join("|", a),
            int[] a => string.Join(",", a.Select(i => i.ToString(Inv))),
            IFormattable fm => fm.ToString(null, Inv),
            ICivilItem item => item.Format(),
            null => "",
            _ => v.ToString(),
        };

        static string Remember(DwgFiler f, ObjectId id) { f.Remember(id); return id.Handle.ToString(); }

        static object Parse(Type t, string s, DwgFiler f)
        {
            if (t == typeof(string)) return s;
            if (t == typeof(double)) return DwgFiler.ParseDouble(s);
            if (t == typeof(int)) return int.Parse(s.Trim(), Inv);
            if (t == typeof(bool)) return bool.Parse(s.Trim());
            if (t.IsEnum) return Enum.Parse(t, s.Trim(), true);
            if (t == typeof(Point3d)) return DwgFiler.ParsePoint3d(s);
            if (t == typeof(Point2d)) return DwgFiler.ParsePoint2d(s);
            if (t == typeof(ObjectId)) return f.ParseObjectId(s);
            if (t == typeof(string[])) return s.Length == 0 ? new string[0] : s.Split('|');
            if (t == typeof(int[])) return s.Split(',').Select(x => int.Parse(x.Trim(), Inv)).ToArray();
            if (typeof(ICivilItem).IsAssignableFrom(t)) { var item = (ICivilItem)Activator.CreateInstance(t, true); item.Parse(s, f); return item; }
            throw new NotSupportedException("Cannot read a " + t.Name + " from the drawing file.");
        }

        internal static void Write(object o, DwgFiler f)
        {
            foreach (var (fi, name) in Fields(o.GetType()))
            {
                object v = fi.GetValue(o);
                if (v is IList list && !(v is Array)) { foreach (object item in list) f.Write(name, Format(item, f)); }
                else f.Write(name, Format(v, f));
            }
        }

        internal static void Read(object o, DwgFiler f)
        {
            foreach (var (fi, name) in Fields(o.GetType()))
            {
                if (typeof(IList).IsAssignableFrom(fi.FieldType) && !fi.FieldType.IsArray)
                {
                    var list = (IList)fi.GetValue(o);
                    var itemType = fi.FieldType.IsGenericType ? fi.FieldType.GetGenericArguments()[0] : fi.FieldType.BaseType.GetGenericArguments()[0];
                    list.Clear();
                    foreach (string s in f.ReadAll(name)) list.Add(Parse(itemType, s, f));
                }
                else if (f.Has(name)) fi.SetValue(o, Parse(fi.FieldType, f.ReadString(name), f));
            }
        }
    }

    /// <summary>A list item of a civil object that is written as one line of text.</summary>
    internal interface ICivilItem
    {
        string Format();
        void Parse(string s, DwgFiler f);
    }

    internal static class CivilDb
    {
        /// <summary>The object behind an id without opening it (the stand-in's own reads); null when it is none of T.</summary>
        internal static T Get<T>(ObjectId id) where T : AcDb.DBObject => id.IsNull ? null : id.Target as T;

        /// <summary>All live objects of type T in a database, in handle order.</summary>
        internal static IEnumerable<T> ObjectsOf<T>(Database db) where T : AcDb.DBObject
        {
            if (db == null) return Enumerable.Empty<T>();
            return db.AllObjects.OfType<T>().Where(o => !o.IsErased).OrderBy(o => o.Handle.Value).ToList();
        }

        /// <summary>Adds a new object to a database (entities into model space) and returns its id; the top transaction owns it.</summary>
        internal static ObjectId Add(Database db, AcDb.DBObject obj)
        {
            if (obj is AcDb.Entity e)
            {
                var ms = (BlockTableRecord)db.ModelSpaceId.Target;
                e.SetDatabaseDefaults(db);
                ms.Append(e);
            }
            else
                db.AddObject(obj, 0);
            return obj.ObjectId;
        }

        /// <summary>Path segment from a to b: straight, or an arc in plan (at a's elevation) for a bulge (ccw positive).</summary>
        internal static CurveSegment Bulged(Point3d a, Point3d b, double bulge)
        {
            if (bulge == 0) return CurveSegment.Line(a, b);
            double sweep = 4 * Math.Atan(bulge), chord = new Point2d(a.X, a.Y).GetDistanceTo(new Point2d(b.X, b.Y));
            double r = BulgeRadius(chord, bulge), d = r * Math.Cos(Math.Abs(sweep) / 2) * Math.Sign(sweep);
            double ux = (b.X - a.X) / chord, uy = (b.Y - a.Y) / chord;
            var c = new Point3d((a.X + b.X) / 2 - uy * d, (a.Y + b.Y) / 2 + ux * d, a.Z);
            return CurveSegment.Arc(c, r, Math.Atan2(a.Y - c.Y, a.X - c.X), sweep, Vector3d.ZAxis);
        }

        /// <summary>Radius of the arc a bulge makes of a chord (0 for none).</summary>
        internal static double BulgeRadius(double chord, double bulge) => bulge == 0 ? 0 : chord / (2 * Math.Sin(2 * Math.Atan(Math.Abs(bulge))));

        /// <summary>Length of a chord bent by a bulge (the chord itself for none).</summary>
        internal static double BulgeLength(double chord, double bulge) => bulge == 0 ? chord : BulgeRadius(chord, bulge) * 4 * Math.Atan(Math.Abs(bulge));

        /// <summary>The four sides of a plan rectangle from a corner and its size.</summary>
        internal static List<CurveSegment> Box(Point3d corner, double width, double height)
        {
            var p = new[] { corner, corner + new Vector3d(width, 0, 0), corner + new Vector3d(width, height, 0), corner + new Vector3d(0, height, 0) };
            return Enumerable.Range(0, 4).Select(i => CurveSegment.Line(p[i], p[(i + 1) % 4])).ToList();
        }

        internal static ObjectIdCollection ToIds<T>(IEnumerable<T> objs) where T : AcDb.DBObject
        {
            var ids = new ObjectIdCollection();
            foreach (var o in objs) ids.Add(o.ObjectId);
            return ids;
        }
    }
}
