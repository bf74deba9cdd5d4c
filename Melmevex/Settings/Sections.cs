/*
 * Declares the settings sections: each is a SettingsBase with a fixed OrderId, and its property
 * initializers are the defaults. SettingsCollection writes a section as an element named after its
 * class, with one child per kept property ordered by metadata token. It reads a section back by
 * creating a fresh instance and overwriting only the properties whose elements are present and
 * parse. Renaming a class therefore drops that saved section on the next read. Renaming a property
 * leaves its value at the default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Settings.Enums;

namespace Settings
{
    // One section per command. Every public read/write property not marked XmlIgnore is kept in
    // the settings XML (see SettingsCollection). OrderId fixes the order of the sections.

    public class SettingsGlobals : SettingsBase
    {
        /// <summary>
        /// OrderId is get-only, so KeptProperties skips it and it is never written. The values 1 to
        /// 39 across these classes are all distinct, so CompareTo never ties sections of different
        /// classes.
        /// </summary>
        public override int OrderId => 1;
        /// <summary>
        /// An enum is written under the first name declared for its value and read
        /// case-insensitively under any of its names. So Invert, inside_obvert or ToInvert in the
        /// XML all give this value, and it is saved back as Invert.
        /// </summary>
        public AlignMode AlignPipesMode { get; set; } = AlignMode.Invert;
        public SlopeMode SlopeMode { get; set; } = SlopeMode.Percent;
        /// <summary>
        /// Ints are read through Convert.ChangeType in invariant culture, so text such as 2.5 or
        /// abc fails and the default 2 is kept.
        /// </summary>
        public int Precision { get; set; } = 2;
        public int LeadingZeros { get; set; } = 1;
        public bool PromptForSelectionMode { get; set; } = true;
        public SelectionMode PromptSelectionMode { get; set; } = SelectionMode.Network;
        public bool PromptForSelectionFiltering { get; set; } = true;
        public YesNo SelectionFiltering { get; set; } = YesNo.No;
        /// <summary>
        /// This property has no initializer, so a missing or unparsable element leaves the enum's
        /// zero value, Description.
        /// </summary>
        public PartDescriptionMode FilterPartDescriptionMode { get; set; }
        public bool UIDwgInit { get; set; }
        /// <summary>
        /// The trailing space survives the XML: strings are taken from InnerText untrimmed, while
        /// every other type is trimmed before parsing.
        /// </summary>
        public string AbbreviationCenterline { get; set; } = "CL ";
        public string AbbreviationCrown { get; set; } = "CR ";
        public string AbbreviationCrownWithWall { get; set; } = "TOP ";
        public string AbbreviationInvertWithWall { get; set; } = "BOT ";
    }

    public class SettingsPNTStartup : SettingsBase
    {
        public override int OrderId => 2;
        public bool ShowRibbon { get; set; } = true;
        public bool ShowCommandUpdates { get; set; } = true;
        /// <summary>
        /// A null string is written as an empty element and reads back as an empty string, not as
        /// null.
        /// </summary>
        public string RibbonSavedVersion { get; set; } = "";
        /// <summary>
        /// DateTime.MinValue is written in round-trip form as 0001-01-01T00:00:00.0000000. It is
        /// read back with RoundtripKind, so its Unspecified Kind is kept.
        /// </summary>
        public DateTime NewUpdatesFirstSeen { get; set; } = DateTime.MinValue;
    }

    /// <summary>Working copy of the selection keywords the selection helpers read and update.</summary>
    public class SettingsGeneral : SettingsBase
    {
        public override int OrderId => 3;
        /// <summary>
        /// Four other sections declare their own Keyword and FilterKey. Each pair is saved under
        /// its own section element, so the sections never share these values.
        /// </summary>
        public string Keyword { get; set; } = "";
        public string FilterKey { get; set; } = "";
    }

    public class SettingsAlignmentSelectionPrompts : SettingsBase
    {
        public override int OrderId => 4;
        /// <summary>
        /// Doubles go through XmlConvert, so 10.0 is written as 10 and 2.5 as 2.5 in any culture.
        /// </summary>
        public double OffsetLeft { get; set; } = 10.0;
        public double OffsetRight { get; set; } = 10.0;
        public double OffsetStart { get; set; } = 0.0;
        public double OffsetEnd { get; set; } = 0.0;
        public bool PipeLocateCoords { get; set; } = true;
        public bool PipeLocateCoordsInsideConstraints { get; set; }
        public bool PipeLocateCross { get; set; } = true;
        public bool LocateStructures { get; set; } = true;
        /// <summary>Chosen in the dialog for one selection; not kept.</summary>
        [XmlIgnore]
        public List<ObjectId> SelectedAlignmentIds { get; set; } = new List<ObjectId>();
        /// <summary>
        /// ReadSettings builds each section with Activator.CreateInstance, so after a read both id
        /// lists are the fresh empty lists from these initializers.
        /// </summary>
        [XmlIgnore]
        public List<ObjectId> SelectedNetworkIds { get; set; } = new List<ObjectId>();
    }

    public class SettingsPartSelectionHelper : SettingsBase
    {
        /// <summary>
        /// A section with no kept properties is written as an empty element and read back as a new
        /// instance with nothing set. Like every section, it needs the public parameterless
        /// constructor that Activator.CreateInstance calls.
        /// </summary>
        public override int OrderId => 5;
    }

    public class SettingsNetworkQuantityLbl : SettingsBase
    {
        public override int OrderId => 6;
        public string Keyword { get; set; } = "";
        public string FilterKey { get; set; } = "";
        /// <summary>"MText" or "Table".</summary>
        public string LabelOutputObject { get; set; } = "MText";
        public string LabelStyle { get; set; } = "Standard";
        public string LabelLayer { get; set; } = "0";
        public double LabelHeight { get; set; } = 2.5;
        public string TableStyle { get; set; } = "Standard";
        public string TableLayer { get; set; } = "0";
    }

    public class SettingsFeatureLineFromPipes : SettingsBase
    {
        public override int OrderId => 7;
        public AlignMode ElevationMode { get; set; } = AlignMode.Invert;
        public bool CreateAs3DPoly { get; set; }
        /// <summary>When true the drawing's feature line layer and style replace ObjectLayer and ObjectStyle.</summary>
        public bool UseCivilSettings { get; set; } = true;
        /// <summary>
        /// Layer and style names are saved as plain strings; nothing here checks them against the
        /// drawing.
        /// </summary>
        public string ObjectLayer { get; set; } = "0";
        public string ObjectStyle { get; set; } = "Standard";
        /// <summary>Empty: the feature lines get no site.</summary>
        public string ObjectSite { get; set; } = "";
    }

    public class SettingsCreateProfileOfPipes : SettingsBase
    {
        public override int OrderId => 8;
    }

    public class SettingsSwapMultipleNetworkParts : SettingsBase
    {
        public override int OrderId => 9;
    }

    public class SettingsMatchNetworkParts : SettingsBase
    {
        public override int OrderId => 10;
    }

    public class SettingsSplitPipeWithStructure : SettingsBase
    {
        public override int OrderId => 11;
    }

    public class SettingsRenameParts : SettingsBase
    {
        public override int OrderId => 12;
    }

    public class SettingsModifyPartDescriptions : SettingsBase
    {
        public override int OrderId => 13;
    }

    public class SettingsModifyPartReference : SettingsBase
    {
        public override int OrderId => 14;
    }

    public class SettingsModifyPartStylesRulesMats : SettingsBase
    {
        public override int OrderId => 15;
    }

    public class SettingsSwitchPipeStartEndCoords : SettingsBase
    {
        public override int OrderId => 16;
    }

    public class SettingsModifyPipeHydraulicProperties : SettingsBase
    {
        public override int OrderId => 17;
    }

    public class SettingsSetRimElevations : SettingsBase
    {
        public override int OrderId => 18;
    }

    public class SettingsSetPipeDepthFromRim : SettingsBase
    {
        public override int OrderId => 19;
    }

    public class SettingsAdjustConnectedPipesElev : SettingsBase
    {
        public override int OrderId => 20;
    }

    public class SettingsSetSumpDepths : SettingsBase
    {
        public override int OrderId => 21;
    }

    public class SettingsPipeSlopeSingleMultiple : SettingsBase
    {
        public override int OrderId => 22;
        /// <summary>When true SettingsGlobals.AlignPipesMode is used instead of ElevationMode.</summary>
        public bool AlignModeUseGlobals { get; set; } = true;
        /// <summary>
        /// This value is saved even while AlignModeUseGlobals is true, so turning the flag off
        /// brings back the last value stored here.
        /// </summary>
        public AlignMode ElevationMode { get; set; } = AlignMode.Invert;
        /// <summary>When true SettingsGlobals.SlopeMode is used instead of SlopeMode.</summary>
        public bool SlopeModeUseGlobals { get; set; } = true;
        public SlopeMode SlopeMode { get; set; } = SlopeMode.Percent;
        /// <summary>Last keyword chosen by the single-pipe and the multiple-pipe commands.</summary>
        public string Single_kWord { get; set; } = "";
        public string Multi_kWord { get; set; } = "";
        public bool NullJump { get; set; }
        public bool UseCatalog { get; set; }
        /// <summary>File of the slope catalog, relative to the catalog folder.</summary>
        public string SlopeCatalogName { get; set; } = "SlopeCatalog.xml";
    }

    public class SettingsAssignStructureDropValues : SettingsBase
    {
        public override int OrderId => 23;
        public string Keyword { get; set; } = "";
        public string FilterKey { get; set; } = "";
    }

    public class SettingsAssignStructureSkips : SettingsBase
    {
        public override int OrderId => 24;
        public string Keyword { get; set; } = "";
        public string FilterKey { get; set; } = "";
    }

    public class SettingsAssignPipeSlopeValues : SettingsBase
    {
        public override int OrderId => 25;
        public string Keyword { get; set; } = "";
        public string FilterKey { get; set; } = "";
        public bool SlopeModeUseGlobals { get; set; } = true;
        public SlopeMode SlopeMode { get; set; } = SlopeMode.Percent;
    }

    public class SettingsAdjustPipeElevationsToSurface : SettingsBase
    {
        public override int OrderId => 26;
    }

    public class SettingsRaiseLowerPipes : SettingsBase
    {
        public override int OrderId => 27;
    }

    public class SettingsDaylightPipeToSurface : SettingsBase
    {
        public override int OrderId => 28;
    }

    public class SettingsServiceConnections : SettingsBase
    {
        public override int OrderId => 29;
        /// <summary>
        /// This flag defaults to false here, whereas the same-named flag in
        /// SettingsPipeSlopeSingleMultiple defaults to true.
        /// </summary>
        public bool AlignModeUseGlobals { get; set; }
        /// <summary>
        /// atCenter shares Centerline's value, so this default is saved as Centerline, and any
        /// centreline name reads back to it.
        /// </summary>
        public AlignMode ElevationMode { get; set; } = AlignMode.atCenter;
        /// <summary>
        /// Percent is declared before its alias PercentRise, so this default is saved as Percent.
        /// </summary>
        public SlopeMode SlopeMode { get; set; } = SlopeMode.Percent;
        /// <summary>Decimal slope offered for a service pipe with none saved; NaN asks nothing.</summary>
        public double ServicePipeSlopeDefault { get; set; } = 0.02;
    }

    /// <summary>The services table. Column headers with {0} show the column's mode.</summary>
    public class SettingsServicesTable : SettingsBase
    {
        public override int OrderId => 30;
        public string TableHeading { get; set; } = "SERVICE CONNECTIONS";
        public string TableLayer { get; set; } = "0";
        public string TableStyle { get; set; } = "Standard";
        public bool AllCaps { get; set; }
        public bool ShowServicePipeName { get; set; } = true;
        /// <summary>
        /// The default column indexes 0 to 6 give each of the seven Show* columns of this table its
        /// own slot.
        /// </summary>
        public int ShowServicePipeNameColumnIndex { get; set; } = 0;
        public string ShowServicePipeColumnHeader { get; set; } = "Service Pipe";
        public bool ShowMainPipeName { get; set; } = true;
        public int ShowMainPipeNameColumnIndex { get; set; } = 1;
        public string ShowMainPipeColumnHeader { get; set; } = "Main Pipe";
        public bool ShowMainElevation { get; set; } = true;
        public int ShowMainPipeElevationColumnIndex { get; set; } = 2;
        public string ShowMainPipeElevationColumnHeader { get; set; } = "Main Elevation ({0})";
        /// <summary>
        /// The main and service elevation modes are separate properties, so the two elevation
        /// columns can use different references.
        /// </summary>
        public AlignMode MainPipeElevationMode { get; set; } = AlignMode.Centerline;
        public bool ShowServiceElevationAtMain { get; set; } = true;
        public int ShowServicePipeElevationColumnIndex { get; set; } = 3;
        public string ShowServicePipeElevationColumnHeader { get; set; } = "Service Elevation at Main ({0})";
        public AlignMode ServicePipeElevationMode { get; set; } = AlignMode.Centerline;
        public int ServicePipeElevationPrecision { get; set; } = 2;
        public bool ShowServiceAssignedSlope { get; set; } = true;
        public int ShowServiceAssignedSlopeColumnIndex { get; set; } = 4;
        public string ShowAssignedServiceSlopeColumnHeader { get; set; } = "Assigned Slope ({0})";
        public bool ShowServiceActualSlope { get; set; } = true;
        public int ShowServiceActualSlopeColumnIndex { get; set; } = 5;
        public string ShowActualServiceSlopeColumnHeader { get; set; } = "Actual Slope ({0})";
        public SlopeMode SlopeMode { get; set; } = SlopeMode.Percent;
        public int SlopePrecision { get; set; } = 2;
        public bool ShowConnectionAdjustment { get; set; } = true;
        public int ShowElevationAdjustmentColumnIndex { get; set; } = 6;
        public string ShowElevationAdjustmentColumnHeader { get; set; } = "Elevation Adjustment";
    }

    public class SettingsCrossingPipeLabel : SettingsBase
    {
        public override int OrderId => 31;
        public string LabelStyleName { get; set; } = "Standard";
        public string LabelProfileStyleName { get; set; } = "Standard";
        public string ConflictStyleName { get; set; } = "Standard";
        public string ProximityStyleName { get; set; } = "Standard";
        public bool AttemptConvertToStyle { get; set; }
        public string CrossingTitle { get; set; } = "";
        public bool CountCrossings { get; set; } = true;
        public bool AddUncountedCrossings { get; set; }
        /// <summary>
        /// Text such as 1.5, or a number beyond int's range, throws inside TryParse and leaves the
        /// default 1.
        /// </summary>
        public int LabelCounter { get; set; } = 1;
        public int NextLabelNumber { get; set; } = 1;
        public int NextRenumberLabelNumber { get; set; } = 1;
        public string CountPrefix { get; set; } = "X-";
        public string CountSuffix { get; set; } = "";
        /// <summary>
        /// This is a nullable int: null is written as an empty element, and an empty or
        /// whitespace-only element reads back as null rather than 1.
        /// </summary>
        public int? CounterLeadingZero { get; set; } = 1;
        /// <summary>
        /// ToInvert and ToCrown are aliases, so these defaults are saved as Invert and Crown. By
        /// the enum's grouping, they put the high pipe at its inside bottom and the low pipe at its
        /// inside top.
        /// </summary>
        public AlignMode HighPipe { get; set; } = AlignMode.ToInvert;
        public AlignMode LowPipe { get; set; } = AlignMode.ToCrown;
        public string AbbreviationCenterline { get; set; } = "CL ";
        public string AbbreviationCrown { get; set; } = "CR ";
        public string AbbreviationCrownWithWall { get; set; } = "TOP ";
        public string AbbreviationInvert { get; set; } = "INV ";
        public string AbbreviationInvertWithWall { get; set; } = "BOT ";
        public bool UsePartSizeName { get; set; }
        public string DescriptionSuffix { get; set; } = "";
        public int Precision { get; set; } = 2;
        public int LeadingZeros { get; set; } = 1;
        /// <summary>Unset means upper case.</summary>
        public bool? AllCaps { get; set; } = true;
        public bool IncludeSeparation { get; set; } = true;
        public string SeparationPrefix { get; set; } = "SEP.";
        /// <summary>
        /// An empty element gives null here. Other text is lower-cased before XmlConvert.ToBoolean,
        /// so True or FALSE also parse.
        /// </summary>
        public bool? LabelSeparationInFeet { get; set; } = false;
        public bool ShowUnitsSeparation { get; set; }
        public bool ShowUnitsHighLowElev { get; set; }
        public bool ConflictLabel { get; set; } = true;
        public string ConflictText { get; set; } = "CONFLICT";
        public bool ConflictChangeStyle { get; set; }
        public bool ProximityChangeStyle { get; set; }
        public double ProximityCheckDistance { get; set; } = 0.3;
        public bool LabelAlignmentStation { get; set; }
        public bool LabelAlignmentOffset { get; set; }
        public bool LabelAlignmentSide { get; set; }
        public bool LabelSurfaceElevation { get; set; }
    }

    /// <summary>The crossing table. Show* with a column index and header per column.</summary>
    public class SettingsCrossingPipeTable : SettingsBase
    {
        public override int OrderId => 32;
        public string TableHeading { get; set; } = "PIPE CROSSINGS";
        public string TableLayer { get; set; } = "0";
        public string TableStyle { get; set; } = "Standard";
        /// <summary>
        /// Several toggles in this section are nullable where the label section's are not; each
        /// stores null as an empty element.
        /// </summary>
        public bool? AllCaps { get; set; } = true;
        /// <summary>When true the label settings' elevation modes and formats are used.</summary>
        public bool? UseCrossingPipeLabelSettings { get; set; } = true;
        public bool ShowNonCrossingLabelsInTable { get; set; }
        public int Precision { get; set; } = 2;
        /// <summary>
        /// HigherPipe and LowerPipe carry the same defaults as the label section's HighPipe and
        /// LowPipe but are saved separately under these names.
        /// </summary>
        public AlignMode HigherPipe { get; set; } = AlignMode.ToInvert;
        public AlignMode LowerPipe { get; set; } = AlignMode.ToCrown;
        public string AbbreviationCenterline { get; set; } = "CL ";
        public string AbbreviationCrown { get; set; } = "CR ";
        public string AbbreviationCrownWithWall { get; set; } = "TOP ";
        public string AbbreviationInvert { get; set; } = "INV ";
        public string AbbreviationInvertWithWall { get; set; } = "BOT ";
        /// <summary>
        /// Elements are looked up by property name case-sensitively, so changing the casing of
        /// UsePartSizename would leave its saved value unread.
        /// </summary>
        public bool? UsePartSizename { get; set; } = false;
        public bool? UseDescription { get; set; } = true;
        public bool ShowSeparationInFeet { get; set; }
        public bool? ShowCounter { get; set; } = true;
        public int ShowCounterColumnIndex { get; set; } = 0;
        public string ShowCounterColumnHeader { get; set; } = "Crossing";
        public bool? ShowAlignment { get; set; } = true;
        public int ShowAlignmentColumnIndex { get; set; } = 1;
        public string ShowAlignmentColumnHeader { get; set; } = "Station";
        public bool? ShowOffset { get; set; } = true;
        public int ShowOffsetColumnIndex { get; set; } = 2;
        public string ShowOffsetColumnHeader { get; set; } = "Offset";
        public bool? ShowSurface { get; set; } = true;
        public int ShowSurfaceColumnIndex { get; set; } = 3;
        public string ShowSurfaceColumnHeader { get; set; } = "Surface";
        /// <summary>
        /// The higher and lower pipe columns have only an index and a header, with no Show* flag
        /// like the other columns here.
        /// </summary>
        public int ShowHighPipeColumnIndex { get; set; } = 4;
        public string HigherPipeColumnHeader { get; set; } = "Higher Pipe";
        public int ShowLowPipeColumnIndex { get; set; } = 5;
        public string LowerPipeColumnHeader { get; set; } = "Lower Pipe";
        public bool? ShowSeparation { get; set; } = true;
        public int ShowSeparationColumnIndex { get; set; } = 6;
        public string ShowSeparationColumnHeader { get; set; } = "Separation";
        /// <summary>Texts shown for a label that is not drawn, when ShowNonCrossingLabelsInTable is set.</summary>
        public string OverrideAlignmentInTableText { get; set; } = "-";
        public string OverrideAlignmentOffsetInTableText { get; set; } = "-";
        public string OverrideSurfaceInTableText { get; set; } = "-";
        public string OverrideSeparationInTableText { get; set; } = "-";
        public string OverrideHigherPipeInTableText { get; set; } = "-";
        public string OverrideLowerPipeInTableText { get; set; } = "-";
    }

    public class SettingsPipeLabel : SettingsBase
    {
        public override int OrderId => 33;
    }

    public class SettingsLabelProfileViewParts : SettingsBase
    {
        public override int OrderId => 34;
    }

    public class SettingsDrawPartsInPView : SettingsBase
    {
        public override int OrderId => 35;
    }

    public class SettingsMergeNetworks : SettingsBase
    {
        public override int OrderId => 36;
    }

    public class SettingsSplitMergeParts : SettingsBase
    {
        public override int OrderId => 37;
    }

    public class SettingsExcavationSurfaceFromPipes : SettingsBase
    {
        public override int OrderId => 38;
    }

    public class SettingsFindReplaceNameDesc : SettingsBase
    {
        /// <summary>
        /// ReadSettings finds each section class as Settings plus the element name in this
        /// assembly, so a section class must stay in this namespace to be read back.
        /// </summary>
        public override int OrderId => 39;
    }
}
