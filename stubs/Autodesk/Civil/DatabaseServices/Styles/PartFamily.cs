// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): part families and their sizes.
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>A part family (of a parts list): its sizes by id.</summary>
    public class PartFamily : Autodesk.Civil.DatabaseServices.DBObject
    {
        [Saved("Size")] internal readonly List<ObjectId> SizeIds = new List<ObjectId>();
        public int PartSizeCount => SizeIds.Count;
        public ObjectId this[int index] => SizeIds[index];
    }

    /// <summary>One size of a part family: its styles and pay items.</summary>
    public class PartSize : Autodesk.Civil.DatabaseServices.DBObject
    {
        public ObjectId PartStyleId { get; set; }
        public ObjectId RulesStyleId { get; set; }
        public ObjectId MaterialStyleId { get; set; }
        public string[] PayItems { get; set; } = new string[0];
    }
}
