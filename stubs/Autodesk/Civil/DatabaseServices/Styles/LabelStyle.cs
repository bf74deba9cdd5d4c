// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): surface styles and label styles
// (a label style may hold child styles).
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public enum SurfaceDisplayStyleType { Boundary, MajorContour, MinorContour, UserContours, Directions, Elevations, Slopes, Points, Triangles, Watersheds, SlopeArrows }

    public class ContourStyle
    {
        public bool UseColorScheme { get; set; }
    }

    public class SurfaceStyle : StyleBase
    {
        readonly Dictionary<SurfaceDisplayStyleType, DisplayStyle> plan = new Dictionary<SurfaceDisplayStyleType, DisplayStyle>();
        readonly Dictionary<SurfaceDisplayStyleType, DisplayStyle> model = new Dictionary<SurfaceDisplayStyleType, DisplayStyle>();
        readonly DisplayStyle section = new DisplayStyle();
        public ContourStyle ContourStyle { get; } = new ContourStyle();

        static DisplayStyle Of(Dictionary<SurfaceDisplayStyleType, DisplayStyle> d, SurfaceDisplayStyleType t)
            => d.TryGetValue(t, out var s) ? s : d[t] = new DisplayStyle();
        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType type) => Of(plan, type);
        public DisplayStyle GetDisplayStyleModel(SurfaceDisplayStyleType type) => Of(model, type);
        public DisplayStyle GetDisplayStyleSection() => section;
    }

    public class LabelStyle : StyleBase
    {
        [Saved("Child")] internal readonly List<ObjectId> Children = new List<ObjectId>();
        public ObjectId ParentLabelStyleId { get; set; }
        public int ChildrenCount => Children.Count;
        public ObjectId this[int index] => Children[index];
    }
}
