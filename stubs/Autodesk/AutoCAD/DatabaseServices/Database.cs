// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): the drawing database, an in-memory
// store of objects by handle, read from and saved to the drawing text file described in DBObject.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion
    {
        Current = 0
    }

    public enum UnitsValue
    {
        Undefined = 0,
        Inches = 1,
        Feet = 2,
        Miles = 3,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
        Kilometers = 7,
        MicroInches = 8,
        Mils = 9,
        Yards = 10,
        Angstroms = 11,
        Nanometers = 12,
        Microns = 13,
        Decimeters = 14,
        Dekameters = 15,
        Hectometers = 16,
        Gigameters = 17,
        Astronomical = 18,
        LightYears = 19,
        Parsecs = 20,
        USSurveyFeet = 21,
        USSurveyInch = 22,
        USSurveyYard = 23,
        USSurveyMile = 24
    }

    /// <summary>What a save handler gets (the plug-ins name it; nothing raises save events here).</summary>
    public class DatabaseIOEventArgs : EventArgs { }

    public class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 1;
        private long _blockTable, _layerTable, _textStyleTable, _regAppTable, _linetypeTable, _dimStyleTable, _nod;
        private long _clayer, _textstyle, _tablestyle, _mleaderstyle;

        /// <summary>
        /// The noDocument argument is ignored here, while in AutoCAD it decides whether the new
        /// database is tied to the current document.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing)
            {
                EnsureDefaults();
                EnsureDefaultRecords();
            }
        }

        public TransactionManager TransactionManager { get; }
        public string Filename { get; private set; } = "";
        public UnitsValue Insunits { get; set; } = UnitsValue.Meters;

        public ObjectId BlockTableId => Id(_blockTable);
        public ObjectId LayerTableId => Id(_layerTable);
        public ObjectId TextStyleTableId => Id(_textStyleTable);
        public ObjectId RegAppTableId => Id(_regAppTable);
        public ObjectId LinetypeTableId => Id(_linetypeTable);
        public ObjectId DimStyleTableId => Id(_dimStyleTable);
        public ObjectId NamedObjectsDictionaryId => Id(_nod);
        public ObjectId TableStyleDictionaryId => NamedDictionary("ACAD_TABLESTYLE");
        public ObjectId MLeaderStyleDictionaryId => NamedDictionary("ACAD_MLEADERSTYLE");
        /// <summary>
        /// This is always model space here, whereas in AutoCAD it follows the active space and can
        /// be a paper space layout.
        /// </summary>
        public ObjectId CurrentSpaceId => ModelSpaceId;
        public ObjectId ModelSpaceId => ((BlockTable)Lookup(_blockTable)).Record(BlockTableRecord.ModelSpace);
        public ObjectId PaperSpaceId => ((BlockTable)Lookup(_blockTable)).Record(BlockTableRecord.PaperSpace);

        /// <summary>The current annotation scale (CANNOSCALE); drawings here are at 1:1 unless the file says otherwise.</summary>
        public AnnotationScale Cannoscale { get; set; } = new AnnotationScale { Name = "1:1", PaperUnits = 1, DrawingUnits = 1 };

        public ObjectId Clayer { get => Id(_clayer); set => _clayer = value.Handle.Value; }
        public ObjectId Textstyle { get => Id(_textstyle); set => _textstyle = value.Handle.Value; }
        public ObjectId Tablestyle { get => Id(_tablestyle); set => _tablestyle = value.Handle.Value; }
        public ObjectId MLeaderstyle { get => Id(_mleaderstyle); set => _mleaderstyle = value.Handle.Value; }

        private ObjectId Id(long h) => h == 0 ? ObjectId.Null : new ObjectId(this, h);

        private ObjectId NamedDictionary(string name)
        {
            DBDictionary nod = (DBDictionary)Lookup(_nod);
            return nod.Contains(name) ? nod.GetAt(name) : ObjectId.Null;
        }

        internal DBObject Lookup(long handle) => _objects.TryGetValue(handle, out DBObject o) ? o : null;
        internal IEnumerable<DBObject> AllObjects => _objects.Values;

        internal bool IsRegApp(string name) => ((SymbolTable)Lookup(_regAppTable)).Has(name);

        /// <summary>Makes a new object database-resident under a fresh handle, owned by the given object.</summary>
        internal void AddObject(DBObject obj, long ownerHandle)
        {
            if (obj._db != null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.AlreadyInDb, "eAlreadyInDb");
            obj._db = this;
            obj._handle = _nextHandle++;
            obj._ownerHandle = ownerHandle;
            _objects[obj._handle] = obj;
            TransactionManager.ObjectAdded(obj);
            obj.BindXData();
            obj.OnAdded();
        }

        internal void RemoveObject(DBObject obj)
        {
            _objects.Remove(obj._handle);
            obj._erased = true;
            obj._openMode = null;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (_objects.ContainsKey(objHandle.Value) || (createIfNotFound && objHandle.Value != 0))
                return new ObjectId(this, objHandle.Value);
            throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.UnknownHandle, "eUnknownHandle");
        }

        public bool TryGetObjectId(Handle objHandle, out ObjectId id)
        {
            id = _objects.ContainsKey(objHandle.Value) ? new ObjectId(this, objHandle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        /// <summary>There is no undo here.</summary>
        public void DisableUndoRecording(bool disable) { }

        /// <summary>Copies the objects (their fields and extended data) into the owner; the map pairs source and copy ids.</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation)
        {
            // The deferTranslation argument is ignored, and each object is cloned and its ids
            // translated at once, whereas in AutoCAD passing true postpones the id translation to
            // a later step.
            foreach (ObjectId src in identifiers)
                src.Target.DeepClone(id.Target, mapping, true);
        }

        /// <summary>Creates whatever a drawing needs and lacks: tables, model and paper space, layer 0, styles.</summary>
        private void EnsureDefaults()
        {
            _blockTable = Ensure(_blockTable, () => new BlockTable());
            _layerTable = Ensure(_layerTable, () => new LayerTable());
            _textStyleTable = Ensure(_textStyleTable, () => new TextStyleTable());
            _linetypeTable = Ensure(_linetypeTable, () => new LinetypeTable());
            _regAppTable = Ensure(_regAppTable, () => new RegAppTable());
            _dimStyleTable = Ensure(_dimStyleTable, () => new DimStyleTable());
            _nod = Ensure(_nod, () => new DBDictionary());
        }

        private long Ensure(long handle, Func<DBObject> create)
        {
            if (handle != 0 && _objects.ContainsKey(handle))
                return handle;
            DBObject obj = create();
            AddObject(obj, 0);
            return obj._handle;
        }

        /// <summary>Records and dictionary entries every drawing has.</summary>
        private void EnsureDefaultRecords()
        {
            BlockTable bt = (BlockTable)Lookup(_blockTable);
            bt.EnsureRecord(BlockTableRecord.ModelSpace, () => new BlockTableRecord());
            bt.EnsureRecord(BlockTableRecord.PaperSpace, () => new BlockTableRecord());
            ObjectId layer0 = ((SymbolTable)Lookup(_layerTable)).EnsureRecord("0", () => new LayerTableRecord());
            ObjectId standard = ((SymbolTable)Lookup(_textStyleTable)).EnsureRecord("Standard", () => new TextStyleTableRecord());
            SymbolTable lt = (SymbolTable)Lookup(_linetypeTable);
            lt.EnsureRecord("ByBlock", () => new LinetypeTableRecord());
            lt.EnsureRecord("ByLayer", () => new LinetypeTableRecord());
            lt.EnsureRecord("Continuous", () => new LinetypeTableRecord());
            ((SymbolTable)Lookup(_regAppTable)).EnsureRecord("ACAD", () => new RegAppTableRecord());
            ((SymbolTable)Lookup(_dimStyleTable)).EnsureRecord("Standard", () => new DimStyleTableRecord());
            DBDictionary nod = (DBDictionary)Lookup(_nod);
            nod.EnsureEntry("ACAD_GROUP", () => new DBDictionary());
            DBDictionary tableStyles = (DBDictionary)Lookup(nod.EnsureEntry("ACAD_TABLESTYLE", () => new DBDictionary()).Handle.Value);
            ObjectId tableStyle = tableStyles.EnsureEntry("Standard", () => new TableStyle());
            DBDictionary mleaderStyles = (DBDictionary)Lookup(nod.EnsureEntry("ACAD_MLEADERSTYLE", () => new DBDictionary()).Handle.Value);
            ObjectId mleaderStyle = mleaderStyles.EnsureEntry("Standard", () => new MLeaderStyle());
            if (Lookup(_clayer) == null)
                _clayer = layer0.Handle.Value;
            if (Lookup(_textstyle) == null)
                _textstyle = standard.Handle.Value;
            if (Lookup(_tablestyle) == null)
                _tablestyle = tableStyle.Handle.Value;
            if (Lookup(_mleaderstyle) == null)
                _mleaderstyle = mleaderStyle.Handle.Value;
        }

        /// <summary>DWG cannot be read here: reads the drawing text file of this stand-in (DBObject.cs) instead.</summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password) => ReadStubDrawing(fileName);

        /// <summary>The graph of this drawing and its external references; no references are attached here, so only the host node.</summary>
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts) => new XrefGraph(new XrefGraphNode(this));

        /// <summary>Reads a drawing text file (format: DBObject.cs) into this database, replacing its contents.</summary>
        public void ReadStubDrawing(string fileName)
        {
            _objects.Clear();
            _blockTable = _layerTable = _textStyleTable = _regAppTable = _linetypeTable = _dimStyleTable = _nod = 0;
            List<Tuple<string, string, DwgFiler>> blocks = new List<Tuple<string, string, DwgFiler>>();
            DwgFiler header = new DwgFiler(this);
            DwgFiler current = null;
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == ';')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    string[] head = line.Substring(1, line.Length - 2).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (head.Length == 0)
                        throw new FormatException(fileName + "(" + lineNo + "): empty block header");
                    if (head[0] == "Database")
                        current = header;
                    else
                    {
                        current = new DwgFiler(this);
                        blocks.Add(Tuple.Create(head[0], head.Length > 1 ? head[1] : null, current));
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0 || current == null)
                    throw new FormatException(fileName + "(" + lineNo + "): expected [Type Handle] or Name = value");
                current.Write(line.Substring(0, eq).Trim(), DwgFiler.Unquote(line.Substring(eq + 1)));
            }

            long seed = header.Has("HandSeed") ? DwgFiler.ParseHandle(header.ReadString("HandSeed")) : 1;
            foreach (var b in blocks)
                if (b.Item2 != null)
                    seed = Math.Max(seed, DwgFiler.ParseHandle(b.Item2) + 1);
            _nextHandle = seed;
            List<Tuple<DBObject, DwgFiler>> loaded = new List<Tuple<DBObject, DwgFiler>>();
            foreach (var b in blocks)
            {
                Type t = DBObjectTypes.Find(b.Item1) ?? throw new FormatException(fileName + ": unknown object type " + b.Item1);
                DBObject obj = DBObjectTypes.Create(t);
                obj._db = this;
                obj._handle = b.Item2 != null ? DwgFiler.ParseHandle(b.Item2) : _nextHandle++;
                if (_objects.ContainsKey(obj._handle))
                    throw new FormatException(fileName + ": handle " + b.Item2 + " given twice");
                _objects[obj._handle] = obj;
                loaded.Add(Tuple.Create(obj, b.Item3));
            }
            foreach (var l in loaded)
            {
                l.Item1.ReadFields(l.Item2);
                if (l.Item1 is BlockTable) _blockTable = l.Item1._handle;
                else if (l.Item1 is LayerTable) _layerTable = l.Item1._handle;
                else if (l.Item1 is TextStyleTable) _textStyleTable = l.Item1._handle;
                else if (l.Item1 is LinetypeTable) _linetypeTable = l.Item1._handle;
                else if (l.Item1 is RegAppTable) _regAppTable = l.Item1._handle;
                else if (l.Item1 is DimStyleTable) _dimStyleTable = l.Item1._handle;
            }
            _nod = header.Has("NamedObjectsDictionary") ? DwgFiler.ParseHandle(header.ReadString("NamedObjectsDictionary"))
                : loaded.Select(l => l.Item1).FirstOrDefault(o => o is DBDictionary && o._ownerHandle == 0)?._handle ?? 0;
            EnsureDefaults();
            // records and other non-entities join their owners first, then what the drawing lacks is
            // created (model space, layer 0, ...), then entities join their blocks
            foreach (bool entities in new[] { false, true })
            {
                foreach (var l in loaded.Where(l => l.Item1 is Entity == entities))
                {
                    if (l.Item1._ownerHandle == 0 && l.Item1._handle != _nod)
                        l.Item1._ownerHandle = l.Item1.DefaultOwnerId(this).Handle.Value;
                    l.Item1.OnLoaded();
                }
                if (!entities)
                {
                    ReadHeader(header);
                    EnsureDefaultRecords();
                }
            }
            foreach (var l in loaded)
                l.Item1.BindXData();
            Filename = Path.GetFullPath(fileName);
        }

        private void ReadHeader(DwgFiler h)
        {
            _clayer = h.Has("Clayer") ? DwgFiler.ParseHandle(h.ReadString("Clayer")) : 0;
            _textstyle = h.Has("Textstyle") ? DwgFiler.ParseHandle(h.ReadString("Textstyle")) : 0;
            _tablestyle = h.Has("Tablestyle") ? DwgFiler.ParseHandle(h.ReadString("Tablestyle")) : 0;
            _mleaderstyle = h.Has("MLeaderstyle") ? DwgFiler.ParseHandle(h.ReadString("MLeaderstyle")) : 0;
            Insunits = h.ReadEnum("Insunits", Insunits);
            if (h.Has("Cannoscale"))
            {
                string[] c = h.ReadString("Cannoscale").Split(',');
                Cannoscale = new AnnotationScale { Name = c[0], PaperUnits = DwgFiler.ParseDouble(c[1]), DrawingUnits = DwgFiler.ParseDouble(c[2]) };
            }
        }

        /// <summary>Writes the drawing text file (format: DBObject.cs); erased objects are left out.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            // The version argument is ignored and a text file is written, unlike AutoCAD, which
            // writes a DWG file in the requested format.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# drawing text file of the CAD host stand-in (see stubs/Autodesk/AutoCAD/DatabaseServices/DBObject.cs)");
            sb.AppendLine("[Database]");
            sb.AppendLine("HandSeed = " + new Handle(_nextHandle));
            sb.AppendLine("NamedObjectsDictionary = " + new Handle(_nod));
            sb.AppendLine("Clayer = " + new Handle(_clayer));
            sb.AppendLine("Textstyle = " + new Handle(_textstyle));
            sb.AppendLine("Tablestyle = " + new Handle(_tablestyle));
            sb.AppendLine("MLeaderstyle = " + new Handle(_mleaderstyle));
            sb.AppendLine("Insunits = " + Insunits);
            sb.AppendLine("Cannoscale = " + Cannoscale.Name + "," + DwgFiler.Format(Cannoscale.PaperUnits) + "," + DwgFiler.Format(Cannoscale.DrawingUnits));
            foreach (DBObject obj in _objects.Values.Where(o => !o.IsErased).OrderBy(o => o._handle))
            {
                DwgFiler f = new DwgFiler(this);
                obj.WriteFields(f);
                sb.AppendLine();
                sb.AppendLine("[" + DBObjectTypes.NameOf(obj.GetType()) + " " + obj.Handle + "]");
                foreach (KeyValuePair<string, string> kv in f.Fields)
                    sb.AppendLine(kv.Key + " = " + DwgFiler.Quote(kv.Value));
            }
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));
            Filename = Path.GetFullPath(fileName);
        }

        /// <summary>
        /// Nothing is released here, unlike AutoCAD, where disposing frees the native drawing
        /// database behind the object.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Name = paper units : drawing units; Scale = paper / drawing.</summary>
    public class AnnotationScale
    {
        public string Name { get; set; }
        public double PaperUnits { get; set; }
        public double DrawingUnits { get; set; }
        public double Scale => PaperUnits / DrawingUnits;
    }

    public class GraphNode
    {
        internal readonly List<GraphNode> Outs = new List<GraphNode>();

        public int NumOut => Outs.Count;

        public GraphNode Out(int index) => Outs[index];
    }

    public class XrefGraphNode : GraphNode
    {
        internal XrefGraphNode(Database db)
        {
            Database = db;
        }

        public Database Database { get; }
    }

    public class XrefGraph
    {
        private readonly List<XrefGraphNode> _nodes = new List<XrefGraphNode>();

        internal XrefGraph(XrefGraphNode host)
        {
            _nodes.Add(host);
        }

        public int NumNodes => _nodes.Count;

        public XrefGraphNode GetXrefNode(int index) => _nodes[index];
    }

    public class IdPair
    {
        public IdPair(ObjectId key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public ObjectId Key { get; }
        public ObjectId Value { get; }
    }

    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        private readonly List<IdPair> _pairs = new List<IdPair>();

        public void Add(IdPair pair) => _pairs.Add(pair);
        public IdPair this[ObjectId key] => _pairs.First(p => p.Key == key);
        public IEnumerator<IdPair> GetEnumerator() => _pairs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _pairs.GetEnumerator();
        public void Dispose() { }
    }
}
