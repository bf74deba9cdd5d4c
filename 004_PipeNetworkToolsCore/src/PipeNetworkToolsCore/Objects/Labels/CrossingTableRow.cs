/*
 * Builds one row of a pipe-crossing table by resolving named label properties and expression
 * functions against a single crossing label. The row is constructed around an IPipeCrossingLabel
 * and its column styles. PopulatePropertiesExpressions sets the property list and appends the
 * shared expressions. RegisterDefaultHandlers maps each property name to a lambda that reads the
 * crossing, its two pipes, the alignment or the surface. The lambdas read CrossingLabel only when
 * they are invoked, so each value reflects the model at that moment, and a row built with the
 * two-argument constructor is needed for them to have a label to read.
 */
using System.Collections.Generic;
using PipeNetworkToolsCore.Classes;
using TelleRex.Objects.Labels;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects.Labels;

public partial class CrossingTableRow : LabelBase, IPipeCrossingTableRow
{
    /// <summary>
    /// Column styles for the row; settable, unlike CrossingLabel, so they can be swapped after
    /// construction.
    /// </summary>
    public IList<ITableStyleColumn> ColumnStyles { get; set; }
    /// <summary>
    /// Get-only and assigned only by the two-argument constructor, so the crossing a row describes
    /// cannot change afterwards.
    /// </summary>
    public IPipeCrossingLabel CrossingLabel { get; }

    /// <summary>
    /// Computed on every read by calling GetFormattedData, so repeated reads re-run every resolver
    /// rather than returning a cached array.
    /// </summary>
    public string[] Output => GetFormattedData();

    /// <summary>
    /// Leaves CrossingLabel and ColumnStyles null.
    /// </summary>
    public CrossingTableRow() { }

    public CrossingTableRow(IPipeCrossingLabel crossingLabel, IList<ITableStyleColumn> columnStyles)
    {
        CrossingLabel = crossingLabel;
        ColumnStyles = columnStyles;
    }

    protected override void PopulatePropertiesExpressions()
    {
        // Replaces any existing property list with the shared crossing-label list.
        Properties = LabelStylePropertyLists.PipeCrossingLabelProperties;

        // Creates the list only when it is null, so existing entries are kept and the loop below
        // appends to them; a second call appends the whole collection again.
        Expressions ??= [];
        // Copies each expression from CysaVia.CysaVia.ExpressionsCollection into this row's own
        // list.
        foreach (IExpression expression in CysaVia.CysaVia.ExpressionsCollection)
        {
            Expressions.Add(expression);
        }
    }

    protected override void RegisterDefaultHandlers()
    {
        // Base handlers are registered first so that the indexer assignments below replace any
        // base entry that uses the same property name.
        base.RegisterDefaultHandlers();

        // Every resolver ignores its code argument and reads CrossingLabel when it is called.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.AlignmentName] =
            (code) => CrossingLabel.Alignment.Name.ToString();
        // StationOffsetAtPoint returns a pair, and station resolvers take Item1 while offset
        // resolvers take Item2, so each one computes the pair again.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.AlignmentStation] =
            (code) => CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation).Item1
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.AlignmentOffset] =
            (code) => CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation).Item2
                .ToString();
        // Side is chosen from the offset (Item2) at the crossing location.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.AlignmentSide] =
            (code) =>
                CrossingLabel.Alignment
                    .Side(CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation)
                        .Item2).ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.Counter] =
            (code) => CrossingLabel.CrossingNumber.ToString();
        // Diameter keys read InnerWidth, the same member as the width keys, so
        // HigherPipeInnerPipeDiameter and HigherPipeInnerPipeWidth return the same text.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeInnerPipeDiameter] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.InnerWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeInnerPipeHeight] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.InnerHeight.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeInnerPipeWidth] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.InnerWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeOuterPipeDiameter] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.OuterWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeOuterPipeHeight] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.OuterHeight.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeOuterPipeWidth] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.OuterWidth.ToString();
        // PartSizeName and Description are already strings and are returned without conversion.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipePartSizeName] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.PartSizeName;
        // All elevation resolvers sample the pipe at the crossing location; only the AlignMode
        // passed in differs between bottom, centerline, crown, invert and top.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeBottomElevation] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Bottom, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeCenterlineElevation] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Centerline, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeCrownElevation] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Crown, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeDescription] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe.Description;
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeInvertElevation] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Invert, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.HigherPipeTopElevation] =
            (code) => CrossingLabel.PipeCrossing.HigherPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Top, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        // The lower-pipe resolvers mirror the higher-pipe block member for member, with LowerPipe
        // in place of HigherPipe.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeInnerPipeDiameter] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.InnerWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeInnerPipeHeight] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.InnerHeight.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeInnerPipeWidth] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.InnerWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeOuterPipeDiameter] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.OuterWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeOuterPipeHeight] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.OuterHeight.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeOuterPipeWidth] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.OuterWidth.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipePartSizeName] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.PartSizeName;
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeBottomElevation] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Bottom, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeCenterlineElevation] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Centerline, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeCrownElevation] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Crown, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeDescription] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe.Description;
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeInvertElevation] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Invert, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.LowerPipeTopElevation] =
            (code) => CrossingLabel.PipeCrossing.LowerPipe
                .GetElevationAtPoint(Settings.Enums.AlignMode.Top, CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        // Reference-alignment keys resolve against the same CrossingLabel.Alignment as the plain
        // alignment keys, so both sets produce identical values.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.ReferenceAlignmentName] =
            (code) => CrossingLabel.Alignment.Name.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.ReferenceAlignmentOffset] =
            (code) => CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation).Item2
                .ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.ReferenceAlignmentSide] =
            (code) =>
                CrossingLabel.Alignment
                    .Side(CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation)
                        .Item2).ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.ReferenceAlignmentStation] =
            (code) => CrossingLabel.Alignment.StationOffsetAtPoint(CrossingLabel.PipeCrossing.CrossingLocation).Item1
                .ToString();
        // The crossing's own separation value is used as is, not derived from the elevations
        // above.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.SeparationDistance] =
            (code) => CrossingLabel.PipeCrossing.SeparationDistance.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.SurfaceName] =
            (code) => CrossingLabel.Surface.Name;
        // Surface elevation is sampled at the same crossing location used for the pipe elevations.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.SurfaceElevation] =
            (code) => CrossingLabel.Surface.ElevationAtLocation(CrossingLabel.PipeCrossing.CrossingLocation)
                .ToString();
        // Northing comes from the location's Y coordinate and Easting from X.
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.Northing] =
            (code) => CrossingLabel.PipeCrossing.CrossingLocation.Y.ToString();
        PropertyResolvers[MELMEVEX_PipeNetworkResources.Localization.PropertyNames.Easting] =
            (code) => CrossingLabel.PipeCrossing.CrossingLocation.X.ToString();

        // The key includes the opening parenthesis, so it matches the DRVSTN( call text. The
        // delegate turns the function argument into an equation-aware station string and parses it
        // with double.Parse, which uses the current culture and throws on text that is not a
        // number.
        ExpressionResolvers["DRVSTN("] = (expr, pos) =>
            EvaluateFunction(expr, pos,
                (action) => double.Parse(CrossingLabel.Alignment.GetStationStringWithEquations(action)));
        // This is a registration! We don't call the function, we pass it.
    }
}
