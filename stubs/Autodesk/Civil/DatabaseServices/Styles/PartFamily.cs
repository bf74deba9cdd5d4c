// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): part families and their sizes.
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>A part family (of a parts list): its sizes by id.</summary>
    public class PartFamily : Autodesk.Civil.DatabaseServices.DBObject
    {
        [Saved("Size")] internal readonly List<ObjectId> SizeIds = new List<ObjectId>();
        public DomainType Domain { get; set; }
        public PartType PartType { get; set; }
        public int PartSizeCount => SizeIds.Count;
        public ObjectId this[int index] => SizeIds[index];
    }

    /// <summary>One size of a part family: the dimensions it gives a part, its styles and pay items.</summary>
    public class PartSize : Autodesk.Civil.DatabaseServices.DBObject
    {
        public ObjectId PartStyleId { get; set; }
        public ObjectId RulesStyleId { get; set; }
        public ObjectId MaterialStyleId { get; set; }
        public string[] PayItems { get; set; } = new string[0];
        public double InnerDiameterOrWidth { get; set; }
        public double InnerHeight { get; set; }
        public double WallThickness { get; set; }
        public SweptShapeType CrossSectionalShape { get; set; }
        public BoundingShapeType BoundingShape { get; set; }
        public double InnerLength { get; set; }
        public double FloorThickness { get; set; }
        /// <summary>The data fields a part of this size starts with (same lines as a part's "PartData").</summary>
        [Saved("PartData")] internal readonly List<PartDataField> DataFields = new List<PartDataField>();

        internal void ApplyTo(Part part)
        {
            part.PartSizeName = Name;
            part.InnerDiameterOrWidth = InnerDiameterOrWidth;
            part.WallThickness = WallThickness;
            if (part is Pipe p) { p.InnerHeight = InnerHeight == 0 ? InnerDiameterOrWidth : InnerHeight; p.CrossSectionalShape = CrossSectionalShape; }
            if (part is Structure s) { s.BoundingShape = BoundingShape; s.InnerLength = InnerLength; s.FloorThickness = FloorThickness; }
            part.StyleId = PartStyleId;
            part.RuleSetStyleId = RulesStyleId;
            part.PartFamilyName = CivilDb.Get<PartFamily>(part.PartFamilyId)?.Name ?? part.PartFamilyName;
            part.partDataFields.Clear();
            foreach (var f in DataFields)
                part.partDataFields.Add(new PartDataField { Name = f.Name, Description = f.Description, Context = f.Context, Value = f.Value, IsReadOnly = f.IsReadOnly, ValueList = f.ValueList, ValueRange = f.ValueRange });
        }
    }
}
