/*
 * Keeps one label property's raw value, either a number or text, together with a dictionary of
 * format modifiers, and renders it as display text or as a bracketed code string such as
 * "<[Name(Uft|P2|RN)]>". The modifiers come from one of two places. The type-driven constructors
 * fill them from the drawing's ambient settings, chosen by a property type or by an expression's
 * result format. AnalyzeEncoding instead splits a code on '|' and maps each token's leading
 * letters to a modifier key and an integer, and ConvertKeyValue turns each pair back into a token
 * for Code and RawCodes. Value sends numbers through FormatNumber, which applies unit conversion,
 * grouping, rounding, padding and output trimming in that order, and sends text through
 * ChangeCase; both read only the shared dictionary, and any exception they raise becomes an empty
 * string.
 */
using Autodesk.AutoCAD.ApplicationServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static PipeNetworkToolsCore.Classes.Civil3D.Settings;
using AmbientSettings = PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.AmbientSettings;

namespace TelleRex.Objects.Labels
{
    /// <summary>
    /// Code, RawCodes and Value are computed afresh on each read from the current fields and
    /// modifiers, so they change as soon as UpdateValues or a caller editing Modifiers changes the
    /// dictionary.
    /// </summary>
    public class Property : IProperty
    {
        /// <summary>
        /// NaN means "no numeric value". Value tests this first and falls back to the text only
        /// when it is NaN, so a property built with both a number and a string shows the number.
        /// </summary>
        private double _rawDouble = double.NaN;
        /// <summary>
        /// An empty string, or the current culture's text for NaN, counts as no text value in
        /// Value.
        /// </summary>
        private string _rawString = string.Empty;
        public string Name { get; }
        /// <summary>
        /// Hands out the live dictionary, not a copy, so caller edits alter Code and Value
        /// directly. AnalyzeEncoding clears and refills this same instance, so a reference a caller
        /// already holds stays current after UpdateValues.
        /// </summary>
        public Dictionary<LabelStyleModifierType, int> Modifiers { get { return _modifiers; } }
        /// <summary>
        /// Each modifier type appears at most once, because Dictionary.Add throws on a repeated
        /// key. The int is an index into that modifier's choices, as decoded by ConvertKeyValue and
        /// FormatNumber.
        /// </summary>
        private Dictionary<LabelStyleModifierType, int> _modifiers = new Dictionary<LabelStyleModifierType, int>();
        /// <summary>
        /// Set only by the two type-driven constructors; the constructors that take an encoding
        /// leave it at the enum's default.
        /// </summary>
        private LabelStylePropertyType _propertyType;

        /// <summary>
        /// The full property code. GetName and AnalyzeEncoding parse this same layout, so a change
        /// to the format here needs matching changes there.
        /// </summary>
        public string Code
        {
            get 
            {
                // Builds "<[" + Name + "(" and then each token followed by "|". A property named
                // Depth with only Case=0 gives "<[Depth(CP|" before the trim below and
                // "<[Depth(CP)]>" after it.
                string result = "<[" + Name + "(";
                foreach (var item in _modifiers)
                {
                    result += ConvertKeyValue(item) + "|";
                }
                // Drops the trailing "|" left by the loop. With an empty dictionary nothing was
                // appended, so the character removed is the "(" and the result is "<[Depth)]>".
                result = result.Remove(result.Length - 1);
                result += ")]>";
                return result;
            }
        }

