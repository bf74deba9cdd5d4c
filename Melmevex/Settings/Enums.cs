namespace Settings.Enums
{
    /// <summary>
    /// Elevation reference on a pipe. The code names these references in several vocabularies; a
    /// name that means the same reference as another has the same value, so a mode chosen in the
    /// settings reaches every function that tests it, whatever names that function uses. A switch
    /// may therefore list only one name of each reference (two equal case labels do not compile).
    ///   0 centreline:     Centerline, Center, Centre, Axis, inside_crown, atCenter, ToAlignmentOrSurface, A
    ///   1 inside top:     Crown, Obvert, SoffitSoffit, inside_invert, Inside_Bottom_No_Wall, ToCrown
    ///   2 inside bottom:  Invert, InvertInvert, inside_obvert, Inside_Top_No_Wall, ToInvert
    ///   3 outside top:    Top, Outside, OtsideCrownOutside, outside_invert, Inside_Bottom, ToOutsideCrown, atOuterEdge
    ///   4 outside bottom: Bottom, Inside, OutsideInvertOutside, outside_obvert, Inside_Top, ToOutsideInvert
    ///   5 TopOutside:     the pipe wrapper tests Outside and TopOutside side by side, so it keeps its own value.
    /// inside_crown is the centreline because the functions testing it leave the elevation unchanged;
    /// the inside_/outside_ names (CalculatePipeInput/OutputElevation) and the Inside_ names
    /// (ConvertPipeElevationByMode) are the references their functions' offsets put them at, the
    /// same offsets GetPipeStart/EndElevation give Crown, Invert, Top and Bottom;
    /// Inside is the bottom and Outside the top as the crossing label's elevation properties use them.
    /// </summary>
    public enum AlignMode
    {
        Centerline = 0,
        Crown = 1,
        Invert = 2,
        Top = 3,
        Bottom = 4,

        Center = Centerline,
        Centre = Centerline,
        Axis = Centerline,
        inside_crown = Centerline,
        atCenter = Centerline,
        ToAlignmentOrSurface = Centerline,
        A = Centerline,

        Obvert = Crown,
        SoffitSoffit = Crown,
        inside_invert = Crown,
        Inside_Bottom_No_Wall = Crown,
        ToCrown = Crown,

        InvertInvert = Invert,
        inside_obvert = Invert,
        Inside_Top_No_Wall = Invert,
        ToInvert = Invert,

        Outside = Top,
        OtsideCrownOutside = Top,
        outside_invert = Top,
        Inside_Bottom = Top,
        ToOutsideCrown = Top,
        atOuterEdge = Top,

        Inside = Bottom,
        OutsideInvertOutside = Bottom,
        outside_obvert = Bottom,
        Inside_Top = Bottom,
        ToOutsideInvert = Bottom,

        TopOutside = 5
    }

    /// <summary>
    /// How a slope is shown and entered. Decimal and UnitDecimal (rise over run) share a value, as
    /// do Percent and PercentRise; a switch may list only one name of each pair.
    /// </summary>
    public enum SlopeMode
    {
        Decimal = 0,
        Percent = 1,
        Promille = 2,
        S3M = 3,
        S2M3M = 4,

        UnitDecimal = Decimal,
        PercentRise = Percent
    }

    public enum SelectionMode
    {
        Noresult = 0,
        All = 1,
        Network = 2,
        Multiple = 3,
        Path = 4,
        Alignment = 5,
        Settings = 6,
        Graphical = 7
    }

    public enum YesNo
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// Which length of a pipe. CenterToCenter2D and Length2DCenterToCenter name the same length
    /// (and so on for the other three), so they share values.
    /// </summary>
    public enum PipeLengthType
    {
        CenterToCenter2D = 0,
        CenterToCenter3D = 1,
        EdgeToEdge2D = 2,
        EdgeToEdge3D = 3,

        Length2DCenterToCenter = CenterToCenter2D,
        Length3DCenterToCenter = CenterToCenter3D,
        Length2DToInsideEdge = EdgeToEdge2D,
        Length3DToInsideEdge = EdgeToEdge3D
    }

    /// <summary>What the part filter (SettingsGlobals.FilterPartDescriptionMode) lists the selected parts by.</summary>
    public enum PartDescriptionMode
    {
        Description = 0,
        PartSizeName = 1,
        PartFamilyName = 2
    }
}
