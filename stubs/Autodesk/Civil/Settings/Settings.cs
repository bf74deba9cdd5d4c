// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): the drawing settings tree the code
// reads (units, ambient precision/rounding/sign/format, object layers, command settings). Values live
// in one CivilDrawingSettings object of the drawing (written by hand as "Elevation.Precision = 2" etc.);
// what it does not hold has the defaults below.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil
{
    public enum RoundingType { Round, RoundUp, Drop }
    public enum SignType { Negative, Positive, Unsigned }
    public enum LinearUnitType { Meters, Feet, Inches, Millimeters, CM, Engineering, Architectural, FractionalInches }
    public enum AreaUnitType { SquareMeters, SquareFeet, SquareYards, SquareCentimeters, SquareDecimeters, Hectares, Acres }
    public enum VolumeUnitType { CubicMeters, CubicFeet, CubicYards }
    public enum AngleUnitType { Degrees, Radians, Gon }
    public enum AngleFormatType { DegreesMinutesSeconds, DegreesDecimalMinutes, DegreesDecimalSeconds, Gons, Decimal }
    public enum GradeFormatType { DecimalPercent, DecimalRatio, Grade }
    public enum GradeSlopeFormatType { DecimalPercent, DecimalRatio_OneToIndex, DecimalRatio_RunToRise, Grade, Graphical }
    public enum SlopeFormatType { RelativeRise_BaseToRun, AbsoluteRise_RunToBase }
    public enum StationFormatType { Engineering, UnitOfLinearMeasurement }
    public enum StationDelimiterCharacterType { Plus, Space, Zero, Single, Double }
    public enum StationDelimiterPositionType { OneHundred, OneThousand, TenHundred, TenThousand, FluidStation }
    public enum LatLongDirectionType { North_SouthEast, North_SouthWest, South_NorthEast, South_NorthWest, West_SouthNorth, West_SouthSouth }
    public enum DropDecimalWholeType { No, Yes }
    public enum DropLeadingZeroType { No, Yes }
}

namespace Autodesk.Civil.Settings
{
    public enum DrawingUnitType { Meters, Feet, Metric = Meters, USSurvey = 2 }
    public enum ImperialToMetricConversionType { InternationalFoot = 0x20000000, UsSurveyFoot = 0x40000000 }
    public enum SettingsObjectLayerType { Profile, FeatureLine }

    /// <summary>The drawing's civil settings values, by key (e.g. "Elevation.Precision").</summary>
    public class CivilDrawingSettings : Autodesk.AutoCAD.DatabaseServices.DBObject
    {
        internal readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>(StringComparer.Ordinal);

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            foreach (var kv in Values) f.Write("Value", kv.Key + "=" + kv.Value);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            Values.Clear();
            foreach (string s in f.ReadAll("Value")) { int i = s.IndexOf('='); if (i > 0) Values[s.Substring(0, i).Trim()] = s.Substring(i + 1).Trim(); }
            // hand-written shorthand: any other field named like a key
            foreach (var kv in f.Fields) if (kv.Key.Contains(".") || kv.Key == "DrawingUnits") Values[kv.Key] = kv.Value;
        }

