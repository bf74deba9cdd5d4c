/*
 * Holds the display names of the label properties: point position (easting, northing, latitude,
 * longitude), and station, offset, side and name on an alignment and on a reference alignment. It
 * also holds the surface name and elevation, a counter, the separation distance and the conflict
 * text. For each of the higher and lower pipe, it holds the same fourteen size, elevation,
 * material and description values. The constants are ordered alphabetically by name, so related
 * names such as Easting and Northing sit apart. Changing a value changes the name written in label
 * codes and expressions.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Names of the label properties, as written in label text codes ("<[Name(...)]>") and expressions ("{Name}").</summary>
    public static class PropertyNames
    {
        /// <summary>
        /// Alignment group: name, offset, side and station, each a separate name.
        /// </summary>
        public const string AlignmentName = "Alignment Name";
        public const string AlignmentOffset = "Alignment Offset";
        public const string AlignmentSide = "Alignment Side";
        public const string AlignmentStation = "Alignment Station";
        public const string ConflictText = "Conflict Text";
        public const string Counter = "Counter";
        public const string Easting = "Easting";
        /// <summary>
        /// Start of the higher pipe group; each of its fourteen names has a Lower Pipe twin with
        /// the same suffix.
        /// </summary>
        public const string HigherPipeBottomElevation = "Higher Pipe Bottom Elevation";
        public const string HigherPipeCenterlineElevation = "Higher Pipe Centerline Elevation";
        public const string HigherPipeCrownElevation = "Higher Pipe Crown Elevation";
        public const string HigherPipeDescription = "Higher Pipe Description";
        public const string HigherPipeInnerPipeDiameter = "Higher Pipe Inner Pipe Diameter";
        public const string HigherPipeInnerPipeHeight = "Higher Pipe Inner Pipe Height";
        public const string HigherPipeInnerPipeWidth = "Higher Pipe Inner Pipe Width";
        public const string HigherPipeInvertElevation = "Higher Pipe Invert Elevation";
        public const string HigherPipeMaterial = "Higher Pipe Material";
        public const string HigherPipeOuterPipeDiameter = "Higher Pipe Outer Pipe Diameter";
        public const string HigherPipeOuterPipeHeight = "Higher Pipe Outer Pipe Height";
        public const string HigherPipeOuterPipeWidth = "Higher Pipe Outer Pipe Width";
        public const string HigherPipePartSizeName = "Higher Pipe Part Size Name";
        public const string HigherPipeTopElevation = "Higher Pipe Top Elevation";
        public const string Latitude = "Latitude";
        public const string Longitude = "Longitude";
        /// <summary>
        /// Lower pipe group, matching the higher group name for name, with "Lower" in place of
        /// "Higher".
        /// </summary>
        public const string LowerPipeBottomElevation = "Lower Pipe Bottom Elevation";
        public const string LowerPipeCenterlineElevation = "Lower Pipe Centerline Elevation";
        public const string LowerPipeCrownElevation = "Lower Pipe Crown Elevation";
        public const string LowerPipeDescription = "Lower Pipe Description";
        public const string LowerPipeInnerPipeDiameter = "Lower Pipe Inner Pipe Diameter";
        public const string LowerPipeInnerPipeHeight = "Lower Pipe Inner Pipe Height";
        public const string LowerPipeInnerPipeWidth = "Lower Pipe Inner Pipe Width";
        public const string LowerPipeInvertElevation = "Lower Pipe Invert Elevation";
        public const string LowerPipeMaterial = "Lower Pipe Material";
        public const string LowerPipeOuterPipeDiameter = "Lower Pipe Outer Pipe Diameter";
        public const string LowerPipeOuterPipeHeight = "Lower Pipe Outer Pipe Height";
        public const string LowerPipeOuterPipeWidth = "Lower Pipe Outer Pipe Width";
        public const string LowerPipePartSizeName = "Lower Pipe Part Size Name";
        public const string LowerPipeTopElevation = "Lower Pipe Top Elevation";
        public const string Northing = "Northing";
        /// <summary>
        /// Repeats the four alignment names with a "Reference" prefix.
        /// </summary>
        public const string ReferenceAlignmentName = "Reference Alignment Name";
        public const string ReferenceAlignmentOffset = "Reference Alignment Offset";
        public const string ReferenceAlignmentSide = "Reference Alignment Side";
        public const string ReferenceAlignmentStation = "Reference Alignment Station";
        /// <summary>
        /// Same words as IPipeCrossing's SeparationDistance member, written with a space.
        /// </summary>
        public const string SeparationDistance = "Separation Distance";
        public const string SurfaceElevation = "Surface Elevation";
        public const string SurfaceName = "Surface Name";
    }
}
