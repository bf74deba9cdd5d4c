// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): the database object base class,
// and the drawing text file it is saved to.
//
// Drawing text file (Database.ReadStubDrawing(path), also ReadDwgFile; Database.SaveAs(path, DwgVersion)):
//     # comment                      (lines starting with # or ; and blank lines are skipped)
//     [Database]                     HandSeed, NamedObjectsDictionary, Clayer, Textstyle, Tablestyle, MLeaderstyle
//     Insunits = Meters              (handles), Insunits (UnitsValue name), Cannoscale = name,paper,drawing
//     [Line 2A]                      [<type> <handle hex>]; the handle may be left out (a fresh one is given)
//     Owner = 1F                     owner by handle; left out = model space for entities, the table for records
//     Layer = PIPES
//     StartPoint = 0,0,0             points x,y[,z]; numbers invariant culture; booleans true/false; enums by name
//     XData = 1001,MyApp             typed values <dxf code>,<value> (points x,y,z; ids by handle)
//     XData = 1000,PipeSlope|0.01
// A field is "Name = value"; a name may repeat (lists, in order). A value beginning with a double quote is
// a C-style quoted string (\\ \" \n \r \t); any other value is taken raw and trimmed. References between
// objects are handles (hex, 0 = null). <type> is the class name (Line, Pipe, ...), or the full name where
// two classes share a name (Autodesk.AutoCAD.* wins the short name). Entities join their owner block in
// file order; symbol table records join their table; vertices their polyline; DBDictionary lists its
// entries ("Entry = name,handle"); the first dictionary without owner is the named-object dictionary unless
// [Database] names it. What a drawing lacks (tables, model and paper space, layer 0, Standard styles,
// ACAD regapp, named-object dictionary) is created after the file's objects. SaveAs leaves erased objects out.
//
// Persistence hook: each class overrides
//     protected internal override void WriteFields(DwgFiler f) { base.WriteFields(f); f.Write("Name", value); ... }
//     protected internal override void ReadFields(DwgFiler f)  { base.ReadFields(f); x = f.ReadDouble("Name", x); ... }
// WriteFields writes every field; ReadFields reads each with the current value as default (a hand-written file
// may leave fields out) and replaces lists. The same pair takes the snapshot Transaction.Abort restores and
// makes Clone() copies. Every concrete class needs a constructor without parameters (any access); the type
// registry (DBObjectTypes) finds them by reflection over this assembly. Setters call AssertWriteEnabled()
// (the host refuses changes to an object not open for write, and Abort relies on it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class DBObject : Drawable
    {
        internal Database _db;
        internal long _handle;
        internal long _ownerHandle;
        internal bool _erased;
        internal OpenMode? _openMode;
        internal long _extDictHandle;
        private List<TypedValue> _xdata = new List<TypedValue>();

        public ObjectId ObjectId => _db == null ? ObjectId.Null : new ObjectId(_db, _handle);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(_db == null ? 0 : _handle);
        public Database Database => _db;
        public ObjectId OwnerId
        {
            get => _db == null || _ownerHandle == 0 ? ObjectId.Null : new ObjectId(_db, _ownerHandle);
            set => _ownerHandle = value.Handle.Value;
        }
        public bool IsErased => _erased;
        public bool IsWriteEnabled => _db == null || _openMode == OpenMode.ForWrite;
        public bool IsReadEnabled => _db == null || _openMode != null;
        public ObjectId ExtensionDictionary => _db == null || _extDictHandle == 0 ? ObjectId.Null : new ObjectId(_db, _extDictHandle);

        public event EventHandler Reappended;
        public event EventHandler Unappended;

        /// <summary>True while the host undoes a command; there is no undo command here.</summary>
        public bool IsUndoing => false;

        protected internal void AssertWriteEnabled()
        {
            if (!IsWriteEnabled)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotOpenForWrite, "eNotOpenForWrite");
        }

        public void UpgradeOpen()
        {
            if (_db == null || _openMode == OpenMode.ForWrite)
                return;
            if (_openMode == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotOpenForRead, "eNotOpenForRead");
            _db.TransactionManager.OpenForWrite(this);
        }

        public void DowngradeOpen()
        {
            if (_openMode == OpenMode.ForWrite)
                _openMode = OpenMode.ForRead;
        }

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            if (_erased == erasing)
                return;
            AssertWriteEnabled();
            _erased = erasing;
        }

        /// <summary>All extended data, one group per application (1001 first), or null when there is none.</summary>
        public ResultBuffer XData
        {
            get => _xdata.Count == 0 ? null : new ResultBuffer(Named().ToArray());
            set
            {
                AssertWriteEnabled();
                // each application in the buffer replaces its own group; a group with only the name removes it
                foreach (List<TypedValue> group in SplitXData(value == null ? new TypedValue[0] : value.AsArray()))
                {
                    string app = (string)group[0].Value;
                    if (_db != null && !_db.IsRegApp(app))
                        throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.RegappIdNotFound, "eRegappIdNotFound");
                    List<List<TypedValue>> groups = SplitXData(Named().ToArray()).ToList();
                    int i = groups.FindIndex(g => string.Equals((string)g[0].Value, app, StringComparison.OrdinalIgnoreCase));
                    if (group.Count == 1 && i >= 0)
                        groups.RemoveAt(i);
                    else if (group.Count > 1 && i >= 0)
                        groups[i] = group;
                    else if (group.Count > 1)
                        groups.Add(group);
                    _xdata = groups.SelectMany(g => g).ToList();
                }
                BindXData();
            }
        }

        /// <summary>The extended data with application names. In a database a group's 1001 value holds the id of its
        /// registered application (as the host links them), so renaming the application renames the group.</summary>
        private List<TypedValue> Named() => _xdata.Select(tv => tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName && tv.Value is ObjectId id
            ? new TypedValue(tv.TypeCode, (id.Target as SymbolTableRecord)?.Name ?? "") : tv).ToList();

        internal void BindXData()
        {
            if (_db == null || !(_db.RegAppTableId.Target is SymbolTable apps))
                return;
            _xdata = _xdata.Select(tv => tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName && tv.Value is string s && apps.Has(s)
                ? new TypedValue(tv.TypeCode, apps[s]) : tv).ToList();
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            List<TypedValue> group = SplitXData(Named().ToArray())
                .FirstOrDefault(g => string.Equals((string)g[0].Value, applicationName, StringComparison.OrdinalIgnoreCase));
            return group == null ? null : new ResultBuffer(group.ToArray());
        }

        private static IEnumerable<List<TypedValue>> SplitXData(TypedValue[] values)
        {
            List<TypedValue> group = null;
            foreach (TypedValue tv in values)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    if (group != null)
                        yield return group;
                    group = new List<TypedValue> { tv };
                }
                else if (group != null)
                    group.Add(tv);
                else
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eBadDxfSequence");
            }
            if (group != null)
                yield return group;
        }

        public override void Dispose() { }

        /// <summary>Writes this object's own fields (see the file comment). Overrides call base first.</summary>
        protected internal virtual void WriteFields(DwgFiler f)
        {
            if (_ownerHandle != 0)
                f.Write("Owner", new Handle(_ownerHandle).ToString());
            if (_erased)
                f.Write("Erased", true);
            if (_extDictHandle != 0)
                f.Write("ExtensionDictionary", new Handle(_extDictHandle).ToString());
            foreach (TypedValue tv in Named())
                f.Write("XData", tv);
        }

        /// <summary>Reads what WriteFields wrote. Overrides call base first.</summary>
        protected internal virtual void ReadFields(DwgFiler f)
        {
            _ownerHandle = f.Has("Owner") ? DwgFiler.ParseHandle(f.ReadString("Owner")) : _ownerHandle;
            _erased = f.ReadBool("Erased", false);
            _extDictHandle = f.Has("ExtensionDictionary") ? DwgFiler.ParseHandle(f.ReadString("ExtensionDictionary")) : 0;
            _xdata = f.ReadAll("XData").Select(f.ParseTypedValue).ToList();
            BindXData();
        }

        /// <summary>Called when the object has just joined a database (its handle is set).</summary>
        internal virtual void OnAdded() { }

        /// <summary>Called once a drawing is read, to join the owner (block, symbol table) named by Owner.</summary>
        protected internal virtual void OnLoaded() { }

        /// <summary>Default owner of this kind of object when a drawing file leaves Owner out.</summary>
        protected internal virtual ObjectId DefaultOwnerId(Database db) => ObjectId.Null;

        /// <summary>Copies this object (fields, extended data) into the owner's database under the owner; the map gets the id pair.</summary>
        public DBObject DeepClone(DBObject ownerObject, IdMapping idMap, bool isPrimary)
        {
            DBObject copy = (DBObject)Clone();
            if (ownerObject is BlockTableRecord btr && copy is Entity ent)
                btr.Append(ent);
            else
                ownerObject.Database.AddObject(copy, ownerObject._handle);
            idMap.Add(new IdPair(ObjectId, copy.ObjectId));
            return copy;
        }

        /// <summary>Copy of this object's fields (not added to any database).</summary>
        public virtual object Clone()
        {
            DBObject copy = DBObjectTypes.Create(GetType());
            DwgFiler f = new DwgFiler(_db);
            WriteFields(f);
            copy._db = _db;
            copy.ReadFields(f);
            copy._db = null;
            copy._ownerHandle = 0;
            copy._extDictHandle = 0;
            copy._erased = false;
            return copy;
        }
    }

    /// <summary>What an erase handler gets (the core names it; nothing raises erase events here).</summary>
    public class ObjectErasedEventArgs : EventArgs { }

    /// <summary>The type registry of the drawing file: class name to type, over every DBObject class of this assembly.</summary>
    public static class DBObjectTypes
    {
        private static Dictionary<string, Type> _byName;

        private static Dictionary<string, Type> Map
        {
            get
            {
                if (_byName != null)
                    return _byName;
                Dictionary<string, Type> map = new Dictionary<string, Type>(StringComparer.Ordinal);
                IEnumerable<Type> types = typeof(DBObject).Assembly.GetTypes()
                    .Where(t => typeof(DBObject).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                    .OrderBy(t => t.Namespace == "Autodesk.AutoCAD.DatabaseServices" ? 0 : 1).ThenBy(t => t.FullName);
                foreach (Type t in types)
                {
                    map[t.FullName] = t;
                    if (!map.ContainsKey(t.Name))
                        map[t.Name] = t;
                }
                return _byName = map;
            }
        }

        public static string NameOf(Type t) => Map.TryGetValue(t.Name, out Type s) && s == t ? t.Name : t.FullName;

        public static Type Find(string name) => Map.TryGetValue(name, out Type t) ? t : null;

        public static DBObject Create(Type t) => (DBObject)Activator.CreateInstance(t, true);
    }

    /// <summary>Fields of one object as text: written by WriteFields, read by ReadFields (see the file comment).</summary>
    public sealed class DwgFiler
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<long, Database> _idDatabases = new Dictionary<long, Database>();

        public DwgFiler(Database db)
        {
            Database = db;
        }

        public Database Database { get; }

        public void Write(string name, string value) => Fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
        public void Write(string name, double value) => Write(name, value.ToString("R", Inv));
        public void Write(string name, long value) => Write(name, value.ToString(Inv));
        public void Write(string name, bool value) => Write(name, value ? "true" : "false");
        public void Write(string name, Point3d p) => Write(name, Format(p));
        public void Write(string name, Point2d p) => Write(name, Format(p.X) + "," + Format(p.Y));
        public void Write(string name, Vector3d v) => Write(name, Format(v.X) + "," + Format(v.Y) + "," + Format(v.Z));
        public void Write(string name, ObjectId id)
        {
            Remember(id);
            Write(name, id.Handle.ToString());
        }

        /// <summary>Keeps the id's database for ParseObjectId (ids written inside a longer value).</summary>
        public void Remember(ObjectId id)
        {
            if (!id.IsNull)
                _idDatabases[id.Handle.Value] = id.Database;
        }
        public void Write(string name, Enum value) => Write(name, value.ToString());
        public void Write(string name, TypedValue tv)
        {
            if (tv.Value is ObjectId id)
                Remember(id);
            Write(name, FormatTypedValue(tv));
        }

        public bool Has(string name) => Fields.Any(kv => kv.Key == name);

        /// <summary>Raw values of every field of this name, in order.</summary>
        public List<string> ReadAll(string name) => Fields.Where(kv => kv.Key == name).Select(kv => kv.Value).ToList();

        public string ReadString(string name, string def = null)
        {
            foreach (KeyValuePair<string, string> kv in Fields)
                if (kv.Key == name)
                    return kv.Value;
            return def;
        }

        public double ReadDouble(string name, double def = 0) => Has(name) ? ParseDouble(ReadString(name)) : def;
        public int ReadInt(string name, int def = 0) => Has(name) ? int.Parse(ReadString(name), Inv) : def;
        public bool ReadBool(string name, bool def = false) => Has(name) ? bool.Parse(ReadString(name)) : def;
        public Point3d ReadPoint3d(string name, Point3d def = default(Point3d)) => Has(name) ? ParsePoint3d(ReadString(name)) : def;
        public Point2d ReadPoint2d(string name, Point2d def = default(Point2d)) => Has(name) ? ParsePoint2d(ReadString(name)) : def;
        public Vector3d ReadVector3d(string name, Vector3d def = default(Vector3d)) => Has(name) ? ParsePoint3d(ReadString(name)).GetAsVector() : def;
        public ObjectId ReadObjectId(string name) => Has(name) ? ParseObjectId(ReadString(name)) : ObjectId.Null;
        public T ReadEnum<T>(string name, T def) where T : struct => Has(name) ? (T)Enum.Parse(typeof(T), ReadString(name), true) : def;

        public ObjectId ParseObjectId(string s)
        {
            long h = ParseHandle(s);
            Database db = _idDatabases.TryGetValue(h, out Database known) ? known : Database;
            return h == 0 || db == null ? ObjectId.Null : new ObjectId(db, h);
        }

        public static long ParseHandle(string s) => long.Parse(s.Trim(), NumberStyles.HexNumber, Inv);
        public static double ParseDouble(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);
        public static string Format(double d) => d.ToString("R", Inv);
        public static string Format(Point3d p) => Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z);

        public static Point3d ParsePoint3d(string s)
        {
            double[] v = s.Split(',').Select(ParseDouble).ToArray();
            return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }

        public static Point2d ParsePoint2d(string s)
        {
            double[] v = s.Split(',').Select(ParseDouble).ToArray();
            return new Point2d(v[0], v[1]);
        }

        public static string FormatTypedValue(TypedValue tv)
        {
            object v = tv.Value;
            string text = v is double d ? Format(d) : v is Point3d p ? Format(p) : v is ObjectId id ? id.Handle.ToString()
                : v is IFormattable fm ? fm.ToString(null, Inv) : v?.ToString() ?? "";
            return tv.TypeCode.ToString(Inv) + "," + text;
        }

        public TypedValue ParseTypedValue(string s)
        {
            int comma = s.IndexOf(',');
            short code = short.Parse(comma < 0 ? s : s.Substring(0, comma), Inv);
            string text = comma < 0 ? "" : s.Substring(comma + 1);
            switch (TypedValue.KindOf(code))
            {
                case TypeKind.Double: return new TypedValue(code, ParseDouble(text));
                case TypeKind.Short: return new TypedValue(code, short.Parse(text, Inv));
                case TypeKind.Int: return new TypedValue(code, int.Parse(text, Inv));
                case TypeKind.Long: return new TypedValue(code, long.Parse(text, Inv));
                case TypeKind.Point: return new TypedValue(code, ParsePoint3d(text));
                case TypeKind.Id: return new TypedValue(code, ParseObjectId(text));
                case TypeKind.Handle: return new TypedValue(code, text);
                default: return new TypedValue(code, text);
            }
        }

        internal static string Quote(string v)
        {
            if (v.Length > 0 && !v.Contains("\n") && !v.Contains("\r") && v.Trim() == v && v[0] != '"')
                return v;
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in v)
                sb.Append(c == '\\' ? "\\\\" : c == '"' ? "\\\"" : c == '\n' ? "\\n" : c == '\r' ? "\\r" : c == '\t' ? "\\t" : c.ToString());
            return sb.Append('"').ToString();
        }

        internal static string Unquote(string v)
        {
            v = v.Trim();
            if (v.Length < 2 || v[0] != '"')
                return v;
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < v.Length - 1; i++)
            {
                char c = v[i];
                if (c == '\\' && i + 1 < v.Length - 1)
                {
                    char n = v[++i];
                    sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
