/*
 * Wraps one Civil 3D surface style, held only by its ObjectId, and exposes visibility flags and
 * layer ids for each surface component in plan and model views. Each property maps to a pair of
 * SurfaceDisplayStyleType and ObjectDisplayView and passes it to GetDisplayStyle, SetDisplayStyle
 * or SetDisplayStyleLayerName. Those helpers open the style by id inside a transaction on the
 * active database and pick the plan, model or section display style. Nothing is cached, so every
 * read or write reopens the style and sees it as stored at that moment. Some properties share one
 * underlying display style, so writing one changes what another reads.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects.Styles;

/// <summary>
/// Surface Display Styles interface class.
/// </summary>
public class SurfaceDisplayStyles : ISurfaceDisplayStyle
{
    #region "Properties"

    /// <summary>
    /// The only state in the class: the id of the surface style that every member reopens.
    /// ObjectId.Null means no style is held, and each property checks for it before touching the
    /// database. A constructor sets it, and no other member in this class assigns it afterwards.
    /// </summary>
    private ObjectId _styleId = ObjectId.Null;

    #region "Styles"

    /// <inheritdoc />
    public bool? BoundaryPlanVisibility
    {
        // Starts from null, so a wrapper without a style reads as null rather than false.
        // Otherwise it returns the Visible flag of the boundary's plan display style fetched by
        // GetDisplayStyle.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // value.Value is only read when a style id is held, so a null assignment throws
        // InvalidOperationException only in that case. With no style id, the value is ignored and
        // nothing is opened.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? BoundaryModelVisibility
    {
        // Same read path as BoundaryPlanVisibility, but ObjectDisplayView.Model makes
        // GetDisplayStyle call GetDisplayStyleModel instead of the plan lookup.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Writes only the boundary's model entry. The plan entry is a separate flag and keeps its
        // value.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? TrianglePlanVisibility
    {
        // Reads the Triangles plan entry. GetDisplayStyle starts its own transaction, so each
        // property read is one separate open of the style.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // A non-null bool is required once a style is held, because value.Value is read before
        // SetDisplayStyle opens the style for write.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? TriangleModelVisibility
    {
        // Triangles in the model view. This reads a different display style object from
        // TrianglePlanVisibility, so the two can differ.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? PointPlanVisibility
    {
        // Reads the Points plan entry. No other property in this class maps to this pair, so it is
        // the only reader of that flag.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? PointModelVisibility
    {
        // Points in the model view, read through GetDisplayStyleModel with
        // SurfaceDisplayStyleType.Points.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? ContourMinorPlanVisibility
    {
        // Reads only the minor contour flag. AnalysisContoursPlanVisibility reads this same entry
        // together with the major one.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Writing here also changes what AnalysisContoursPlanVisibility reports, because that
        // property ORs this flag with the major contour flag. Example: with major false, setting
        // this to true makes that property read true.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? ContourMinorModelVisibility
    {
        // Minor contours in the model view. AnalysisContoursModelVisibility reads this entry
        // alongside the major one.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? ContourMajorPlanVisibility
    {
        // Reads only the major contour plan flag, the other half of what
        // AnalysisContoursPlanVisibility combines.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Changes the major contour plan entry alone. The minor entry is untouched, so
        // AnalysisContoursPlanVisibility can still read true through it.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? ContourMajorModelVisibility
    {
        // Major contours in the model view, shared with AnalysisContoursModelVisibility.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? UserContourPlanVisibility
    {
        // Shares the UserContours plan entry with AnalysisUserContoursPlanVisibility, so both
        // getters return the same value.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Unlike AnalysisUserContoursPlanVisibility, this setter changes only the Visible flag.
        // The contour style's UseColorScheme is left as it was.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? UserContourModelVisibility
    {
        // Reads the UserContours model entry, the same one AnalysisUserContoursModelVisibility
        // reads.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Changes visibility only. The color scheme switch written by the Analysis variant is not
        // touched here.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisWatershedPlanVisibility
    {
        // Maps to SurfaceDisplayStyleType.Watersheds in plan. No other property here uses this
        // pair.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Watersheds, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Watersheds, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisWatershedModelVisibility
    {
        // Watersheds in the model view, a separate entry from the plan one.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Watersheds, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Watersheds, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisSlopeArrowsPlanVisibility
    {
        // Maps to SurfaceDisplayStyleType.Slopes, the same plan entry as
        // AnalysisSlopesPlanVisibility, so the two properties share one flag.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Setting false here makes AnalysisSlopesPlanVisibility read false as well, since both
        // target the Slopes plan entry.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisSlopeArrowsModelVisibility
    {
        // Slopes in the model view, shared with AnalysisSlopesModelVisibility.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Writes the same Slopes model flag that AnalysisSlopesModelVisibility writes, so the last
        // assignment through either property wins.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisElevationsPlanVisibility
    {
        // Reads the Elevations plan entry.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Elevations, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Elevations, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisElevationsModelVisibility
    {
        // Elevations in the model view, read independently of the plan entry.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Elevations, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Elevations, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisDirectionPlanVisibility
    {
        // Reads the Directions plan entry.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Directions, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Directions, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisDirectionModelVisibility
    {
        // Directions in the model view.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Directions, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Directions, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisContoursPlanVisibility
    {
        // Combines the major and minor contour flags with a non-short-circuit OR. Major false and
        // minor true gives true; only both false gives false. Each GetDisplayStyle call opens the
        // style in its own transaction.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle1 = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan);
                var displayStyle2 = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan);
                // Both display styles are fetched first, then their Visible flags are combined
                // into the nullable result.
                retVal = displayStyle1.Visible | displayStyle2.Visible;
            }
            return retVal;
        }
        // Writes the same value to both the major and minor plan entries through two
        // SetDisplayStyle calls. After setting false, both are hidden and the getter reads false.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                // Major is written first and minor second, each in a separate transaction opened
                // by SetDisplayStyle.
                SetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan, value.Value);
                SetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisContoursModelVisibility
    {
        // Model-view counterpart of the plan getter: true when the major or the minor model
        // contour entry is visible.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle1 = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model);
                var displayStyle2 = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model);
                retVal = displayStyle1.Visible | displayStyle2.Visible;
            }
            return retVal;
        }
        // Sets major and minor model entries together, so the getter afterwards returns exactly
        // the assigned value.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model, value.Value);
                SetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisSlopesPlanVisibility
    {
        // Same lookup as AnalysisSlopeArrowsPlanVisibility: both resolve to the Slopes plan entry.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Equivalent to assigning AnalysisSlopeArrowsPlanVisibility. The same SetDisplayStyle call
        // with the same type and view is made.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Plan, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisSlopesModelVisibility
    {
        // Same Slopes model entry as AnalysisSlopeArrowsModelVisibility.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.Slopes, ObjectDisplayView.Model, value.Value);
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisUserContoursPlanVisibility
    {
        // Reads the same UserContours plan flag as UserContourPlanVisibility. The color scheme
        // setting that the setter writes is not part of the result.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        // Sets visibility first and then, in a second transaction, switches on the contour style's
        // color scheme.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan, value.Value);

                // Runs on every assignment, including false. Hiding user contours through this
                // property still leaves UseColorScheme switched on.
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    // The pattern match yields nothing when the id does not open as a
                    // SurfaceStyle, and then the color scheme is not changed.
                    if ((tr.GetObject(_styleId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        // ContourStyle belongs to the surface style as a whole, not to a view. The
                        // plan and model setters therefore write the same flag.
                        surfaceStyle.ContourStyle.UseColorScheme = true;
                    }
                });
            }
        }
    }
    /// <inheritdoc />
    public bool? AnalysisUserContoursModelVisibility
    {
        // Same UserContours model entry as UserContourModelVisibility.
        get
        {
            var retVal = (bool?)null;
            if (_styleId != ObjectId.Null)
            {
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model);
                retVal = displayStyle.Visible;
            }
            return retVal;
        }
        set
        {
            if (_styleId != ObjectId.Null)
            {
                // Same two-step write as the plan setter: first the model Visible flag, then
                // UseColorScheme on the shared ContourStyle.
                SetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model, value.Value);

                // Opens the style ForWrite because UseColorScheme is changed on the style's own
                // contour settings.
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        surfaceStyle.ContourStyle.UseColorScheme = true;
                    }
                });
            }
        }
    }
    #endregion "Styles"

    #region "Layers"
    /// <inheritdoc />
    public object BoundaryPlanLayerId
    {
        // Returns a boxed ObjectId. That is ObjectId.Null when no style id is held or the id does
        // not open as a SurfaceStyle. Otherwise it is the id of the layer named by the boundary
        // plan display style.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                // The outer transaction opens the style only to reach its Database for the layer
                // lookup. GetDisplayStyle starts a further transaction of its own inside this one.
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Plan);
                        // The display style stores its layer by name. AutoCAD.Layers.LayerId turns
                        // that name into an id within the style's own database.
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // value must be a boxed ObjectId, because the unboxing cast throws for null or any other
        // type. The id is turned into a layer name, since the display style keeps its layer by
        // name.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object BoundaryModelLayerId
    {
        // Same lookup as the plan getter, but for the boundary's model display style. The result
        // stays ObjectId.Null if nothing matched.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Converts the id to a layer name and writes it to the boundary model entry. The plan
        // entry's layer is unaffected.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Boundary, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object TrianglePlanLayerId
    {
        // Resolves the layer named by the triangles plan display style to an id in the style's
        // database.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Plan);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Writes only the triangles plan layer. TriangleModelLayerId is a separate entry.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object TriangleModelLayerId
    {
        // Reads the triangles model layer by name and returns its id, or ObjectId.Null when no
        // style is held.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // When a style is held, the layer name is written twice. SetDisplayStyleLayerName writes
        // it first, then the block below writes it again through a separately fetched display
        // style.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }

            // This block is outside the style-id check, so it runs even when no style is held. It
            // only touches the display style when value and the display style are not null.
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // GetDisplayStyle opens its own transaction, nested inside the one begun just
                // above.
                var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Triangles, ObjectDisplayView.Model);
                if (value != null && displayStyle != null)
                {
                    // Converts the id to a name again rather than reusing the earlier result. The
                    // cast needs value to be a boxed ObjectId.
                    displayStyle.Layer = AutoCAD.Layers.LayerName((ObjectId)value);
                }
            });
        }
    }
    /// <inheritdoc />
    public object PointPlanLayerId
    {
        // Points plan layer: the named layer is looked up as an id in the database the style
        // belongs to.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Plan);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // The unboxing cast runs only after the style id check, so with no style held any value is
        // ignored.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Points, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object PointModelLayerId
    {
        // Points model layer, read the same way as the plan one through its own pair of nested
        // transactions.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.Points, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Writes the points model layer name through SetDisplayStyleLayerName, which opens the
        // style ForWrite.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.Points, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object ContourMinorPlanLayerId
    {
        // Minor contour plan layer, looked up by name in the style's database.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Sets only the minor contour plan layer. The major contour entry keeps its own layer.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object ContourMinorModelLayerId
    {
        // Minor contour model layer, resolved from its stored name.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Writes the minor contour model layer name converted from the given id.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.MinorContour, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object ContourMajorModelLayerId
    {
        // Major contour model layer: the name is read from the model display style, then resolved
        // to an id.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Writes the major contour model layer. It is independent of ContourMajorPlanLayerId,
        // which uses the plan entry.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object ContourMajorPlanLayerId
    {
        // Major contour plan layer, resolved the same way as the model one.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Converts the id to a name and stores it on the major contour plan entry.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.MajorContour, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object UserContourPlanLayerId
    {
        // User contours plan layer, read from the UserContours plan entry shared with both user
        // contour visibility properties.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Changes only the layer. Visibility and the color scheme set by
        // AnalysisUserContoursPlanVisibility are left unchanged.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Plan, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    /// <inheritdoc />
    public object UserContourModelLayerId
    {
        // User contours model layer, looked up by name in the style's database.
        get
        {
            var retVal = ObjectId.Null;
            if (_styleId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                    {
                        var displayStyle = GetDisplayStyle(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model);
                        retVal = AutoCAD.Layers.LayerId(displayStyle.Layer, surfaceStyle.Database);
                    }
                });
            }
            
            return retVal;
        }
        // Writes the user contour model layer name. The id must be a boxed ObjectId for the cast
        // to succeed.
        set
        {
            if (_styleId != ObjectId.Null)
            {
                SetDisplayStyleLayerName(SurfaceDisplayStyleType.UserContours, ObjectDisplayView.Model, AutoCAD.Layers.LayerName((ObjectId)value));
            }
        }
    }
    #endregion "Layers"
    #endregion "Properties"

    #region "Methods"

    /// <summary>
    /// Get Display style settings.
    /// </summary>
    /// <param name="displayStyleType"></param>
    /// <param name="objectDisplayView"></param>
    /// <returns>Display Style Setting.</returns>
    private DisplayStyle? GetDisplayStyle(SurfaceDisplayStyleType displayStyleType, ObjectDisplayView objectDisplayView)
    {
        // Chooses the accessor by view. Plan and Model pass displayStyleType through, while
        // Section calls GetDisplayStyleSection, which takes no type, so every type yields the same
        // section display style. A view outside those three, a null style id, or an id that does
        // not open as a SurfaceStyle leaves the result null.
        DisplayStyle? retVal = null;
        if (_styleId != ObjectId.Null)
        {
            // Opens the style ForRead, since this path only fetches. The two write helpers below
            // open ForWrite.
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                if ((tr.GetObject(_styleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                {
                    if (objectDisplayView == ObjectDisplayView.Plan)
                    {
                        retVal = surfaceStyle.GetDisplayStylePlan(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Model)
                    {
                        retVal = surfaceStyle.GetDisplayStyleModel(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Section)
                    {
                        // displayStyleType plays no part in this branch. Passing Boundary or
                        // Points with the Section view returns the same object.
                        retVal = surfaceStyle.GetDisplayStyleSection();
                    }
                }
            });
        }
        // retVal is assigned inside the lambda and returned after the transaction helper returns.
        // Callers therefore use the display style object outside the transaction that fetched it.
        return retVal;

    }

    /// <summary>
    /// Set Display style settings.
    /// </summary>
    /// <param name="displayStyleType"></param>
    /// <param name="objectDisplayView"></param>
    /// <param name="setValue"></param>
    private void SetDisplayStyle(SurfaceDisplayStyleType displayStyleType, ObjectDisplayView objectDisplayView, bool setValue)
    {
        // Same view dispatch as GetDisplayStyle, but the style is opened ForWrite, so the change
        // to Visible is made through a writable object.
        DisplayStyle? dStyle = null;
        if (_styleId != ObjectId.Null)
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // The pattern match skips the lookup when the id opens as something other than a
                // SurfaceStyle, and dStyle then stays null.
                if ((tr.GetObject(_styleId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                {
                    if (objectDisplayView == ObjectDisplayView.Plan)
                    {
                        dStyle = surfaceStyle.GetDisplayStylePlan(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Model)
                    {
                        dStyle = surfaceStyle.GetDisplayStyleModel(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Section)
                    {
                        dStyle = surfaceStyle.GetDisplayStyleSection();
                    }
                }

                // The ! only silences the nullable warning. The assignment needs the id to open as
                // a SurfaceStyle and the view to be Plan, Model or Section; otherwise dStyle is
                // still null here.
                dStyle!.Visible = setValue;
            });
        }
    }

    /// <summary>
    /// Set Display style layer name.
    /// </summary>
    /// <param name="displayStyleType"></param>
    /// <param name="objectDisplayView"></param>
    /// <param name="layerName"></param>
    private void SetDisplayStyleLayerName(SurfaceDisplayStyleType displayStyleType, ObjectDisplayView objectDisplayView, string layerName)
    {
        // Mirrors SetDisplayStyle but writes a layer name instead of visibility. The name comes
        // already converted from an id by the layer property setters.
        DisplayStyle? retVal = null;
        if (_styleId != ObjectId.Null)
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // Opened ForWrite because the fetched display style's Layer is changed inside this
                // transaction.
                if ((tr.GetObject(_styleId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle) is {} surfaceStyle)
                {
                    if (objectDisplayView == ObjectDisplayView.Plan)
                    {
                        retVal = surfaceStyle.GetDisplayStylePlan(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Model)
                    {
                        retVal = surfaceStyle.GetDisplayStyleModel(displayStyleType);
                    }
                    else if (objectDisplayView == ObjectDisplayView.Section)
                    {
                        retVal = surfaceStyle.GetDisplayStyleSection();
                    }
                }

                // The name is assigned as given. This method does not check that a layer of that
                // name exists, and it has the same non-null precondition on the fetched display
                // style as SetDisplayStyle.
                retVal!.Layer = layerName;
            });
        }
    }
    #endregion "Methods"

    #region "Constructors"
    /// <summary>
    /// Create a SurfaceDisplayStyle object with a given Civil 3D Surface Style.
    /// </summary>
    /// <param name="civilSurfaceStyle">Civil 3D Surface Style object.</param>
    public SurfaceDisplayStyles(Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle civilSurfaceStyle)
    {
        // Keeps only the Id and does not retain the passed object. Later reads and writes reopen
        // the style through a transaction on the active database.
        _styleId = civilSurfaceStyle.Id;
    }

    /// <summary>
    /// Create a SurfaceDisplayStyle object with a given Civil 3D Surface ObjectId.
    /// </summary>
    /// <param name="styleId">Civil 3D Style ObjectId.</param>
    public SurfaceDisplayStyles(ObjectId styleId)
    {
        // Accepts ObjectId.Null, which makes visibility reads give null, layer reads give
        // ObjectId.Null, and writes do nothing. No check is made here that the id refers to a
        // surface style; that only shows when a member opens it.
        _styleId = styleId;
    }
    #endregion "Constructors"
}
