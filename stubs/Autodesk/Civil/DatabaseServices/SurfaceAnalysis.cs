// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): surface analysis ranges (plain data).
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
    public class ContourValues
    {
        public ContourValues(Color majorColor, Color minorColor, ObjectId majorLineTypeId, ObjectId minorLineTypeId, LineWeight majorLineWeight, LineWeight minorLineWeight)
        {
            MajorColor = majorColor; MinorColor = minorColor; MajorLineTypeId = majorLineTypeId; MinorLineTypeId = minorLineTypeId;
            MajorLineWeight = majorLineWeight; MinorLineWeight = minorLineWeight;
        }
        public Color MajorColor { get; set; }
        public Color MinorColor { get; set; }
        public ObjectId MajorLineTypeId { get; set; }
        public ObjectId MinorLineTypeId { get; set; }
        public LineWeight MajorLineWeight { get; set; }
        public LineWeight MinorLineWeight { get; set; }
    }

    public class SurfaceAnalysisContourData
    {
        public SurfaceAnalysisContourData(double minimumElevation, double maximumElevation, ContourValues value) { MinimumElevation = minimumElevation; MaximumElevation = maximumElevation; ContourValue = value; }
        public double MinimumElevation { get; set; }
        public double MaximumElevation { get; set; }
        public ContourValues ContourValue { get; set; }
    }

    public class SurfaceAnalysisElevationData
    {
        public SurfaceAnalysisElevationData(double minimumElevation, double maximumElevation, Color scheme) { MinimumElevation = minimumElevation; MaximumElevation = maximumElevation; Scheme = scheme; }
        public double MinimumElevation { get; set; }
        public double MaximumElevation { get; set; }
        public Color Scheme { get; set; }
    }

    public class SurfaceAnalysisSlopeData
    {
        public SurfaceAnalysisSlopeData(double minimumSlope, double maximumSlope, Color scheme) { MinimumSlope = minimumSlope; MaximumSlope = maximumSlope; Scheme = scheme; }
        public double MinimumSlope { get; set; }
        public double MaximumSlope { get; set; }
        public Color Scheme { get; set; }
    }

    public class SurfaceAnalysisSlopeArrowData : SurfaceAnalysisSlopeData
    {
        public SurfaceAnalysisSlopeArrowData(double minimumSlope, double maximumSlope, Color scheme) : base(minimumSlope, maximumSlope, scheme) { }
    }

    public class SurfaceAnalysisDirectionData
    {
        public SurfaceAnalysisDirectionData(double minimumDirection, double maximumDirection, Color scheme) { MinimumDirection = minimumDirection; MaximumDirection = maximumDirection; Scheme = scheme; }
        public double MinimumDirection { get; set; }
        public double MaximumDirection { get; set; }
        public Color Scheme { get; set; }
    }

    public class SurfaceAnalysisUserDefinedContourData
    {
        public double Elevation { get; set; }
        public Color Color { get; set; }
        public ObjectId LineTypeId { get; set; }
        public LineWeight LineWeight { get; set; }
    }

    public enum WatershedType { Boundary, Point, Segment, Depression, Flat, MultiDrain, MultiDrainNotch }

    public class SurfaceAnalysisWatershedData
    {
        public Color AreaColor { get; set; }
        public string AreaHatchPatternName { get; set; } = "";
        public int AreaID { get; set; }
        public string Description { get; set; } = "";
        public int[] DrainsInto { get; set; } = new int[0];
        public Color SegmentColor { get; set; }
        public ObjectId SegmentLineTypeId { get; set; }
        public LineWeight SegmentLineWeight { get; set; }
        public WatershedType Type { get; set; }
        public bool Visible { get; set; } = true;
    }
}
