// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): gravity pipe networks, their
// pipes and structures, part data, and the shortest path along the connections.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    public enum PartType { Unknown = 0, None = 1, Pipe = 2, Structure = 3, StructNull = 4, ConcreteBarrelRect = 5 }
    public enum SweptShapeType { Circular, Box, Rectangular, Arch }
    public enum BoundingShapeType { Cylinder, Box }
    public enum PipeSubEntityType { Straight, Curved }
    public enum ConnectorPositionType { Start, End }
    public enum FlowDirectionType { StartToEnd, EndToStart, Downhill }
    public enum StructureControlSumpType { ByDepth, ByElevation }
    public enum PartContextType
    {
        Undefined = 0,
        FlowAnalysisManning = 1,
        FlowAnalysisHW = 2,
        FlowAnalysisDW = 3,
    }

    /// <summary>A gravity pipe network: pipes and structures name it as their network.</summary>
    public class Network : Entity
    {
        public ObjectId PartsListId { get; set; }
        public string PartsListName => CivilDb.Get<DBObject>(PartsListId)?.Name ?? "";

        public static ObjectId Create(CivilDocument doc, ref string name)
        {
            string baseName = string.IsNullOrEmpty(name) ? "Network" : name, n = baseName;
            var used = CivilDb.ObjectsOf<Network>(doc.Database).Select(x => x.Name).ToList();
            for (int i = 1; used.Contains(n); i++) n = baseName + " (" + i + ")";
            name = n;
            return CivilDb.Add(doc.Database, new Network { Name = n });
        }

        internal IEnumerable<T> Parts<T>() where T : Part => CivilDb.ObjectsOf<T>(Database).Where(p => p.NetworkId == ObjectId);
        public ObjectIdCollection GetPipeIds() => CivilDb.ToIds(Parts<Pipe>());
        public ObjectIdCollection GetStructureIds() => CivilDb.ToIds(Parts<Structure>());

        /// <summary>
        /// Shortest walk over the connections (pipe ends to structures) from one part to another,
        /// weighted by the pipes' 2D centre-to-centre lengths. The result starts with the start part
        /// and stops before the end part; the two parts must be connected, else ArgumentException.
        /// </summary>
        public static ObjectIdCollection FindShortestNetworkPath(ObjectId startPartId, ObjectId endPartId, ref double pathLength)
        {
            var start = CivilDb.Get<Part>(startPartId);
            var end = CivilDb.Get<Part>(endPartId);
            if (start == null || end == null) throw new ArgumentException("Both ids must be pipe network parts.");
            pathLength = 0;
            if (startPartId == endPartId) return new ObjectIdCollection();
            if (start.NetworkId != end.NetworkId) throw new ArgumentException("The parts are in different networks.");

            var net = CivilDb.Get<Network>(start.NetworkId);
            var pipes = net.Parts<Pipe>().ToList();
            Func<ObjectId, double> weight = id => CivilDb.Get<Pipe>(id)?.Length2DCenterToCenter ?? 0;
            var dist = new Dictionary<ObjectId, double> { [startPartId] = weight(startPartId) };
            var prev = new Dictionary<ObjectId, ObjectId>();
            var done = new HashSet<ObjectId>();
            while (true)
            {
                var open = dist.Where(kv => !done.Contains(kv.Key)).OrderBy(kv => kv.Value).ToList();
                if (open.Count == 0) throw new ArgumentException("The parts are not connected.");
                var cur = open[0].Key;
                if (cur == endPartId) break;
                done.Add(cur);
                var next = new List<ObjectId>();
                if (CivilDb.Get<Part>(cur) is Pipe cp)
                {
                    if (!cp.StartStructureId.IsNull) next.Add(cp.StartStructureId);
                    if (!cp.EndStructureId.IsNull) next.Add(cp.EndStructureId);
                }
                else
                    next.AddRange(pipes.Where(p => p.StartStructureId == cur || p.EndStructureId == cur).Select(p => p.ObjectId));
                foreach (var id in next)
                {
                    double d = dist[cur] + weight(id);
                    if (done.Contains(id) || (dist.TryGetValue(id, out var old) && old <= d)) continue;
                    dist[id] = d;
                    prev[id] = cur;
                }
            }
            // the path holds the start part and every part up to (not including) the end part;
            // its length sums the centre-to-centre lengths of all pipes on the walk, end part included
            var path = new List<ObjectId>();
            for (var id = endPartId; prev.ContainsKey(id); ) { id = prev[id]; path.Insert(0, id); }
            pathLength = dist[endPartId];
            var result = new ObjectIdCollection();
            foreach (var id in path) result.Add(id);
            return result;
        }
    }

    /// <summary>A part of a network (pipe or structure).</summary>
    public abstract class Part : Entity
    {
        [Saved("PartData")] internal readonly List<PartDataField> partDataFields = new List<PartDataField>();
        public ObjectId NetworkId { get; set; }
        public string NetworkName => CivilDb.Get<Network>(NetworkId)?.Name ?? "";
        public ObjectId PartFamilyId { get; set; }
        [Saved("PartFamilyName")] string familyName = "";
        /// <summary>The name of the part's family (the family object's name when the part names one).</summary>
        public string PartFamilyName { get => CivilDb.Get<Styles.PartFamily>(PartFamilyId)?.Name ?? familyName; set => familyName = value; }
        public string PartSizeName { get; set; } = "";
        public PartType PartType { get; set; }
        public ObjectId RefSurfaceId { get; set; }
        public ObjectId RefAlignmentId { get; set; }
        public ObjectId RuleSetStyleId { get; set; }
        /// <summary>The first profile view part drawing this part (null when none).</summary>
        public ObjectId ProfileViewPartId => CivilDb.ObjectsOf<ProfileViewPart>(Database).FirstOrDefault(p => p.ModelPartId == ObjectId)?.ObjectId ?? ObjectId.Null;
        public string RefSurfaceName => CivilDb.Get<Entity>(RefSurfaceId)?.Name ?? "";
        public string RefAlignmentName => CivilDb.Get<Entity>(RefAlignmentId)?.Name ?? "";
        public double WallThickness { get; set; }
        public double InnerDiameterOrWidth { get; set; }
        public PartDataRecord PartData => new PartDataRecord(partDataFields);
    }

    /// <summary>
    /// A gravity pipe between its two end points (the centres of its end sections). Slope and lengths
    /// follow the end points; a curved pipe bends by its bulge (tan of a quarter of the arc's angle).
    /// </summary>
    public class Pipe : Part
    {
        [Saved("StartPoint")] Point3d start;
        [Saved("EndPoint")] Point3d end;
        [Saved("StartStructureId")] ObjectId startStructureId;
        [Saved("EndStructureId")] ObjectId endStructureId;
        public Pipe() { PartType = PartType.Pipe; }

        public Point3d StartPoint { get => start; set { AssertWriteEnabled(); start = value; } }
        public Point3d EndPoint { get => end; set { AssertWriteEnabled(); end = value; } }
        public ObjectId StartStructureId => startStructureId;
        public ObjectId EndStructureId => endStructureId;
        public double InnerHeight { get; set; }
        public double OuterDiameterOrWidth => InnerDiameterOrWidth + 2 * WallThickness;
        public SweptShapeType CrossSectionalShape { get; set; }
        public double Bulge { get; set; }
        public PipeSubEntityType SubEntityType => Bulge == 0 ? PipeSubEntityType.Straight : PipeSubEntityType.Curved;
        public string Material { get; set; } = "";
        public double FlowRate { get; set; }
        public double JunctionLoss { get; set; }
        public double ReturnPeriod { get; set; }
        public double HydraulicGradeLineUp { get; set; }
        public double HydraulicGradeLineDown { get; set; }
        public double EnergyGradeLineUp { get; set; }
        public double EnergyGradeLineDown { get; set; }

        /// <summary>Number of structures the pipe's ends are connected to (0..2).</summary>
        public int ConnectedPartCount => (startStructureId.IsNull ? 0 : 1) + (endStructureId.IsNull ? 0 : 1);
        /// <summary>Plan angle of the chord from start to end, radians counter-clockwise from X.</summary>
        public double Bearing => Math.Atan2(end.Y - start.Y, end.X - start.X);
        double Chord => Math.Sqrt((end.X - start.X) * (end.X - start.X) + (end.Y - start.Y) * (end.Y - start.Y));
        public double Length2D => CivilDb.BulgeLength(Chord, Bulge);
        public double Length2DToInsideEdge => Length2D;
        public double Length3DToInsideEdge => Math.Sqrt(Length2D * Length2D + (end.Z - start.Z) * (end.Z - start.Z));
        /// <summary>Rise over 2D length, positive when the end is higher than the start.</summary>
        public double Slope => Length2D == 0 ? 0 : (end.Z - start.Z) / Length2D;
        public double StartElevation => start.Z;
        public double EndElevation => end.Z;
        public double Radius => CivilDb.BulgeRadius(Chord, Bulge);

        /// <summary>2D length measured between the centres of the end structures (a free end counts itself).</summary>
        public double Length2DCenterToCenter
        {
            get
            {
                double extra = 0;
                var s = CivilDb.Get<Structure>(StartStructureId);
                var e = CivilDb.Get<Structure>(EndStructureId);
                if (s != null) extra += new Point2d(s.Position.X, s.Position.Y).GetDistanceTo(new Point2d(start.X, start.Y));
                if (e != null) extra += new Point2d(e.Position.X, e.Position.Y).GetDistanceTo(new Point2d(end.X, end.Y));
                return Length2D + extra;
            }
        }
        public double Length3DCenterToCenter { get { double l = Length2DCenterToCenter; return Math.Sqrt(l * l + Math.Pow(Slope * l, 2)); } }

        public CircularArc2d Curve2d
        {
            get
            {
                var a = new Point2d(start.X, start.Y); var b = new Point2d(end.X, end.Y);
                if (Bulge == 0) return null;
                var mid = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                double h = Chord / 2 * Bulge; // sagitta, positive to the right of a->b
                var dir = new Vector2d((b.X - a.X) / Chord, (b.Y - a.Y) / Chord);
                var onArc = new Point2d(mid.X + dir.Y * h, mid.Y - dir.X * h);
                return new CircularArc2d(a, onArc, b);
            }
        }

        internal override List<CurveSegment> Segments() => new List<CurveSegment> { CivilDb.Bulged(start, end, Bulge) };

        /// <summary>Keeps the start elevation and sets the end so the pipe has the given slope.</summary>
        public void SetSlopeHoldStart(double slope) => EndPoint = new Point3d(end.X, end.Y, start.Z + slope * Length2D);
        /// <summary>Keeps the end elevation and sets the start so the pipe has the given slope.</summary>
        public void SetSlopeHoldEnd(double slope) => StartPoint = new Point3d(start.X, start.Y, end.Z - slope * Length2D);

        public void ConnectToStructure(ConnectorPositionType position, ObjectId structureId, bool applyRules)
        {
            AssertWriteEnabled();
            if (CivilDb.Get<Structure>(structureId) is not Structure s || s.NetworkId != NetworkId)
                throw new CivilException("The structure is not a part of the pipe's network.");
            if (position == ConnectorPositionType.Start) startStructureId = structureId; else endStructureId = structureId;
        }

        public void Disconnect(ConnectorPositionType position)
        {
            AssertWriteEnabled();
            if (position == ConnectorPositionType.Start) startStructureId = ObjectId.Null; else endStructureId = ObjectId.Null;
        }
    }

    /// <summary>A structure at a position, with rim and sump elevations and the pipes ending in it.</summary>
    public class Structure : Part
    {
        public Structure() { PartType = PartType.Structure; }

        [Saved("Position")] Point3d position;
        [Saved("RimElevation")] double rim;
        [Saved("SumpElevation")] double sump;
        public Point3d Position { get => position; set { AssertWriteEnabled(); position = value; } }
        public Point3d Location { get => Position; set => Position = value; }
        public double Rotation { get; set; }
        public double RimElevation { get => rim; set { AssertWriteEnabled(); rim = value; } }
        public double SumpElevation { get => sump; set { AssertWriteEnabled(); sump = value; } }
        /// <summary>Depth of the sump below the lowest invert of the connected pipes.</summary>
        public double SumpDepth { get; set; }
        public StructureControlSumpType ControlSumpBy { get; set; }
        public double RimToSumpHeight => RimElevation - SumpElevation;
        public double Height => RimElevation - SumpElevation;
        public double HeadwallBaseThickness { get; set; }
        public double InnerLength { get; set; }
        public double FloorThickness { get; set; }
        public BoundingShapeType BoundingShape { get; set; }
        /// <summary>When on, the rim follows the reference surface at the position plus SurfaceAdjustmentValue.</summary>
        public bool AutomaticRimSurfaceAdjustment { get; set; }
        public double SurfaceAdjustmentValue { get; set; }

        List<Pipe> Connected()
        {
            var net = CivilDb.Get<Network>(NetworkId);
            if (net == null) return new List<Pipe>();
            return net.Parts<Pipe>().Where(p => p.StartStructureId == ObjectId || p.EndStructureId == ObjectId).ToList();
        }

        public int ConnectedPipesCount => Connected().Count;
        public ObjectId get_ConnectedPipe(int index) => Connected()[index].ObjectId;
        public ObjectIdCollection ConnectedPipes() => CivilDb.ToIds(Connected());

        /// <summary>
        /// Fits the structure to its pipes: controlled by depth, the sump goes SumpDepth below the
        /// lowest connected invert; controlled by elevation, the sump stays and SumpDepth follows.
        /// With automatic rim adjustment the rim follows the reference surface (plus the adjustment).
        /// </summary>
        public void ResizeByPipeDepths()
        {
            AssertWriteEnabled();
            double low = double.MaxValue;
            foreach (var p in Connected())
            {
                double z = p.StartStructureId == ObjectId ? p.StartPoint.Z : p.EndPoint.Z;
                double half = p.CrossSectionalShape == SweptShapeType.Circular ? p.InnerDiameterOrWidth / 2 : p.InnerHeight / 2;
                low = Math.Min(low, z - half);
            }
            if (low != double.MaxValue)
            {
                if (ControlSumpBy == StructureControlSumpType.ByDepth) sump = low - SumpDepth;
                else SumpDepth = low - sump;
            }
            if (AutomaticRimSurfaceAdjustment && CivilDb.Get<Surface>(RefSurfaceId) is Surface surface)
            {
                try { rim = surface.FindElevationAtXY(position.X, position.Y) + SurfaceAdjustmentValue; }
                catch (PointNotOnEntityException) { }
            }
        }
    }

    /// <summary>The data fields of a part (context, value, and the list or range it must keep to).</summary>
    public class PartDataRecord
    {
        internal readonly List<PartDataField> Fields;
        internal PartDataRecord(List<PartDataField> fields) { Fields = fields; }
        public PartDataField GetDataFieldBy(PartContextType context) => Fields.FirstOrDefault(f => f.Context == context);
    }

    /// <summary>
    /// One data field of a part. In the drawing file: "PartData = Context,Value[,list=a;b;c][,range=min;max][,readonly]"
    /// (Context a PartContextType name or any other field name).
    /// </summary>
    public class PartDataField : ICivilItem
    {
        public string Name { get; set; } = "";
        public PartContextType Context { get; set; }
        public object Value { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsFromList => ValueList != null;
        public bool IsFromRange => ValueRange != null;
        public PartDataList ValueList { get; set; }
        public PartDataRange ValueRange { get; set; }

        string ICivilItem.Format()
        {
            string s = (Context != PartContextType.Undefined ? Context.ToString() : Name) + "," + Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            if (ValueList != null) s += ",list=" + string.Join(";", ValueList.Values.Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
            if (ValueRange != null) s += ",range=" + ValueRange.Minimum.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + ";" + ValueRange.Maximum.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            return IsReadOnly ? s + ",readonly" : s;
        }

        void ICivilItem.Parse(string s, DwgFiler f)
        {
            var parts = s.Split(',').Select(x => x.Trim()).ToArray();
            Name = parts[0];
            Context = Enum.TryParse(parts[0], true, out PartContextType c) ? c : PartContextType.Undefined;
            string v = parts.Length > 1 ? parts[1] : "";
            Value = double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : (object)v;
            foreach (var p in parts.Skip(2))
            {
                if (p.StartsWith("list=")) { ValueList = new PartDataList(); ValueList.Values.AddRange(p.Substring(5).Split(';').Select(DwgFiler.ParseDouble)); }
                else if (p.StartsWith("range=")) { var r = p.Substring(6).Split(';'); ValueRange = new PartDataRange { Minimum = DwgFiler.ParseDouble(r[0]), Maximum = DwgFiler.ParseDouble(r[1]) }; }
                else if (p == "readonly") IsReadOnly = true;
            }
        }
    }

    public class PartDataList
    {
        public List<double> Values { get; } = new List<double>();
        public bool IsValidValue(double value) => Values.Any(v => Math.Abs(v - value) < 1e-9);
    }

    public class PartDataRange
    {
        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;
        public bool IsValidValue(double value) => value >= Minimum && value <= Maximum;
    }

    /// <summary>A parts list (networks name theirs by id).</summary>
    public class PartList : DBObject { }
}