        internal static string Get(Database db, string key) => CivilDb.ObjectsOf<CivilDrawingSettings>(db).FirstOrDefault()?.Values.TryGetValue(key, out var v) == true ? v : null;
    }

    /// <summary>One setting value of the drawing, with its default.</summary>
    public class Property<T>
    {
        readonly Database db; readonly string key; readonly T def;
        internal Property(Database db, string key, T def) { this.db = db; this.key = key; this.def = def; }
        /// <summary>
        /// This property is read-only in this stub, unlike Civil 3D, where Value can also be set. A
        /// stored string is parsed on each read, and the default is returned when there is no
        /// database or no value under the key.
        /// </summary>
        public T Value
        {
            get
            {
                string s = db == null ? null : CivilDrawingSettings.Get(db, key);
                if (s == null) return def;
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), s, true);
                return (T)Convert.ChangeType(s, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public class SettingsAmbientValue<TUnit>
    {
        internal SettingsAmbientValue(Database db, string name, int precision, TUnit unit)
        {
            Precision = new Property<int>(db, name + ".Precision", precision);
            Rounding = new Property<RoundingType>(db, name + ".Rounding", RoundingType.Round);
            Sign = new Property<SignType>(db, name + ".Sign", SignType.Negative);
            Unit = new Property<TUnit>(db, name + ".Unit", unit);
        }
        public Property<int> Precision { get; }
        public Property<RoundingType> Rounding { get; }
        public Property<SignType> Sign { get; }
        public Property<TUnit> Unit { get; }
    }

    public class SettingsAmbientFormatted<TUnit, TFormat> : SettingsAmbientValue<TUnit>
    {
        internal SettingsAmbientFormatted(Database db, string name, int precision, TUnit unit, TFormat format) : base(db, name, precision, unit)
        {
            Format = new Property<TFormat>(db, name + ".Format", format);
        }
        public Property<TFormat> Format { get; }
    }

    public class SettingsAmbientStation : SettingsAmbientFormatted<LinearUnitType, StationFormatType>
    {
        internal SettingsAmbientStation(Database db) : base(db, "Station", 2, LinearUnitType.Meters, StationFormatType.Engineering)
        {
            StationDelimiterCharacter = new Property<StationDelimiterCharacterType>(db, "Station.StationDelimiterCharacter", StationDelimiterCharacterType.Plus);
            StationDelimiterPosition = new Property<StationDelimiterPositionType>(db, "Station.StationDelimiterPosition", StationDelimiterPositionType.OneThousand);
            MinimumDisplayWidth = new Property<int>(db, "Station.MinimumDisplayWidth", 3);
        }
        public Property<StationDelimiterCharacterType> StationDelimiterCharacter { get; }
        public Property<StationDelimiterPositionType> StationDelimiterPosition { get; }
        public Property<int> MinimumDisplayWidth { get; }
    }

    public class SettingsAmbientLatLong : SettingsAmbientFormatted<AngleUnitType, AngleFormatType>
    {
        internal SettingsAmbientLatLong(Database db) : base(db, "LatLong", 4, AngleUnitType.Degrees, AngleFormatType.DegreesMinutesSeconds)
        {
            Direction = new Property<LatLongDirectionType>(db, "LatLong.Direction", LatLongDirectionType.North_SouthEast);
            DropDecimalForWholeNumbers = new Property<DropDecimalWholeType>(db, "LatLong.DropDecimalForWholeNumbers", DropDecimalWholeType.No);
            DropLeadingZerosForDegrees = new Property<DropLeadingZeroType>(db, "LatLong.DropLeadingZerosForDegrees", DropLeadingZeroType.No);
        }
        public Property<LatLongDirectionType> Direction { get; }
        public Property<DropDecimalWholeType> DropDecimalForWholeNumbers { get; }
        public Property<DropLeadingZeroType> DropLeadingZerosForDegrees { get; }
    }

    public class SettingsAmbient
    {
        internal SettingsAmbient(Database db)
        {
            Angle = new SettingsAmbientFormatted<AngleUnitType, AngleFormatType>(db, "Angle", 4, AngleUnitType.Degrees, AngleFormatType.DegreesMinutesSeconds);
            Area = new SettingsAmbientValue<AreaUnitType>(db, "Area", 2, AreaUnitType.SquareMeters);
            Coordinate = new SettingsAmbientValue<LinearUnitType>(db, "Coordinate", 3, LinearUnitType.Meters);
            Dimension = new SettingsAmbientValue<LinearUnitType>(db, "Dimension", 3, LinearUnitType.Meters);
            Distance = new SettingsAmbientValue<LinearUnitType>(db, "Distance", 3, LinearUnitType.Meters);
            Elevation = new SettingsAmbientValue<LinearUnitType>(db, "Elevation", 3, LinearUnitType.Meters);
            Grade = new SettingsAmbientFormatted<LinearUnitType, GradeFormatType>(db, "Grade", 2, LinearUnitType.Meters, GradeFormatType.DecimalPercent);
            GradeSlope = new SettingsAmbientFormatted<LinearUnitType, GradeSlopeFormatType>(db, "GradeSlope", 2, LinearUnitType.Meters, GradeSlopeFormatType.DecimalPercent);
            LatLong = new SettingsAmbientLatLong(db);
            Slope = new SettingsAmbientFormatted<LinearUnitType, SlopeFormatType>(db, "Slope", 2, LinearUnitType.Meters, SlopeFormatType.RelativeRise_BaseToRun);
            Station = new SettingsAmbientStation(db);
            Unitless = new SettingsAmbientValue<LinearUnitType>(db, "Unitless", 3, LinearUnitType.Meters);
            Volume = new SettingsAmbientValue<VolumeUnitType>(db, "Volume", 2, VolumeUnitType.CubicMeters);
        }
        public SettingsAmbientFormatted<AngleUnitType, AngleFormatType> Angle { get; }
        public SettingsAmbientValue<AreaUnitType> Area { get; }
        public SettingsAmbientValue<LinearUnitType> Coordinate { get; }
        public SettingsAmbientValue<LinearUnitType> Dimension { get; }
        public SettingsAmbientValue<LinearUnitType> Distance { get; }
        public SettingsAmbientValue<LinearUnitType> Elevation { get; }
        public SettingsAmbientFormatted<LinearUnitType, GradeFormatType> Grade { get; }
        public SettingsAmbientFormatted<LinearUnitType, GradeSlopeFormatType> GradeSlope { get; }
        public SettingsAmbientLatLong LatLong { get; }
        public SettingsAmbientFormatted<LinearUnitType, SlopeFormatType> Slope { get; }
        public SettingsAmbientStation Station { get; }
        public SettingsAmbientValue<LinearUnitType> Unitless { get; }
        public SettingsAmbientValue<VolumeUnitType> Volume { get; }
    }

    public class SettingsUnitZone
    {
        readonly Property<DrawingUnitType> units;
        readonly Property<ImperialToMetricConversionType> imperialToMetric;
        internal SettingsUnitZone(Database db)
        {
            units = new Property<DrawingUnitType>(db, "DrawingUnits", DrawingUnitType.Meters);
            imperialToMetric = new Property<ImperialToMetricConversionType>(db, "UnitZone.ImperialToMetricConversion", ImperialToMetricConversionType.InternationalFoot);
        }
        public DrawingUnitType DrawingUnits => units.Value;
        public ImperialToMetricConversionType ImperialToMetricConversion => imperialToMetric.Value;
    }

    public class SettingsObjectLayer
    {
        readonly Property<string> layer;
        internal SettingsObjectLayer(Database db, SettingsObjectLayerType type) { layer = new Property<string>(db, "ObjectLayer." + type, "C-" + type.ToString().ToUpperInvariant()); }
        public string LayerName => layer.Value;
    }

    public class SettingsObjectLayers
    {
        readonly Database db;
        internal SettingsObjectLayers(Database db) { this.db = db; }
        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType type) => new SettingsObjectLayer(db, type);
    }

    public class SettingsAbbreviationGeneralText
    {
        readonly Property<string> right, left;
        internal SettingsAbbreviationGeneralText(Database db) { right = new Property<string>(db, "Abbreviations.Right", "R"); left = new Property<string>(db, "Abbreviations.Left", "L"); }
        public string Right => right.Value;
        public string Left => left.Value;
    }

    public class SettingsAbbreviation
    {
        internal SettingsAbbreviation(Database db) { GeneralText = new SettingsAbbreviationGeneralText(db); }
        public SettingsAbbreviationGeneralText GeneralText { get; }
    }

    public class SettingsDrawing
    {
        internal SettingsDrawing(Database db)
        {
            AbbreviationsSettings = new SettingsAbbreviation(db);
            AmbientSettings = new SettingsAmbient(db);
            UnitZoneSettings = new SettingsUnitZone(db);
            ObjectLayerSettings = new SettingsObjectLayers(db);
        }
        public SettingsAbbreviation AbbreviationsSettings { get; }
        public SettingsAmbient AmbientSettings { get; }
        public SettingsUnitZone UnitZoneSettings { get; }
        public SettingsObjectLayers ObjectLayerSettings { get; }
    }

    /// <summary>Settings of one command (only what the code reads).</summary>
    public abstract class SettingsForCommand
    {
        internal Database Db;
        internal virtual void Init(Database db) { Db = db; }
    }

    public class SettingsCmdCreateFeatureLines : SettingsForCommand
    {
        public class StyleSettings
        {
            internal StyleSettings(Database db) { FeatureLineStyle = new Property<string>(db, "CreateFeatureLines.FeatureLineStyle", "Standard"); }
            public Property<string> FeatureLineStyle { get; }
        }
        public StyleSettings Styles { get; private set; }
        internal override void Init(Database db) { base.Init(db); Styles = new StyleSettings(db); }
    }

    public class SettingsRoot
    {
        readonly Database db;
        internal SettingsRoot(Database db) { this.db = db; DrawingSettings = new SettingsDrawing(db); }
        public SettingsDrawing DrawingSettings { get; }
        public T GetSettings<T>() where T : SettingsForCommand, new()
        {
            var t = new T();
            t.Init(db);
            return t;
        }
    }
}