        public string[] RawCodes
        {
            get
            {
                // Holds the same tokens as Code, one per array element, without the name, brackets
                // or separators; an empty dictionary gives an empty array.
                var result = new List<string>();
                foreach (var item in _modifiers)
                {
                    result.Add(ConvertKeyValue(item));
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Display text for the stored value: "???" when there is none, otherwise a formatted
        /// number or cased text.
        /// </summary>
        public string Value
        {
            get
            {
                string result = "";
                try
                {
                    // This branch means there is no number and no usable text. The text counts as
                    // unusable when it is empty or equals double.NaN written in the current
                    // culture, which is what a NaN number turned into a string looks like.
                    if ((string.IsNullOrEmpty(_rawString) || _rawString == double.NaN.ToString()) && double.IsNaN(_rawDouble))
                    {
                        // A visible placeholder, so a label with no value still shows something.
                        result = "???";
                    }
                    else if (!double.IsNaN(_rawDouble))
                    {
                        // A number takes precedence over any text also stored.
                        result = FormatNumber();
                    }
                    else if (!string.IsNullOrEmpty(_rawString))
                    {
                        // Reached only with text and no number; the Case modifier decides how the
                        // text is changed.
                        result = ChangeCase();
                    }
                }
                catch (Exception) { }

                return result;
            }
        }

        /// <summary>
        /// Builds a property for a known label property type. The switch picks the name from
        /// PropertyNames and a base type whose ambient defaults fill the modifiers. dValue and
        /// sValue are stored as given, so either may stay at its "no value" default.
        /// </summary>
        public Property(LabelStylePropertyType propertyType, double dValue = double.NaN, string sValue = "")
        {
            _propertyType = propertyType;
            _rawDouble = dValue;
            _rawString = sValue;

            // Each case returns right after SetDefaultProperties, and the base type decides which
            // modifiers exist. For example, AlignmentStation gets the station set with
            // StationFormat and StationCharacter, while the pipe material types get only Case.
            switch (propertyType)
            {
                case LabelStylePropertyType.Alignment: Name = PropertyNames.AlignmentName; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.AlignmentStation: Name = PropertyNames.AlignmentStation; SetDefaultProperties(LabelStylePropertyBaseType.station); return;
                case LabelStylePropertyType.AlignmentOffset: Name = PropertyNames.AlignmentOffset; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.AlignmentSide: Name = PropertyNames.AlignmentSide; SetDefaultProperties(LabelStylePropertyBaseType.text); return;

                case LabelStylePropertyType.ConflictText: Name = PropertyNames.ConflictText; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.Counter: Name = PropertyNames.Counter; SetDefaultProperties(LabelStylePropertyBaseType.count); return;

                case LabelStylePropertyType.HigherPipeInnerPipeDiameter: Name = PropertyNames.HigherPipeInnerPipeDiameter; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipeInnerPipeHeight: Name = PropertyNames.HigherPipeInnerPipeHeight; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipeInnerPipeWidth: Name = PropertyNames.HigherPipeInnerPipeWidth; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipeOuterPipeDiameter: Name = PropertyNames.HigherPipeOuterPipeDiameter; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipeOuterPipeHeight: Name = PropertyNames.HigherPipeOuterPipeHeight; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipeOuterPipeWidth: Name = PropertyNames.HigherPipeOuterPipeWidth; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.HigherPipePartSizeName: Name = PropertyNames.HigherPipePartSizeName; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.HigherPipeMaterial: Name = PropertyNames.HigherPipeMaterial; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.HigherPipeBottomElevation: Name = PropertyNames.HigherPipeBottomElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.HigherPipeCenterlineElevation: Name = PropertyNames.HigherPipeCenterlineElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.HigherPipeCrownElevation: Name = PropertyNames.HigherPipeCrownElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.HigherPipeDescription: Name = PropertyNames.HigherPipeDescription; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.HigherPipeInvertElevation: Name = PropertyNames.HigherPipeInvertElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.HigherPipeTopElevation: Name = PropertyNames.HigherPipeTopElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                
                case LabelStylePropertyType.LowerPipeInnerPipeDiameter: Name = PropertyNames.LowerPipeInnerPipeDiameter; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipeInnerPipeHeight: Name = PropertyNames.LowerPipeInnerPipeHeight; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipeInnerPipeWidth: Name = PropertyNames.LowerPipeInnerPipeWidth; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipeOuterPipeDiameter: Name = PropertyNames.LowerPipeOuterPipeDiameter; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipeOuterPipeHeight: Name = PropertyNames.LowerPipeOuterPipeHeight; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipeOuterPipeWidth: Name = PropertyNames.LowerPipeOuterPipeWidth; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.LowerPipePartSizeName: Name = PropertyNames.LowerPipePartSizeName; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.LowerPipeMaterial: Name = PropertyNames.LowerPipeMaterial; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.LowerPipeBottomElevation: Name = PropertyNames.LowerPipeBottomElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.LowerPipeCenterlineElevation: Name = PropertyNames.LowerPipeCenterlineElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.LowerPipeCrownElevation: Name = PropertyNames.LowerPipeCrownElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.LowerPipeDescription: Name = PropertyNames.LowerPipeDescription; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.LowerPipeInvertElevation: Name = PropertyNames.LowerPipeInvertElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyType.LowerPipeTopElevation: Name = PropertyNames.LowerPipeTopElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;

                case LabelStylePropertyType.ReferenceAlignmentName: Name = PropertyNames.ReferenceAlignmentName; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.ReferenceAlignmentOffset: Name = PropertyNames.ReferenceAlignmentOffset; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyType.ReferenceAlignmentSide: Name = PropertyNames.ReferenceAlignmentSide; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.ReferenceAlignmentStation: Name = PropertyNames.ReferenceAlignmentStation; SetDefaultProperties(LabelStylePropertyBaseType.station); return;
                case LabelStylePropertyType.SeparationDistance: Name = PropertyNames.SeparationDistance; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;

                case LabelStylePropertyType.SurfaceName: Name = PropertyNames.SurfaceName; SetDefaultProperties(LabelStylePropertyBaseType.text); return;
                case LabelStylePropertyType.SurfaceElevation: Name = PropertyNames.SurfaceElevation; SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;

                case LabelStylePropertyType.Northing: Name = PropertyNames.Northing; SetDefaultProperties(LabelStylePropertyBaseType.coordinate); return;
                case LabelStylePropertyType.Easting: Name = PropertyNames.Easting; SetDefaultProperties(LabelStylePropertyBaseType.coordinate); return;
                case LabelStylePropertyType.Longitude: Name = PropertyNames.Longitude; SetDefaultProperties(LabelStylePropertyBaseType.degree); return;
                case LabelStylePropertyType.Latitude: Name = PropertyNames.Latitude; SetDefaultProperties(LabelStylePropertyBaseType.degree); return;
                // Any other property type, Custom_Property included, gets an empty name with
                // distance defaults, so Code then starts with "<[(".
                default: Name = ""; SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
            }
        }
        /// <summary>
        /// Builds a custom property from an expression: the name is the expression's, and its
        /// FormatResultAs value picks the base type for the default modifiers.
        /// </summary>
        public Property(IExpression expression, double dValue = double.NaN, string sValue = "")
        {
            _propertyType = LabelStylePropertyType.Custom_Property;
            Name = expression.Name;

            _rawDouble = dValue;
            _rawString = sValue;

            // Maps format type to base type case by case, and the pairs are not all same-named:
            // bearing uses azimuth defaults, dimension uses bearing defaults, direction uses
            // dimension defaults, grade uses percent and slope uses grade. A format type with no
            // case leaves the empty dictionary from the field initializer, so Value later fails on
            // First and returns "".
            switch (expression.FormatResultAs)
            {
                case LabelStylePropertyFormatType.angle: SetDefaultProperties(LabelStylePropertyBaseType.angle); return;
                case LabelStylePropertyFormatType.area: SetDefaultProperties(LabelStylePropertyBaseType.area); return;
                case LabelStylePropertyFormatType.bearing: SetDefaultProperties(LabelStylePropertyBaseType.azimuth); return;
                case LabelStylePropertyFormatType.coordinate: SetDefaultProperties(LabelStylePropertyBaseType.coordinate); return;
                case LabelStylePropertyFormatType.dimension: SetDefaultProperties(LabelStylePropertyBaseType.bearing); return;
                case LabelStylePropertyFormatType.direction: SetDefaultProperties(LabelStylePropertyBaseType.dimension); return;
                case LabelStylePropertyFormatType.distance: SetDefaultProperties(LabelStylePropertyBaseType.distance); return;
                case LabelStylePropertyFormatType.unitLess: SetDefaultProperties(LabelStylePropertyBaseType.unitLess); return;
                case LabelStylePropertyFormatType.elevation: SetDefaultProperties(LabelStylePropertyBaseType.elevation); return;
                case LabelStylePropertyFormatType.grade: SetDefaultProperties(LabelStylePropertyBaseType.percent); return;
                case LabelStylePropertyFormatType.latitude: SetDefaultProperties(LabelStylePropertyBaseType.degree); return;
                case LabelStylePropertyFormatType.longitude: SetDefaultProperties(LabelStylePropertyBaseType.degree); return;
                case LabelStylePropertyFormatType.slope: SetDefaultProperties(LabelStylePropertyBaseType.grade); return;
                case LabelStylePropertyFormatType.station: SetDefaultProperties(LabelStylePropertyBaseType.station); return;
                case LabelStylePropertyFormatType.volume: SetDefaultProperties(LabelStylePropertyBaseType.volume); return;
            }
        }

        /// <summary>
        /// Builds a numeric property from a code string. Name comes from the text between "&lt;["
        /// and "(", and the modifiers come only from the code's tokens, with no ambient defaults.
        /// </summary>
        public Property(double value, string encoding)
        {
            _rawDouble = value;
            // Name is set before AnalyzeEncoding because the "F" token branch reads Name to choose
            // between station formats and grade/slope formats.
            Name = GetName(encoding);
            AnalyzeEncoding(encoding);
        }
        /// <summary>
        /// Works like the numeric constructor but takes text. The value is stored as a number when
        /// GenMath.IsNumeric accepts it and as text otherwise.
        /// </summary>
        public Property(string value, string encoding)
        {
            if(PipeNetworkTools.GenMath.IsNumeric(value))
            {
                // double.Parse reads the text using the current culture's separators.
                _rawDouble = double.Parse(value);
            }
            else
            {
                _rawString = value;
            }
            // The same ordering rule as the numeric constructor applies: Name first, then
            // AnalyzeEncoding.
            Name = GetName(encoding);
            AnalyzeEncoding(encoding);
        }

        /// <summary>
        /// Replaces all modifiers with those in the given code, accepting "&lt;[Name(...)]&gt;",
        /// "(...)" or bare tokens. Name and the stored value stay as they were, even if the code
        /// carries a different name.
        /// </summary>
        public void UpdateValues(string propertyCode)
        {
            AnalyzeEncoding(propertyCode);
        }

        /// <summary>
        /// Returns the text between "&lt;[" and the first "(", or "" when the code does not start
        /// with "&lt;[". A code that starts with "&lt;[" needs a "(" after it; otherwise IndexOf
        /// gives -1 and the length passed to Substring is negative.
        /// </summary>
        private string GetName(string encoding)
        {
            string result = "";
            if (encoding.StartsWith("<["))
            {
                // In "<[Surface Elevation(Uft|P2)]>" the "(" sits at index 19, so Substring(2, 17)
                // gives "Surface Elevation".
                result = encoding.Substring(2, encoding.IndexOf("(") - 2);
            }
            return result;
        }
        /// <summary>
        /// Replaces the modifier dictionary with the defaults for one base type. Most values are
        /// read from the drawing's ambient settings and cast to int, and the fixed values carry
        /// their meaning in inline notes. Each key is added once per case, so no Add here can hit a
        /// duplicate.
        /// </summary>
        private void SetDefaultProperties(LabelStylePropertyBaseType baseType)
        {
            _modifiers = new Dictionary<LabelStyleModifierType, int>();
            switch (baseType)
            {
                // Text needs only a case rule. With no Precision key, such a property given a
                // number yields "" from Value, because FormatNumber calls First on Precision.
                case LabelStylePropertyBaseType.text:
                    _modifiers.Add(LabelStyleModifierType.Case, 0);// Case Preserve
                    break;
                case LabelStylePropertyBaseType.station:
                    // Among the defaults, only stations get StationFormat, which sends
                    // FormatNumber down its station branch instead of the general grouping and
                    // separator steps.
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.Station.Unit());
                    _modifiers.Add(LabelStyleModifierType.StationFormat, (int)AmbientSettings.Station.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Station.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Station.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Station.Sign());
                    _modifiers.Add(LabelStyleModifierType.StationCharacter, (int)AmbientSettings.Station.StationCharacter());
                    _modifiers.Add(LabelStyleModifierType.StationPosition, (int)AmbientSettings.Station.StationPosition());
                    _modifiers.Add(LabelStyleModifierType.MinimumDisplayWidth, (int)AmbientSettings.Station.MinimumDisplayWidth());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.elevation:
                    // Elevation gets both Unit and Format. Both become tokens starting with "U",
                    // and AnalyzeEncoding tells them apart by whether a unit name or a format
                    // letter follows.
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.Elevation.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Elevation.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Elevation.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Elevation.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.grade:
                    _modifiers.Add(LabelStyleModifierType.GradeFormat, (int)AmbientSettings.Grade.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Grade.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Grade.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Grade.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                // The slope defaults take GradeFormat from the grade ambient settings, but
                // precision, rounding and sign from the slope settings.
                case LabelStylePropertyBaseType.slope:
                    _modifiers.Add(LabelStyleModifierType.GradeFormat, (int)AmbientSettings.Grade.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Slope.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Slope.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Slope.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.percent:
                    // Percent is the only default set that uses GradeSlopeFormat, whose value 0 or
                    // 1 later wraps the number as "1:x" or "x:1".
                    _modifiers.Add(LabelStyleModifierType.GradeSlopeFormat, (int)AmbientSettings.GradeSlope.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.GradeSlope.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.GradeSlope.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.GradeSlope.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.distance:
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.Distance.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Distance.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Distance.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Distance.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.coordinate:
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.Coordinate.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Coordinate.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Coordinate.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Coordinate.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                // Latitude and longitude get no DecimalOutput, Format or separator keys, so
                // FormatNumber skips those steps for them.
                case LabelStylePropertyBaseType.degree:
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.LatLong.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.LatLong.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.LatLong.Rounding());
                    _modifiers.Add(LabelStyleModifierType.LatLonFormat, (int)AmbientSettings.LatLong.Format());
                    _modifiers.Add(LabelStyleModifierType.LatLonDirection, (int)AmbientSettings.LatLong.Direction());
                    _modifiers.Add(LabelStyleModifierType.Case, 0); // Case Preserve
                    _modifiers.Add(LabelStyleModifierType.DropDecimalSeconds, (int)AmbientSettings.LatLong.DropDecimal());
                    _modifiers.Add(LabelStyleModifierType.DropZeroMinutesSeconds, (int)AmbientSettings.LatLong.DropLeadingZeroes());
                    break;
                // Angle, azimuth and dimension share the angle ambient settings and the same set
                // of keys. DegreeUnit makes FormatNumber convert the value from degrees.
                case LabelStylePropertyBaseType.angle:
                    _modifiers.Add(LabelStyleModifierType.DegreeUnit, (int)AmbientSettings.Angle.Unit());
                    _modifiers.Add(LabelStyleModifierType.AngleFormat, (int)AmbientSettings.Angle.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Angle.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Angle.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Angle.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.area:
                    // AreaUnit drives the area conversion step in FormatNumber.
                    _modifiers.Add(LabelStyleModifierType.AreaUnit, (int)AmbientSettings.Area.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Area.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Area.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Area.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.azimuth:
                    _modifiers.Add(LabelStyleModifierType.DegreeUnit, (int)AmbientSettings.Angle.Unit());
                    _modifiers.Add(LabelStyleModifierType.AngleFormat, (int)AmbientSettings.Angle.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Angle.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Angle.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Angle.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                // The bearing base type is filled from the dimension ambient settings, with a
                // linear Unit.
                case LabelStylePropertyBaseType.bearing:
                    _modifiers.Add(LabelStyleModifierType.Unit, (int)AmbientSettings.Dimension.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Dimension.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Dimension.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Dimension.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.dimension:
                    _modifiers.Add(LabelStyleModifierType.DegreeUnit, (int)AmbientSettings.Angle.Unit());
                    _modifiers.Add(LabelStyleModifierType.AngleFormat, (int)AmbientSettings.Angle.Format());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Angle.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Angle.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Angle.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.unitLess:
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Unitless.Precision());
                    // ForceDecimal 0 means no zeros are padded on the left.
                    _modifiers.Add(LabelStyleModifierType.ForceDecimal, (int)0);
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Unitless.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Unitless.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                case LabelStylePropertyBaseType.volume:
                    // VolumeUnit drives the volume conversion step in FormatNumber.
                    _modifiers.Add(LabelStyleModifierType.VolumeUnit, (int)AmbientSettings.Volume.Unit());
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Volume.Precision());
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Volume.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Volume.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;
                // Count uses the same keys and the same unitless ambient settings as unitLess.
                case LabelStylePropertyBaseType.count:
                    _modifiers.Add(LabelStyleModifierType.Precision, (int)AmbientSettings.Unitless.Precision());
                    _modifiers.Add(LabelStyleModifierType.ForceDecimal, (int)0);
                    _modifiers.Add(LabelStyleModifierType.Rounding, (int)AmbientSettings.Unitless.Rounding());
                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, 0); // DecimalSeparator Period
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, 1); // ThousandSeparator Period
                    _modifiers.Add(LabelStyleModifierType.Format, 0); // Format None
                    _modifiers.Add(LabelStyleModifierType.Sign, (int)AmbientSettings.Unitless.Sign());
                    _modifiers.Add(LabelStyleModifierType.DecimalOutput, 0); // Full output
                    break;

                // A base type with no case leaves the new dictionary empty.
                default: break;
            }
        }
        /// <summary>
        /// Parses a code into modifiers. The leading "&lt;[Name(" or "(" and the trailing ")]&gt;"
        /// are removed, the dictionary is cleared, and each '|'-separated token is matched by its
        /// first letters in a fixed order. A token matching no branch is ignored. A null encoding
        /// throws, and two tokens for the same key make Add throw; both errors reach the caller.
        /// </summary>
        private void AnalyzeEncoding(string encoding)
        {
            //Remove braces
            if (encoding.EndsWith(")]>")) encoding = encoding.TrimEnd(")]>".ToCharArray());
            // The TrimEnd above removes any run of ')', ']' and '>' characters at the end, not
            // just the exact suffix. The text before the first "(" is then dropped, which is the
            // name GetName extracts.
            if (encoding.StartsWith("<[")) encoding = encoding.Substring(encoding.IndexOf("(") + 1);
            else if(encoding.StartsWith("(")) encoding = encoding.Substring(1);

            // Clearing first lets UpdateValues replace every modifier, so keys missing from the
            // new code are gone afterwards.
            _modifiers.Clear();
            
            // An empty code splits into one empty token, which matches no branch and leaves the
            // dictionary empty.
            foreach (string item in encoding.Split('|'))
            {
                // Decimal separator: "AP" gives 0, "AC" 1 and "AL" 2; any other letter also gives
                // 0.
                if (item.StartsWith("A"))
                {
                    int v = 0;
                    if(item.Substring(1).StartsWith("P"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("C"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("L"))
                    {
                        v = 2;
                    }

                    _modifiers.Add(LabelStyleModifierType.DecimalSeparator, v);
                }
                else if (item.StartsWith("B"))
                {
                    int value = 0;
                    int.TryParse(item.Substring(1), out value);
                    // Stored one lower than written: "B3" keeps 2, ConvertKeyValue writes it back
                    // as "B3", and FormatNumber uses 2 + 1 = 3 as the digit group next to the
                    // decimal point. A non-numeric value leaves 0, which is stored as -1.
                    _modifiers.Add(LabelStyleModifierType.StationPosition, value - 1);
                }
                else if (item.StartsWith("C"))
                {
                    // Case: "CP" preserve 0, "CU" upper 1, "CL" lower 2, "CT" title 3, the same
                    // values ChangeCase tests.
                    int v = 0;
                    if (item.Substring(1).StartsWith("P"))
                    {
                        v = 0;
                    }
                    else if(item.Substring(1).StartsWith("U"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("L"))
                    {
                        v = 2;
                    }
                    else if (item.Substring(1).StartsWith("T"))
                    {
                        v = 3;
                    }
                    _modifiers.Add(LabelStyleModifierType.Case, v);
                }
                else if(item.StartsWith("DZ"))
                {
                    // Checked before the plain "D" branch so that "DZ" tokens are not read as
                    // directions. ConvertKeyValue writes the value and a letter, e.g. "DZ1N";
                    // stripping the digits leaves "N", so the value 1 is recovered from the
                    // letter.
                    int v = 0;
                    // The letter follows "DZ" and an optional numeric value, for example "DZ0Y".
                    string code = item.Substring(2).TrimStart("0123456789".ToCharArray());
                    if (code.StartsWith("Y"))
                    {
                        v = 0;
                    }
                    else if (code.StartsWith("N"))
                    {
                        v = 1;
                    }
                    _modifiers.Add(LabelStyleModifierType.DropZeroMinutesSeconds, v);
                }
                else if (item.StartsWith("D"))
                {
                    // Lat/long direction. The digits ConvertKeyValue puts after "D" are skipped
                    // and the rest is matched exactly, so "D5PSns" gives "PSns" and the value 5.
                    // An unknown code gives 0.
                    int v = 0;
                    // The direction code follows an optional numeric value, for example "D0PSn",
                    // and is compared whole so that "PSn" and "PSns" stay distinct.
                    string code = item.Substring(1).TrimStart("0123456789".ToCharArray());
                    if (code == "PSn")
                    {
                        v = 0;
                    }
                    else if (code == "PLn")
                    {
                        v = 1;
                    }
                    else if (code == "SS")
                    {
                        v = 2;
                    }
                    else if (code == "SLn")
                    {
                        v = 3;
                    }
                    else if (code == "Si")
                    {
                        v = 4;
                    }
                    else if (code == "PSns")
                    {
                        v = 5;
                    }
                    else if (code == "PLns")
                    {
                        v = 6;
                    }
                    else if (code == "SSns")
                    {
                        v = 7;
                    }
                    else if (code == "SLns")
                    {
                        v = 8;
                    }
                    _modifiers.Add(LabelStyleModifierType.LatLonDirection, v);
                }
                else if (item.StartsWith("E"))
                {
                    // "EY" and "EN" set DropDecimalSeconds to 0 or 1. Any other "E" token is read
                    // as a number for MinimumDisplayWidth: "E8" gives 8, and text that is not a
                    // number gives 0.
                    int v = 0;
                    if (item.Substring(1).StartsWith("Y"))
                    {
                        v = 0;
                        _modifiers.Add(LabelStyleModifierType.DropDecimalSeconds, v);
                    }
                    else if(item.Substring(1).StartsWith("N"))
                    {
                        v = 1;
                        _modifiers.Add(LabelStyleModifierType.DropDecimalSeconds, v);
                    }
                    else
                    {
                        int.TryParse(item.Substring(1), out v);
                        _modifiers.Add(LabelStyleModifierType.MinimumDisplayWidth, v);
                    }
                }
                else if (item.StartsWith("F"))
                {
                    // Format tokens. The checks below run in sequence and later matches overwrite
                    // v, so their order matters. For a name containing "Station", "FD" gives 0,
                    // "FS" 1 and "FSI" 2. Otherwise "FRise" gives 0, "FRun" 1, "FP" 2, "FD" 3 and
                    // "FPMill" 4.
                    int v = 0;
                    if (item.Substring(1).StartsWith("Rise"))
                        v = 0; 
                    else if (item.Substring(1).StartsWith("Run"))
                        v = 1;
                    // This is not an else-if, so "FPMill" first gets 2 here and is then raised to
                    // 4 below.
                    if (item.Substring(1).StartsWith("P"))
                        v = 2;
                    // A "D" token depends on the name: 0 for stations, a DMS variant number for
                    // latitude and longitude, and 3 for everything else.
                    if (item.Substring(1).StartsWith("D"))
                    {
                        // The test is a plain text search on Name, so any name that includes
                        // "Station" is treated as a station.
                        if (this.Name.Contains("Station")) v = 0; 

                        else if (this.Name.Contains("Latitude") || this.Name.Contains("Longitude"))
                        {
                            // "DMSdSp" is tested before "DMSd" so that each token keeps its own value.
                            if (item.Substring(1).StartsWith("DMSdSp")) 
                                v = 2; 
                            else if (item.Substring(1).StartsWith("DMSd")) 
                                v = 1; 
                            else if (item.Substring(1).StartsWith("DMSDec"))
                                v = 3; 
                            else if (item.Substring(1).StartsWith("DMSSp")) 
                                v = 4; 
                            else if (item.Substring(1).StartsWith("DMSDa"))
                                v = 5; 
                            else
                                v = 0;

                        }
                        else
                            v = 3;
                    }
                    // Overrides the 2 set by the "P" check.
                    if (item.Substring(1).StartsWith("PMill"))
                        v = 4;
                    
                    // "SI" is tested before "S" because "S" is a prefix of it.
                    if (item.Substring(1).StartsWith("SI"))
                        v = 2;
                    else if (item.Substring(1).StartsWith("S"))
                        v = 1;
                    

                    // Every "F" token ends up as StationFormat when the name contains "Station"
                    // and as GradeSlopeFormat otherwise, latitude and longitude DMS tokens
                    // included.
                    if(this.Name.Contains("Station"))
                        _modifiers.Add(LabelStyleModifierType.StationFormat, v);
                    else
                        _modifiers.Add(LabelStyleModifierType.GradeSlopeFormat, v);
                }
                else if (item.StartsWith("G"))
                {
                    // Thousand separator: "GS" space 0, "GP" period 1, "GC" comma 2, "GL" 3.
                    // FormatNumber applies 0 to 2 and keeps the culture's separator for 3.
                    int v = 0;
                    if (item.Substring(1).StartsWith("S"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("P"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("C"))
                    {
                        v = 2;
                    }
                    else if (item.Substring(1).StartsWith("L"))
                    {
                        v = 3;
                    }
                    _modifiers.Add(LabelStyleModifierType.ThousandSeparator, v);
                }
                else if (item.StartsWith("M"))
                {
                    // Minute separator: "MB" 0, "MN" 1, "MS" 2.
                    int v = 0;
                    if (item.Substring(1).StartsWith("B"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("N"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("S"))
                    {
                        v = 2;
                    }
                    _modifiers.Add(LabelStyleModifierType.MinuteSeparator, v);
                }
                else if (item.StartsWith("O"))
                {
                    // Output tokens: "OF", "OL", "OR" and "OD" give 0 to 3, "OBBD" gives 6 and
                    // "OBC" gives 7.
                    int v = 0;
                    if (item.Substring(1).StartsWith("F"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("L"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("R"))
                    {
                        v = 2;
                    }
                    else if (item.Substring(1).StartsWith("D"))
                    {
                        v = 3;
                    }
                    else if (item.Substring(1).StartsWith("LB"))
                    {
                        v = 4;
                    }
                    else if (item.Substring(1).StartsWith("RB"))
                    {
                        v = 5;
                    }
                    else if (item.Substring(1).StartsWith("BBD"))
                    {
                        v = 6;
                    }
                    else if (item.Substring(1).StartsWith("BC"))
                    {
                        v = 7;
                    }
                    // Values below 4 are decimal output choices and the rest are thousand output
                    // choices, so "OR" stores DecimalOutput 2 and "OBC" stores ThousandOutput 7.
                    if (v < 4)
                    {
                        _modifiers.Add(LabelStyleModifierType.DecimalOutput, v);
                    }
                    else
                    {
                        _modifiers.Add(LabelStyleModifierType.ThousandOutput, v);
                    }
                }
                else if (item.StartsWith("PR"))
                {
                    // "PR" must be checked before "P"; otherwise "PR2" would reach the Precision
                    // branch and parse "R2" as 0. "PR2" stores ForceDecimal 2.
                    int value = 0;
                    int.TryParse(item.Substring(2), out value);
                    _modifiers.Add(LabelStyleModifierType.ForceDecimal, value);
                    
                }
                else if (item.StartsWith("P"))
                {
                    // "P3" stores Precision 3; text that is not a number stores 0.
                    int value = 0;
                    int.TryParse(item.Substring(1), out value);
                    _modifiers.Add(LabelStyleModifierType.Precision, value);
                }
                else if (item.StartsWith("R"))
                {
                    // Rounding: "RN" normal 0, "RU" up 1, "RT" truncate 2, matching the choices
                    // FormatNumber applies.
                    int v = 0;
                    if (item.Substring(1).StartsWith("N"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("U"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("T"))
                    {
                        v = 2;
                    }
                    _modifiers.Add(LabelStyleModifierType.Rounding, v);
                }
                else if (item.StartsWith("S"))
                {
                    // Sign: "Sn" 0, "SBn" 1, "Sa" 2, "Sd" 3, "SBL" 4, "SBR" 5, "SHd" 6. Matching
                    // is case sensitive, so "SBn" and "SBL" stay apart.
                    int v = 0;
                    if (item.Substring(1).StartsWith("n"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("Bn"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("a"))
                    {
                        v = 2;
                    }
                    else if (item.Substring(1).StartsWith("d"))
                    {
                        v = 3;
                    }
                    else if (item.Substring(1).StartsWith("BL"))
                    {
                        v = 4;
                    }
                    else if (item.Substring(1).StartsWith("BR"))
                    {
                        v = 5;
                    }
                    else if (item.Substring(1).StartsWith("Hd"))
                    {
                        v = 6;
                    }
                    _modifiers.Add(LabelStyleModifierType.Sign, v);
                }
                else if (item.StartsWith("T"))
                {
                    // Station character: "TP" 0 through "TK" 7, the same indexes FormatNumber maps
                    // to group separators.
                    int v = 0;
                    if (item.Substring(1).StartsWith("P"))
                    {
                        v = 0;
                    }
                    else if (item.Substring(1).StartsWith("M"))
                    {
                        v = 1;
                    }
                    else if (item.Substring(1).StartsWith("A"))
                    {
                        v = 2;
                    }
                    else if (item.Substring(1).StartsWith("U"))
                    {
                        v = 3;
                    }
                    else if (item.Substring(1).StartsWith("N"))
                    {
                        v = 4;
                    }
                    else if (item.Substring(1).StartsWith("FS"))
                    {
                        v = 5;
                    }
                    else if (item.Substring(1).StartsWith("C"))
                    {
                        v = 6;
                    }
                    else if (item.Substring(1).StartsWith("K"))// Kilometers
                    {
                        v = 7;
                    }
                    _modifiers.Add(LabelStyleModifierType.StationCharacter, v);
                }
                else if (item.StartsWith("U"))
                {
                    //Unit of measure
                    int sUnit = -1;
                    // These flags record whether the unit is an angle, area or volume unit, which
                    // decides whether uValue goes under DegreeUnit, AreaUnit or VolumeUnit; with
                    // no flag set it is a linear Unit. uValue stays -1 when no unit name matches,
                    // and the token is then read as a number format.
                    int dUnit = -1;
                    int vUnit = -1;
                    int uValue = -1;

                    // Linear units: "Uft" 0, "Um" 1, "Umile" 2, "Ukm" 3, "Uin" 4, "Uyd" 5, "Ucm"
                    // 6, "Udm" 7. "Umile" is kept out of the "m" test because it also starts with
                    // "m".
                    if (item.Substring(1).StartsWith("ft"))
                    {
                        uValue = 0;
                    }
                    else if (item.Substring(1).StartsWith("m") && !item.Substring(1).StartsWith("mile"))
                    {
                        uValue = 1;
                    }
                    else if (item.Substring(1).StartsWith("mile"))
                    {
                        uValue = 2;
                    }
                    else if (item.Substring(1).StartsWith("km"))
                    {
                        uValue = 3;
                    }
                    else if (item.Substring(1).StartsWith("in"))
                    {
                        uValue = 4;
                    }
                    else if (item.Substring(1).StartsWith("yd"))
                    {
                        uValue = 5;
                    }
                    else if (item.Substring(1).StartsWith("cm"))
                    {
                        uValue = 6;
                    }
                    else if (item.Substring(1).StartsWith("dm"))
                    {
                        uValue = 7;
                    }
                    else if (item.Substring(1).StartsWith("deg"))
                    {
                        // Angle units also set dUnit: "Udeg" 0, "Urad" 1, "Ugrads" 2.
                        dUnit = uValue = 0;
                    }
                    else if (item.Substring(1).StartsWith("rad"))
                    {
                        dUnit = uValue = 1;
                    }
                    else if (item.Substring(1).StartsWith("grads"))
                    {
                        dUnit = uValue = 2;
                    }
                    else if (item.Substring(1).StartsWith("sq_ft"))
                    {
                        // Area units run from "Usq_ft" 0 to "Usq_mile" 6. "sq_mile" is kept out of
                        // the "sq_m" test for the same prefix reason as "mile".
                        sUnit = uValue = 0;
                    }
                    else if (item.Substring(1).StartsWith("sq_m") && !item.Substring(1).StartsWith("sq_mile"))
                    {
                        sUnit = uValue = 1;
                    }
                    else if (item.Substring(1).StartsWith("sq_yd"))
                    {
                        sUnit = uValue = 2;
                    }
                    else if (item.Substring(1).StartsWith("acre"))
                    {
                        sUnit = uValue = 3;
                    }
                    else if (item.Substring(1).StartsWith("hect"))
                    {
                        sUnit = uValue = 4;
                    }
                    else if (item.Substring(1).StartsWith("sq_km"))
                    {
                        sUnit = uValue = 5;
                    }
                    else if (item.Substring(1).StartsWith("sq_mile"))
                    {
                        sUnit = uValue = 6;
                    }
                    else if (item.Substring(1).StartsWith("cu_ft"))
                    {
                        // Volume units: "Ucu_ft" 0, "Ucu_m" 1, "Ucu_yd" 2.
                        vUnit = uValue = 0;
                    }
                    else if (item.Substring(1).StartsWith("cu_m"))
                    {
                        vUnit = uValue = 1;
                    }
                    else if (item.Substring(1).StartsWith("cu_yd"))
                    {
                        vUnit = uValue = 2;
                    }

                    // The flag that is set decides the key, so "Usq_m" stores AreaUnit 1 while
                    // "Um" stores Unit 1.
                    if(uValue >= 0)
                    {
                        if(sUnit >= 0)
                        {
                            _modifiers.Add(LabelStyleModifierType.AreaUnit, uValue);
                        }
                        else if(dUnit >= 0)
                        {
                            _modifiers.Add(LabelStyleModifierType.DegreeUnit, uValue);
                        }
                        else if (vUnit >= 0)
                        {
                            _modifiers.Add(LabelStyleModifierType.VolumeUnit, uValue);
                        }
                        else
                        {
                            _modifiers.Add(LabelStyleModifierType.Unit, uValue);
                        }
                    }
                    else
                    {
                        //Format
                        if (item.Substring(1).StartsWith("N"))
                        {
                            // Number format tokens: "UN" 0, "U3" 1, "U2" 2, "U4" 3, "UL" 4, the
                            // grouping styles FormatNumber reads from Format. A "U" token that
                            // matches nothing here stores Format -1.
                            uValue = 0;
                        }
                        else if (item.Substring(1).StartsWith("3"))
                        {
                            uValue = 1;
                        }
                        else if (item.Substring(1).StartsWith("2"))
                        {
                            uValue = 2;
                        }
                        else if (item.Substring(1).StartsWith("4"))
                        {
                            uValue = 3;
                        }
                        else if (item.Substring(1).StartsWith("L"))
                        {
                            uValue = 4;
                        }
                        _modifiers.Add(LabelStyleModifierType.Format, uValue);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Turns one modifier into its token, the reverse of AnalyzeEncoding. A value outside a
        /// key's known range yields just the letter prefix, and a key with no case yields "".
        /// </summary>
        private string ConvertKeyValue(KeyValuePair<LabelStyleModifierType, int> pair)
        {
            string result = "";
            switch (pair.Key)
            {
                case LabelStyleModifierType.Case:
                    result = "C";
                    switch (pair.Value)
                    {
                        case 0: result += "P"; break; //Preserve
                        case 1: result += "U"; break; //Upper
                        case 2: result += "L"; break; //Lower
                        case 3: result += "T"; break; //Initial
                    }
                    break;
                case LabelStyleModifierType.DecimalSeparator:
                    result = "A";
                    switch (pair.Value)
                    {
                        case 0: result += "P"; break; //Period
                        case 1: result += "C"; break; //Comma
                        case 2: result += "L"; break;
                    }
                    break;
                case LabelStyleModifierType.Format:
                    result = "U";
                    switch (pair.Value)
                    {
                        case 0: result += "N"; break; //None
                        case 1: result += "3"; break; //S3M
                        case 2: result += "2"; break; //S2M3M
                        case 3: result += "4"; break; //10000F
                        case 4: result += "L"; break; //L
                    }
                    break;
                case LabelStyleModifierType.ThousandSeparator:
                    result = "G";
                    switch (pair.Value)
                    {
                        case 0: result += "S"; break; //Space
                        case 1: result += "P"; break; //Period
                        case 2: result += "C"; break; //Comma
                        case 3: result += "L"; break;
                    }
                    break;
                case LabelStyleModifierType.GradeFormat:
                    result = "F";
                    switch (pair.Value)
                    {
                        case 0: result += "P"; break;
                        case 1: result += "D"; break;
                        case 2: result += "PMill"; break;
                    }
                    break;
                // GradeFormat and GradeSlopeFormat both start with "F" but number their choices
                // differently: "FP" is 0 for GradeFormat and 2 here.
                case LabelStyleModifierType.GradeSlopeFormat:
                    result = "F";
                    switch (pair.Value)
                    {
                        case 0: result += "Rise"; break;//Rise:Run
                        case 1: result += "Run"; break; //Run:Run
                        case 2: result += "P"; break;
                        case 3: result += "D"; break;
                        case 4: result += "PMill"; break;
                    }
                    break;
                case LabelStyleModifierType.SlopeFormat:
                    result = "F";
                    switch (pair.Value)
                    {
                        case 0: result += "Rise"; break;//Rise:Run
                        case 1: result += "Run"; break; //Run:Run
                    }
                    break;
                // Station formats use "D", "S" and "SI"; AnalyzeEncoding reads these back as
                // StationFormat only when Name contains "Station".
                case LabelStyleModifierType.StationFormat:
                    result = "F";
                    switch (pair.Value)
                    {
                        case 0: result += "D"; break;
                        case 1: result += "S"; break;
                        case 2: result += "SI"; break;
                    }
                    break;
                case LabelStyleModifierType.MinimumDisplayWidth:
                    // Written as a bare number, e.g. "E8", which is how AnalyzeEncoding tells it
                    // apart from "EY" and "EN".
                    result = "E"+ pair.Value.ToString();
                    break;
                case LabelStyleModifierType.DropDecimalSeconds:
                    result = "E";
                    switch (pair.Value)
                    {
                        case 0: result += "Y"; break; //Yes
                        case 1: result += "N"; break; //No
                    }
                    break;
                case LabelStyleModifierType.DropZeroMinutesSeconds:
                    // Both the number and a letter are written, e.g. "DZ0Y"; AnalyzeEncoding
                    // ignores the digits and reads the letter.
                    result = "DZ" + pair.Value.ToString();
                    switch (pair.Value)
                    {
                        case 0: result += "Y"; break; //Yes
                        case 1: result += "N"; break; //No
                    }
                    break;
                case LabelStyleModifierType.LatLonDirection:
                    // Follows the same pattern as DZ: the index, then its code, so the value 3
                    // gives "D3SLn".
                    result = "D"+ pair.Value.ToString();
                    switch (pair.Value)
                    {
                        case 0: result += "PSn"; break;
                        case 1: result += "PLn"; break;
                        case 2: result += "SS"; break;
                        case 3: result += "SLn"; break;
                        case 4: result += "Si"; break;
                        case 5: result += "PSns"; break;
                        case 6: result += "PLns"; break;
                        case 7: result += "SSns"; break;
                        case 8: result += "SLns"; break;
                    }
                    break;
                case LabelStyleModifierType.MinuteSeparator:
                    result = "M";
                    switch (pair.Value)
                    {
                        case 0: result += "B"; break;//Blank
                        case 1: result += "N"; break; //None
                        case 2: result += "S"; break; //Single quote
                    }
                    break;
                case LabelStyleModifierType.DecimalOutput:
                    // DecimalOutput and ThousandOutput share the letter "O" and use the same codes
                    // for values 0 to 3. AnalyzeEncoding routes a parsed value by whether it is
                    // below 4.
                    result = "O";
                    switch (pair.Value)
                    {
                        case 0: result += "F"; break;//Full
                        case 1: result += "L"; break; //Left of decimal
                        case 2: result += "R"; break; //Right of decimal
                        case 3: result += "D"; break; //Decimal only
                    }
                    break;
                case LabelStyleModifierType.ThousandOutput:
                    result = "O";
                    switch (pair.Value)
                    {
                        case 0: result += "F"; break;
                        case 1: result += "L"; break;
                        case 2: result += "R"; break;
                        case 3: result += "D"; break;
                        case 4: result += "LB"; break;
                        case 5: result += "RB"; break;
                        case 6: result += "BBD"; break;
                        case 7: result += "BC"; break;
                    }
                    break;
                case LabelStyleModifierType.Precision:
                    result = "P"+ pair.Value.ToString();
                    break;
                case LabelStyleModifierType.ForceDecimal:
                    // ForceDecimal's "PR" and Precision's "P" differ only by the "R", which is why
                    // AnalyzeEncoding tests "PR" first.
                    result = "PR" + pair.Value.ToString();
                    break;
                case LabelStyleModifierType.Rounding:
                    result = "R";
                    switch (pair.Value)
                    {
                        case 0: result += "N"; break; //Normal
                        case 1: result += "U"; break; //Up
                        case 2: result += "T"; break; //Down
                    }
                    break;
                case LabelStyleModifierType.Sign:
                    result = "S";
                    switch (pair.Value)
                    {
                        case 0: result += "n"; break; //None
                        case 1: result += "Bn"; break; //Unsigned
                        case 2: result += "a"; break; //+-
                        case 3: result += "d"; break; //-
                        case 4: result += "BL"; break; //Left bracket
                        case 5: result += "BR"; break; //Right bracket
                        case 6: result += "Hd"; break; //Inherit
                    }
                    break;
                case LabelStyleModifierType.StationCharacter:
                    result = "T";
                    switch (pair.Value)
                    {
                        case 0: result += "P"; break;//+
                        case 1: result += "M"; break; //-
                        case 2: result += "A"; break; //@
                        case 3: result += "U"; break; //_
                        case 4: result += "N"; break; //NULL 
                        case 5: result += "FS"; break; ///
                        case 6: result += "C"; break; //:
                        case 7: result += "K"; break; //Kilometers
                    }
                    break;
                case LabelStyleModifierType.StationPosition:
                    // Adds back the 1 that AnalyzeEncoding subtracted, so a stored 2 is written as
                    // "B3".
                    result = "B" + (pair.Value + 1).ToString();
                    break;
                case LabelStyleModifierType.Unit:
                    // Unit, DegreeUnit, AreaUnit, VolumeUnit and Format all start with "U"; the
                    // unit name or format letter that follows keeps them apart when parsed.
                    result = "U";
                    switch (pair.Value)
                    {
                        case 0: result += "ft"; break;
                        case 1: result += "m"; break;
                        case 2: result += "mile"; break;
                        case 3: result += "km"; break;
                        case 4: result += "in"; break;
                        case 5: result += "yd"; break;
                        case 6: result += "cm"; break;
                        case 7: result += "dm"; break;
                    }
                    break;
                case LabelStyleModifierType.DegreeUnit:
                    result = "U";
                    switch (pair.Value)
                    {
                        case 0: result += "deg"; break;
                        case 1: result += "rad"; break;
                        case 2: result += "grads"; break;
                    }
                    break;
                case LabelStyleModifierType.AreaUnit:
                    result = "U";
                    switch (pair.Value)
                    {
                        case 0: result += "sq_ft"; break;
                        case 1: result += "sq_m"; break;
                        case 2: result += "sq_yd"; break;
                        case 3: result += "acre"; break;
                        case 4: result += "hect"; break;
                        case 5: result += "sq_km"; break;
                        case 6: result += "sq_mile"; break;
                    }
                    break;
                case LabelStyleModifierType.VolumeUnit:
                    result = "U";
                    switch (pair.Value)
                    {
                        case 0: result += "cu_ft"; break;
                        case 1: result += "cu_m"; break;
                        case 2: result += "cu_yd"; break;
                    }
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Returns the stored text changed by the Case modifier: 1 upper, 2 lower, 3 title case,
        /// anything else unchanged. First throws when there is no Case key, and Value turns that
        /// into "".
        /// </summary>
        private string ChangeCase()
        {
            KeyValuePair<LabelStyleModifierType, int> caseModifier = _modifiers.First(x => x.Key == LabelStyleModifierType.Case);

            string result = _rawString;

            if (caseModifier.Value == 1) //To Upper
            {
                // ToUpper and ToLower without arguments use the current culture's casing rules.
                result = result.ToUpper();
            }
            else if (caseModifier.Value == 2) //To Lower
            {
                result = result.ToLower();
            }
            else if (caseModifier.Value == 3) //To Title
            {
                // Lowering first matters because ToTitleCase leaves words that are entirely upper
                // case as they are; "MAIN STREET" becomes "Main Street" only after ToLower.
                result = new CultureInfo(CultureInfo.CurrentCulture.LCID).TextInfo.ToTitleCase(result.ToLower());
            }

            return result;
        }
        /// <summary>
        /// Turns the stored number into text. The steps run in this order: precision; unit
        /// conversion from drawing units; either the station grouping setup or the grade conversion
        /// with decimal separator, thousand separator and group sizes; rounding; "N" formatting;
        /// sign substitution for the "A" station character; zero padding on the left and right;
        /// decimal output trimming; and the ratio prefix or suffix. Each step looks up its modifier
        /// and is skipped when the key is absent.
        /// </summary>
        private string FormatNumber()
        {
            // A CultureInfo made with its constructor is not read-only, so its NumberFormat can be
            // changed below without touching the current culture. Passing true keeps the user's
            // regional overrides as the starting point.
            NumberFormatInfo numberFormat = new CultureInfo(CultureInfo.CurrentCulture.Name, true).NumberFormat;

            string addOnLeft = "";
            int leftNumbers = 0;
            int decimals = 0;

            string addOnRight = "";

            //Precision
            KeyValuePair<LabelStyleModifierType, int> precisionModifier = _modifiers.First(x => x.Key == LabelStyleModifierType.Precision);
            // First has already thrown if there is no Precision key, so this test always holds.
            // decimals drives the digit count, the rounding and the padding below.
            if (precisionModifier.Key == LabelStyleModifierType.Precision)
            {
                decimals = precisionModifier.Value;
                numberFormat.NumberDecimalDigits = decimals;
            }

            // The conversions below take the stored value as being in drawing units: feet when
            // DrawingUnitIsFeet is true, metres otherwise.
            double valueToFormat = _rawDouble;

            // FirstOrDefault returns a default pair when the key is missing, so each lookup here
            // compares the returned Key with the wanted one to learn whether the modifier exists.
            KeyValuePair<LabelStyleModifierType, int> unitModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.Unit);
            if (unitModifier.Key == LabelStyleModifierType.Unit)
            {
                switch (unitModifier.Value)
                {
                    // Feet as the target needs converting only on a metric drawing; metres in case
                    // 1 mirrors this for a feet drawing.
                    case 0: //Foot
                        if (!PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet()) 
                            valueToFormat = PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat);
                        break;
                    case 1: 
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Meter);
                        break;
                    // For miles and the other targets below, a metric value is first turned into
                    // feet, so ConvertFootToOther always starts from feet.
                    case 2:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Mile);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Mile);
                        break;
                    case 3:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Kilometer);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Kilometer);
                        break;
                    case 4:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Inch);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Inch);
                        break;
                    case 5:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Yard);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Yard);
                        break;
                    case 6:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Centimeter);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Centimeter);
                        break;
                    case 7:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(valueToFormat, UnitType.Decimeter);
                        else
                            valueToFormat = PipeNetworkTools.GenMath.ConvertFootToOther(PipeNetworkTools.GenMath.ConvertMeterToFoot(valueToFormat), UnitType.Decimeter);
                        break;
                }
            }
            // Area conversions use fixed factors and take the value as square drawing units. On a
            // metric drawing, 25000 with hectares (4) gives 25000 / 10000 = 2.5; on a feet
            // drawing, 87120 with acres (3) gives 87120 / 43560 = 2.
            unitModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.AreaUnit);
            if (unitModifier.Key == LabelStyleModifierType.AreaUnit)
            {
                switch (unitModifier.Value)
                {
                    case 0:
                        if (!PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat *= 10.764;
                        break; //Square foot
                    case 1: 
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 10.764;
                        break;
                    case 2:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 9d;
                        else
                            valueToFormat *= 1.196;
                        break;
                    case 3:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 43560d;
                        else
                            valueToFormat /= 4047d;
                        break;
                    case 4:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 107600d;
                        else
                            valueToFormat /= (10000d);
                        break;
                    // Square kilometres on a metric drawing divide by 10000000000 / 10000, which
                    // is 1,000,000; case 6 likewise divides by 2,590,000.
                    case 5:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 10760000d;
                        else
                            valueToFormat /= (10000000000 / 10000d);
                        break;
                    case 6:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 27880000d;
                        else
                            valueToFormat /= (25900000000 / 10000d);
                        break;
                }
            }
            // Angles are taken as degrees. 90 stays 90 for degrees, becomes about 1.5708 for
            // radians, and becomes 90 * 200 / 180 = 100 for grads.
            unitModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.DegreeUnit);
            if (unitModifier.Key == LabelStyleModifierType.DegreeUnit)
            {
                switch (unitModifier.Value)
                {
                    case 0: break;
                    case 1: valueToFormat = valueToFormat * Math.PI / 180d; break;
                    case 2: valueToFormat = valueToFormat * 200d / 180d; break;
                }
            }
            // Volume works like area: 54 on a feet drawing with cubic yards (2) gives 54 / 27 = 2.
            unitModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.VolumeUnit);
            if (unitModifier.Key == LabelStyleModifierType.VolumeUnit)
            {
                switch (unitModifier.Value)
                {
                    case 0: 
                        if (!PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat *= 35.315;
                        break; //Cubic foot
                    case 1:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 35.315;
                        break;
                    case 2:
                        if (PipeNetworkToolsCore.Classes.Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet())
                            valueToFormat /= 27d;
                        else
                            valueToFormat *= 1.308;
                        break;
                }
            }

            string valueString;

            // Station properties use only this branch. The decimal separator, forced zeros and
            // general thousand separator steps in the else branch do not run for them.
            if (_modifiers.Keys.Contains(LabelStyleModifierType.StationFormat))
            {
                var item = _modifiers.First(x => x.Key == LabelStyleModifierType.StationFormat);
                
                if (item.Key == LabelStyleModifierType.StationFormat)
                {
                    switch (item.Value)
                    {
                        // StationFormat 0 sets grouping only when a Format key exists, taking the
                        // separator from ThousandSeparator and the group sizes from Format.
                        case 0:
                            {
                                KeyValuePair<LabelStyleModifierType, int> stationFormatModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.Format);
                                if (stationFormatModifier.Key == LabelStyleModifierType.Format)
                                {
                                    KeyValuePair<LabelStyleModifierType, int> groupModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.ThousandSeparator);
                                    if (groupModifier.Key == LabelStyleModifierType.ThousandSeparator)
                                    {
                                        switch (groupModifier.Value)
                                        {
                                            case 0: numberFormat.NumberGroupSeparator = " "; break;
                                            case 1: numberFormat.NumberGroupSeparator = "."; break;
                                            case 2: numberFormat.NumberGroupSeparator = ","; break;
                                            default: break;
                                        }
                                    }

                                    switch (stationFormatModifier.Value)
                                    {
                                        // In .NET, a last group size of 0 leaves the remaining
                                        // digits ungrouped, so { 0 } turns grouping off. { 3, 2 }
                                        // gives a group of three next to the decimal point and
                                        // then twos, e.g. 12,34,567.
                                        case 0: numberFormat.NumberGroupSizes = new int[] { 0 }; break; //None
                                        case 1: numberFormat.NumberGroupSizes = new int[] { 3 }; break; //S3M
                                        case 2: numberFormat.NumberGroupSizes = new int[] { 3, 2 }; break; //S2M3m
                                        case 3: numberFormat.NumberGroupSizes = new int[] { 4 }; break; //10000F
                                        default: break;
                                    }
                                }
                            }
                            break;
                        // StationFormat 1 uses the station character as the group separator, so
                        // the "+" in a station is written by the number formatter itself. Without
                        // a StationCharacter key, the culture's separator and grouping stay in
                        // effect.
                        case 1:
                            {
                                KeyValuePair<LabelStyleModifierType, int> characterModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.StationCharacter);
                                if (characterModifier.Key == LabelStyleModifierType.StationCharacter)
                                {
                                    switch (characterModifier.Value)
                                    {
                                        case 0: numberFormat.NumberGroupSeparator = "+"; break;
                                        case 1: numberFormat.NumberGroupSeparator = "-"; break;
                                        // "A" is a placeholder that is replaced by "+" or "-"
                                        // after formatting, according to the sign of the stored
                                        // number.
                                        case 2: numberFormat.NumberGroupSeparator = "A"; break;
                                        case 3: numberFormat.NumberGroupSeparator = "_"; break;
                                        case 4: numberFormat.NumberGroupSeparator = ""; break;
                                        case 5: numberFormat.NumberGroupSeparator = "/"; break;
                                        case 6: numberFormat.NumberGroupSeparator = "C"; break;
                                        case 7: numberFormat.NumberGroupSeparator = "K"; break;
                                    }

                                    KeyValuePair<LabelStyleModifierType, int> positionModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.StationPosition);
                                    if (positionModifier.Key == LabelStyleModifierType.StationPosition)
                                    {
                                        // { n, 0 } groups only the last n integer digits: with
                                        // StationPosition 2 and "+", 12345.67 formats as
                                        // "12+345.67".
                                        numberFormat.NumberGroupSizes = new int[] { positionModifier.Value + 1, 0 };
                                    }

                                    KeyValuePair<LabelStyleModifierType, int> widthModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.MinimumDisplayWidth);
                                    if (widthModifier.Key == LabelStyleModifierType.MinimumDisplayWidth)
                                    {
                                        // Counts how many integer digits the minimum width leaves
                                        // after the decimals and one place for a non-empty
                                        // separator. Width 8, precision 2 and "+" give 8 - 2 - 1 =
                                        // 5, stored in leftNumbers for the left padding below.
                                        for (int position = 0; position < widthModifier.Value - decimals - (numberFormat.NumberGroupSeparator != "" ? 1 : 0); position++)
                                        {
                                            addOnLeft = '0' + addOnLeft;
                                            leftNumbers++;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                
            }
            else
            {
                // Grade and slope handling. GradeFormat comes from the grade and slope defaults,
                // while GradeSlopeFormat comes from the percent defaults or from parsed "F"
                // tokens. GradeFormat is checked first, then SlopeFormat, then GradeSlopeFormat.
                if(_modifiers.Keys.Contains(LabelStyleModifierType.GradeFormat) |
                        _modifiers.Keys.Contains(LabelStyleModifierType.SlopeFormat) |
                            _modifiers.Keys.Contains(LabelStyleModifierType.GradeSlopeFormat))
                {
                    var item = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.GradeFormat);
                    if (item.Key == LabelStyleModifierType.GradeFormat)
                    {
                        switch (item.Value)
                        {
                            // GradeFormat 0 and 2 convert the value with
                            // GenMath.ConvertFromDecimal using the S3M or S2M3M slope mode; 1
                            // leaves it as it is.
                            case 0: valueToFormat = PipeNetworkTools.GenMath.ConvertFromDecimal(valueToFormat, Settings.Enums.SlopeMode.S3M); break;
                            case 2: valueToFormat = PipeNetworkTools.GenMath.ConvertFromDecimal(valueToFormat, Settings.Enums.SlopeMode.S2M3M); break;
                        }
                    }
                    else
                    {
                        item = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.SlopeFormat);
                        if (item.Key == LabelStyleModifierType.SlopeFormat)
                        {
                            switch (item.Value)
                            {
                                case 0: break;
                                case 1: break;
                            }
                        }
                        else
                        {
                            // First finds a key here because the outer test saw at least one of
                            // the three keys and the two checked above were absent.
                            item = _modifiers.First(x => x.Key == LabelStyleModifierType.GradeSlopeFormat);
                            if (item.Key == LabelStyleModifierType.GradeSlopeFormat)
                            {
                                // Values 0 and 1 keep the number as it is, because the ratio form
                                // is added as text at the end. Values 2 and 4 convert it with the
                                // S3M and S2M3M modes, and 3 leaves it unchanged.
                                switch (item.Value)
                                {
                                    case 0: break;
                                    case 1: break;
                                    case 2:
                                        valueToFormat = PipeNetworkTools.GenMath.ConvertFromDecimal(valueToFormat, Settings.Enums.SlopeMode.S3M);
                                        break;
                                    case 4:
                                        valueToFormat = PipeNetworkTools.GenMath.ConvertFromDecimal(valueToFormat, Settings.Enums.SlopeMode.S2M3M);
                                        break;
                                }
                            }
                        }
                    }
                }


                for (int item = 0; item < decimals; item++)
                {
                    addOnRight += '0';
                }

                numberFormat.NumberDecimalDigits = decimals;

                //Decimal
                KeyValuePair<LabelStyleModifierType, int> decimalFormatModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.DecimalSeparator);
                // Only 0 and 1 set a separator; 2 and a missing key keep the culture's own decimal
                // separator.
                if (decimalFormatModifier.Key == LabelStyleModifierType.DecimalSeparator)
                {
                    switch (decimalFormatModifier.Value)
                    {
                        case 0: numberFormat.NumberDecimalSeparator = "."; break;
                        case 1: numberFormat.NumberDecimalSeparator = ","; break;
                        default: break;
                    }
                }

                //Leading zeros
                KeyValuePair<LabelStyleModifierType, int> suppresionModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.ForceDecimal);
                // ForceDecimal is the number of leading zero places to pad to, so "PR2" sets
                // leftNumbers to 2.
                if (suppresionModifier.Key == LabelStyleModifierType.ForceDecimal)
                {
                    for (int item = 0; item < suppresionModifier.Value; item++)
                    {
                        addOnLeft = '0' + addOnLeft;
                        leftNumbers++;
                    }
                }
                //Thousand
                KeyValuePair<LabelStyleModifierType,int> thousandFormatModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.ThousandSeparator);
                // 3 and a missing key keep the culture's group separator.
                if (thousandFormatModifier.Key == LabelStyleModifierType.ThousandSeparator)
                {
                    switch (thousandFormatModifier.Value)
                    {
                        case 0: numberFormat.NumberGroupSeparator = " "; break;
                        case 1: numberFormat.NumberGroupSeparator = "."; break;
                        case 2: numberFormat.NumberGroupSeparator = ","; break;
                        default: break;
                    }
                }

                KeyValuePair<LabelStyleModifierType, int> formatModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.Format);
                // Offers the same group size choices as the station branch; Format 4 and a missing
                // key keep the culture's grouping.
                if (formatModifier.Key == LabelStyleModifierType.Format)
                {
                    switch (formatModifier.Value)
                    {
                        case 0: numberFormat.NumberGroupSizes = new int[] { 0 }; break; //None
                        case 1: numberFormat.NumberGroupSizes = new int[] { 3 }; break; //S3M
                        case 2: numberFormat.NumberGroupSizes = new int[] { 3, 2 }; break; //S2M3m
                        case 3: numberFormat.NumberGroupSizes = new int[] { 4 }; break; //10000F
                        default: break;
                    }
                }
            }

            //Action rounding
            KeyValuePair<LabelStyleModifierType, int> roundingModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.Rounding);
            // Rounding runs before the "N" format, which would otherwise round on its own. Because
            // the value is already cut to the chosen precision here, the rounding mode chosen by
            // this modifier decides the last digit shown.
            if (roundingModifier.Key == LabelStyleModifierType.Rounding)
            {
                switch (roundingModifier.Value)
                {
                    // Math.Round without a MidpointRounding argument rounds halves to even: 2.5 at
                    // 0 decimals gives 2, and 3.5 gives 4.
                    case 0: valueToFormat = Math.Round(valueToFormat, decimals); break;// Round
                    // Ceiling rounds toward positive infinity at the chosen precision: 2.71 at 1
                    // decimal becomes 27.1, then 28, then 2.8, while -2.71 becomes -2.7. The
                    // decimal casts throw for values beyond decimal's range, and Value then
                    // returns "".
                    case 1: valueToFormat = (double)(Math.Ceiling((decimal)valueToFormat * (decimal)Math.Pow(10, decimals))/(decimal)Math.Pow(10, decimals)); break; //Up
                    // Truncates at the chosen precision: 2.79 at 1 decimal gives 2.7.
                    case 2: valueToFormat = (double)(Math.Truncate((decimal)valueToFormat * (decimal)Math.Pow(10, decimals))/(decimal)Math.Pow(10, decimals)); break;//Down
                }
            }

            // "N" writes the number using the group separator, group sizes and decimal digits set
            // above, and uses the culture's negative pattern for values below zero.
            valueString = valueToFormat.ToString("N", numberFormat);
            // The letter comes from the "A" station character placeholder; a stored value of zero
            // or below gets "-".
            if(valueString.Contains("A") && !double.IsNaN(_rawDouble))
            {
                if (_rawDouble > 0)
                    valueString = valueString.Replace("A", "+");
                else
                    valueString = valueString.Replace("A", "-");
            }

            

            //Fill leftside
            if (!valueString.Contains(numberFormat.NumberDecimalSeparator) ||
                valueString.Substring(0, valueString.IndexOf(numberFormat.NumberDecimalSeparator)).Length < leftNumbers)
            {
                // Left padding runs when there is no decimal separator or when there are fewer
                // integer characters than leftNumbers. Zeros are prepended one per loop step; the
                // counter starts at the integer-part length minus one (or 0 without a separator)
                // and stops before leftNumbers.
                KeyValuePair<LabelStyleModifierType, int> unitFormatModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.Format);

                //Number of numbers on left
                int divider = 0;
                int length = 0;
                if (valueString.Contains(numberFormat.NumberDecimalSeparator))
                {
                    divider = valueString.IndexOf(numberFormat.NumberDecimalSeparator);
                    length = valueString.Substring(0, divider).Length - 1;
                }
                for (int i = length; i < leftNumbers; i++)
                {
                    if (unitFormatModifier.Key == LabelStyleModifierType.Format)
                    {
                        switch (unitFormatModifier.Value)
                        {
                            // Group separators are added while padding so the padded digits follow
                            // the Format grouping. The separator goes before the zero written at
                            // steps 2 and 5 for Format 1, at 2, 4 and 6 for Format 2, and at 3 and
                            // 7 for Format 3.
                            case 1: if (i == 2 || i == 5) valueString = numberFormat.NumberGroupSeparator + valueString; break; //S3M
                            case 2: if (i == 2 || i == 4 || i == 6) valueString = numberFormat.NumberGroupSeparator + valueString; break; //S2M3m
                            case 3: if (i == 3 || i == 7) valueString = numberFormat.NumberGroupSeparator + valueString; break; //10000F
                            default: break;
                        }
                    }
                    valueString = "0" + valueString;
                }
            }

            //Add on right the remaining space
            if (valueString.Substring(valueString.IndexOf(numberFormat.NumberDecimalSeparator) + 1).Length < decimals)
            {
                // Right padding: when fewer than `decimals` characters follow the separator, the
                // separator is added if missing and zeros are appended. When the separator is
                // absent, IndexOf gives -1 and the whole string is measured.
                if(!valueString.Contains(numberFormat.NumberDecimalSeparator))
                {
                    valueString += numberFormat.NumberDecimalSeparator;
                }


                //Number of numbers on left
                int divider = 0;
                int length = 0;
                if (valueString.Contains(numberFormat.NumberDecimalSeparator))
                {
                    divider = valueString.IndexOf(numberFormat.NumberDecimalSeparator);
                    length = valueString.Substring(0, divider).Length;
                }

                for (int i = length; i < decimals; i++)
                {
                    valueString += "0";
                }
            }

            //Decimal output
            KeyValuePair<LabelStyleModifierType, int> decimalModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.DecimalOutput);
            // Decimal output trims the text. For "1234.56", 1 keeps "1234", 2 keeps ".56", 3 keeps
            // only ".", and 0 keeps everything.
            if (decimalModifier.Key == LabelStyleModifierType.DecimalOutput)
            {
                switch(decimalModifier.Value)
                {
                    // LastIndexOf is used because the default group and decimal separators are
                    // both "."; with grouping on, "1.234.56" is cut at its last "." to give
                    // "1.234".
                    case 1: valueString = valueString.Substring(0, valueString.LastIndexOf(numberFormat.NumberDecimalSeparator)); break;
                    case 2: valueString = valueString.Substring(valueString.LastIndexOf(numberFormat.NumberDecimalSeparator)); break;
                    case 3: valueString = numberFormat.NumberDecimalSeparator; break;
                }
            }

            //Ratio
            KeyValuePair<LabelStyleModifierType, int> ratioModifier = _modifiers.FirstOrDefault(x => x.Key == LabelStyleModifierType.GradeSlopeFormat);
            // GradeSlopeFormat 0 and 1 turn the number into a ratio, so "2.00" becomes "1:2.00" or
            // "2.00:1"; other values leave the text alone.
            if (ratioModifier.Key == LabelStyleModifierType.GradeSlopeFormat)
            {
                switch (ratioModifier.Value)
                {
                    case 0: valueString = "1:" + valueString; break;
                    case 1: valueString += ":1"; break;
                }
            }
            

            // This is the text Value returns; Value makes no further changes to it.
            return valueString;
        }
    }
}
