namespace MELMEVEX_Resources.Enums
{
    public enum SurfaceAnalysisType
    {
        Contour,
        Direction,
        Elevations,
        Slope,
        SlopeArrow,
        UserDefinedContour,
        WaterShed
    }

    /// <summary>Where an object's data comes from.</summary>
    public enum ReferenceType
    {
        None,
        DataShortcut,
        Xref,
        ExternalDrawing
    }

    /// <summary>A label placed at one point, or along two.</summary>
    public enum LabelType
    {
        OnePoint,
        TwoPoint
    }

    public enum SurfaceType
    {
        TIN = 0,
        Tin = TIN,
        Grid = 1,
        TinVolume = 2,
        GridVolume = 3
    }

    /// <summary>The views an object can be displayed in.</summary>
    public enum ObjectDisplayView
    {
        Plan = 0,
        Model = 1,
        Profile = 2,
        Section = 3
    }

    /// <summary>The kinds of styles a drawing lists.</summary>
    public enum StyleType
    {
        Plan,
        Profile,
        Section,
        FeatureLine,
        SurfaceLabel
    }

    /// <summary>A gravity pipe network, or a pressure network.</summary>
    public enum NetworkType
    {
        Network,
        NetPipe
    }

    public enum PolylineType
    {
        Regular,
        TwoD,
        ThreeD
    }

    /// <summary>Length units a value in feet can be converted to.</summary>
    public enum UnitType
    {
        Inch,
        Yard,
        Mile,
        Centimeter,
        Decimeter,
        Meter,
        Kilometer
    }
}
