namespace MELMEVEX_Resources.Enums
{
    // The vocabulary of the label text engine (TelleRex.Objects.Labels.Property, the crossing
    // labels): the names are used in code only, never stored, so the numbering is free.

    /// <summary>The format settings a label property carries, each with an int value.</summary>
    public enum LabelStyleModifierType
    {
        AngleFormat, AreaUnit, Case, DecimalOutput, DecimalSeparator, DegreeUnit, DropDecimalSeconds,
        DropZeroMinutesSeconds, ForceDecimal, Format, GradeFormat, GradeSlopeFormat, LatLonDirection,
        LatLonFormat, MinimumDisplayWidth, MinuteSeparator, Precision, Rounding, Sign, SlopeFormat,
        StationCharacter, StationFormat, StationPosition, ThousandOutput, ThousandSeparator, Unit,
        VolumeUnit
    }

    /// <summary>The label properties a label style can show.</summary>
    public enum LabelStylePropertyType
    {
        AlignedDirection, Alignment, AlignmentOffset, AlignmentSide, AlignmentStation, AngleOfIntersection,
        ApparentIntersectionInX, ApparentIntersectionInY, ApparentIntersectionInZ, AppparentIntersectionX,
        AppparentIntersectionY, AppparentIntersectionZ, CentralAngleElement, ChannelRadiusEnd, ConflictText,
        Counter, CoverDepth, CoverDepthMax, CoverDepthMin, CoverElevMax, CoverElevMin, CoverElevation,
        CoverType, CrossingNumber, Custom_Property, DetachmentType, Diameter, DiameterInternal,
        DiameterNominal, DiameterWall, Easting, ElementLength, ElementMaterial, ElevationInElement, EndDepth,
        EndElevation, Flowrate, HigherPipeBottomElevation, HigherPipeCenterlineElevation,
        HigherPipeCrownElevation, HigherPipeDescription, HigherPipeInnerPipeDiameter,
        HigherPipeInnerPipeHeight, HigherPipeInnerPipeWidth, HigherPipeInvertElevation, HigherPipeMaterial,
        HigherPipeOuterPipeDiameter, HigherPipeOuterPipeHeight, HigherPipeOuterPipeWidth,
        HigherPipePartSizeName, HigherPipeTopElevation, HydraulicElementType, Latitude, Longitude,
        LowerPipeBottomElevation, LowerPipeCenterlineElevation, LowerPipeCrownElevation,
        LowerPipeDescription, LowerPipeInnerPipeDiameter, LowerPipeInnerPipeHeight, LowerPipeInnerPipeWidth,
        LowerPipeInvertElevation, LowerPipeMaterial, LowerPipeOuterPipeDiameter, LowerPipeOuterPipeHeight,
        LowerPipeOuterPipeWidth, LowerPipePartSizeName, LowerPipeTopElevation, MaterialDesignation, Northing,
        OmegaEnd, OmegaStart, PointCorrectedElevationBtm, PointCorrectedElevationMid,
        PointCorrectedElevationTop, PointName, Radius, ReferenceAlignmentName, ReferenceAlignmentOffset,
        ReferenceAlignmentSide, ReferenceAlignmentStation, SeparationDistance, Slope, StructureReferenceName,
        SurfaceElevation, SurfaceName,

        // The crossing's upper pipe is its higher pipe.
        UpperPipeCenterlineElevation = HigherPipeCenterlineElevation, UpperPipeCrownElevation = HigherPipeCrownElevation,
        UpperPipeDescription = HigherPipeDescription, UpperPipeInvertElevation = HigherPipeInvertElevation,
        UpperPipePartSizeName = HigherPipePartSizeName, UpperPipeTopElevation = HigherPipeTopElevation
    }

    /// <summary>The kind of value of a property, which picks its default modifiers.</summary>
    public enum LabelStylePropertyBaseType
    {
        angle, area, azimuth, bearing, coordinate, count, degree, dimension, distance, elevation, grade,
        percent, slope, station, text, unitLess, volume
    }

    /// <summary>
    /// The "format result as" choice of an expression, stored as an int (Expression.FormatResultAs,
    /// default 7 = unitLess).
    /// </summary>
    public static class LabelStylePropertyFormatType
    {
        public const int angle = 0, area = 1, bearing = 2, coordinate = 3, dimension = 4, direction = 5, distance = 6,
            unitLess = 7, elevation = 8, grade = 9, latitude = 10, longitude = 11, slope = 12, station = 13, volume = 14;
    }
}
