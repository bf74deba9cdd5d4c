// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): styles and style collections.
// A style is a database object that names its collection; a collection lists the styles naming it
// and, when it has none yet, makes its "Standard" style.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class StyleBase : Autodesk.Civil.DatabaseServices.DBObject
    {
        /// <summary>Key of the collection that holds the style (e.g. "SurfaceStyles").</summary>
        public string Collection { get; set; } = "";
    }

    /// <summary>
    /// Holds only visibility and layer, unlike Civil 3D, whose display style also carries colour,
    /// linetype, linetype scale and lineweight.
    /// </summary>
    public class DisplayStyle
    {
        public bool Visible { get; set; } = true;
        public string Layer { get; set; } = "0";
    }

    public class StyleCollectionBase : IEnumerable<ObjectId>, IEnumerable
    {
        internal readonly Database Db;
        internal readonly string Key;
        internal readonly Func<StyleBase> Make;
        internal StyleCollectionBase(Database db, string key, Func<StyleBase> make) { Db = db; Key = key; Make = make; }

        List<StyleBase> Styles()
        {
            var list = CivilDb.ObjectsOf<StyleBase>(Db).Where(s => s.Collection == Key).ToList();
            // Reading an empty collection here adds a "Standard" style to the database; in Civil
            // 3D, reading or enumerating a style collection adds nothing to the drawing.
            if (list.Count == 0 && Db != null)
            {
                var s = Make(); s.Name = "Standard"; s.Collection = Key;
                CivilDb.Add(Db, s);
                list.Add(s);
            }
            return list;
        }

        public ObjectId this[string name] => Styles().FirstOrDefault(s => s.Name == name)?.ObjectId ?? throw new ArgumentException("No style named " + name + ".");
        public bool Contains(string name) => Styles().Any(s => s.Name == name);
        public IEnumerator<ObjectId> GetEnumerator() => Styles().Select(s => s.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StyleCollection<T> : StyleCollectionBase where T : StyleBase, new()
    {
        internal StyleCollection(Database db, string key) : base(db, key, () => new T()) { }
    }

    public class SurfaceStyleCollection : StyleCollection<SurfaceStyle> { internal SurfaceStyleCollection(Database db) : base(db, "SurfaceStyles") { } }
    public class ProfileStyleCollection : StyleCollection<ProfileStyle> { internal ProfileStyleCollection(Database db) : base(db, "ProfileStyles") { } }
    public class FeatureLineStyleCollection : StyleCollection<FeatureLineStyle> { internal FeatureLineStyleCollection(Database db) : base(db, "FeatureLineStyles") { } }
    public class AlignmentStyleCollection : StyleCollection<AlignmentStyle> { internal AlignmentStyleCollection(Database db) : base(db, "AlignmentStyles") { } }
    public class SectionStyleCollection : StyleCollection<SectionStyle> { internal SectionStyleCollection(Database db) : base(db, "SectionStyles") { } }
    public class MarkerStyleCollection : StyleCollection<MarkerStyle> { internal MarkerStyleCollection(Database db) : base(db, "MarkerStyles") { } }
    public class PipeStyleCollection : StyleCollection<PipeStyle> { internal PipeStyleCollection(Database db) : base(db, "PipeStyles") { } }
    public class StructureStyleCollection : StyleCollection<StructureStyle> { internal StructureStyleCollection(Database db) : base(db, "StructureStyles") { } }
    public class PipeRuleSetStyleCollection : StyleCollection<PipeRuleSetStyle> { internal PipeRuleSetStyleCollection(Database db) : base(db, "PipeRuleSetStyles") { } }
    public class StructureRuleSetStyleCollection : StyleCollection<StructureRuleSetStyle> { internal StructureRuleSetStyleCollection(Database db) : base(db, "StructureRuleSetStyles") { } }
    public class ProfileLabelSetStyleCollection : StyleCollection<ProfileLabelSetStyle> { internal ProfileLabelSetStyleCollection(Database db) : base(db, "ProfileLabelSetStyles") { } }
    public class LabelStyleCollection : StyleCollection<LabelStyle> { internal LabelStyleCollection(Database db, string key) : base(db, key) { } }

    public class ProfileStyle : StyleBase { }
    public class FeatureLineStyle : StyleBase { }
    public class AlignmentStyle : StyleBase { }
    public class SectionStyle : StyleBase { }
    public class MarkerStyle : StyleBase { }
    public class PipeStyle : StyleBase { }
    public class StructureStyle : StyleBase { }
    public class PipeRuleSetStyle : StyleBase { }
    public class StructureRuleSetStyle : StyleBase { }
    public class ProfileLabelSetStyle : StyleBase { }

    /// <summary>The style tree of a civil document, as the code reads it.</summary>
    public class StylesRoot
    {
        internal StylesRoot(Database db)
        {
            SurfaceStyles = new SurfaceStyleCollection(db);
            ProfileStyles = new ProfileStyleCollection(db);
            FeatureLineStyles = new FeatureLineStyleCollection(db);
            AlignmentStyles = new AlignmentStyleCollection(db);
            SectionStyles = new SectionStyleCollection(db);
            MarkerStyles = new MarkerStyleCollection(db);
            PipeStyles = new PipeStyleCollection(db);
            StructureStyles = new StructureStyleCollection(db);
            PipeRuleSetStyles = new PipeRuleSetStyleCollection(db);
            StructureRuleSetStyles = new StructureRuleSetStyleCollection(db);
            LabelStyles = new LabelStylesRoot(db);
            LabelSetStyles = new LabelSetStylesRoot(db);
        }
        public SurfaceStyleCollection SurfaceStyles { get; }
        public ProfileStyleCollection ProfileStyles { get; }
        public FeatureLineStyleCollection FeatureLineStyles { get; }
        public AlignmentStyleCollection AlignmentStyles { get; }
        public SectionStyleCollection SectionStyles { get; }
        public MarkerStyleCollection MarkerStyles { get; }
        public PipeStyleCollection PipeStyles { get; }
        public StructureStyleCollection StructureStyles { get; }
        public PipeRuleSetStyleCollection PipeRuleSetStyles { get; }
        public StructureRuleSetStyleCollection StructureRuleSetStyles { get; }
        public LabelStylesRoot LabelStyles { get; }
        public LabelSetStylesRoot LabelSetStyles { get; }
    }

    public class LabelSetStylesRoot
    {
        internal LabelSetStylesRoot(Database db) { ProfileLabelSetStyles = new ProfileLabelSetStyleCollection(db); }
        public ProfileLabelSetStyleCollection ProfileLabelSetStyles { get; }
    }

    public class LabelStylesRoot
    {
        internal LabelStylesRoot(Database db)
        {
            SurfaceLabelStyles = new SurfaceLabelStylesRoot(db);
            PipeLabelStyles = new PartLabelStylesRoot(db, "Pipe");
            StructureLabelStyles = new PartLabelStylesRoot(db, "Structure");
        }
        public SurfaceLabelStylesRoot SurfaceLabelStyles { get; }
        public PartLabelStylesRoot PipeLabelStyles { get; }
        public PartLabelStylesRoot StructureLabelStyles { get; }
    }

    public class SurfaceLabelStylesRoot
    {
        internal SurfaceLabelStylesRoot(Database db)
        {
            SpotElevationLabelStyles = new LabelStyleCollection(db, "SurfaceSpotElevationLabelStyles");
            SlopeLabelStyles = new LabelStyleCollection(db, "SurfaceSlopeLabelStyles");
            ContourLabelStyles = new LabelStyleCollection(db, "SurfaceContourLabelStyles");
        }
        public LabelStyleCollection SpotElevationLabelStyles { get; }
        public LabelStyleCollection SlopeLabelStyles { get; }
        public LabelStyleCollection ContourLabelStyles { get; }
    }

    public class PartLabelStylesRoot
    {
        internal PartLabelStylesRoot(Database db, string part)
        {
            LabelStyles = new LabelStyleCollection(db, part + "LabelStyles");
            PlanProfileLabelStyles = new LabelStyleCollection(db, part + "PlanProfileLabelStyles");
            CrossProfileLabelStyles = new LabelStyleCollection(db, part + "CrossProfileLabelStyles");
        }
        public LabelStyleCollection LabelStyles { get; }
        public LabelStyleCollection PlanProfileLabelStyles { get; }
        public LabelStyleCollection CrossProfileLabelStyles { get; }
    }
}
