/*
 * Wraps a Civil 3D surface behind the ISurface interface, exposing its style, type, statistics,
 * labels and editing operations. Nearly every property getter opens the surface by ObjectId inside
 * a committing transaction on ParentDrawing and reads one value from the general, TIN, terrain or
 * grid property sets. It returns a fixed fallback (0, an infinity, NaN or null) when the Id is
 * null, the object is not of the needed kind or the read throws. The constructors resolve the
 * ObjectId, call SetType and cache a SurfaceStyle and a SurfaceAnalysis; CreateSurface makes a new
 * TIN, grid or volume surface first. The editing methods work through the active database and
 * rebuild the surface after each change; contours and paste act only when the cached type is TIN.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using static PipeNetworkToolsCore.Classes.Civil3D.Settings;
using PipeNetworkToolsCore.Objects.Labels;
using PipeNetworkToolsCore.Objects.Styles;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects;

/// <summary>
/// Apart from ObjectId, this class keeps only the three cached fields below. Everything else is
/// read live from the drawing on each access, so every property read opens a fresh transaction and
/// repeated reads cost repeated opens.
/// </summary>
public class Surface : MelmevexCivilEntity, ISurface
{
    #region Private Fields
    /// <summary>
    /// Set by SetType from the concrete Civil 3D class of the opened surface, or directly by
    /// CreateSurface from its argument. Area2D, Area3D, AddContours, PasteSurface and
    /// TriangleAtPoint branch on it, so a Surface built with the parameterless constructor keeps
    /// the enum's default value.
    /// </summary>
    private SurfaceType type;
    /// <summary>
    /// Cached style, filled by the constructors and by the Style setter. The getter returns it as
    /// is whenever it is present, so a style changed in the drawing by other means is not seen
    /// through this wrapper.
    /// </summary>
    private ISurfaceStyle _surfStyle;
    /// <summary>
    /// Built once from the opened surface in the constructors and in CreateSurface; it stays null
    /// if the Id was null or did not open as a Civil 3D surface.
    /// </summary>
    private ISurfaceAnalysis _surfAnalysis;
    #endregion

    #region Public Properties
    /// <summary>
    /// The getter prefers the cache. When the cache is empty and an Id exists, it reads StyleId
    /// inside a transaction and wraps it in a new SurfaceStyle without storing it, so each such
    /// call builds a fresh wrapper. It returns null when there is neither a cache nor an Id, or
    /// when the Id does not open as a Civil 3D surface.
    /// </summary>
    public ISurfaceStyle Style
    {
        get
        {
            ISurfaceStyle retVal = null;

            if (_surfStyle is not null)
            {
                retVal = _surfStyle;
            }
            else if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        retVal = new SurfaceStyle(surface.StyleId);
                    }
                });
            }

            return retVal;
        }
        set
        {
            // Writes are applied only for the drawing that is currently active and a non-null Id.
            // In any other case the setter returns silently and the cache is left unchanged.
            if (ParentDrawing.Equals(AutoCAD.Active.Drawing) && ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        // The value must be the concrete SurfaceStyle class. Any other
                        // ISurfaceStyle implementation throws an InvalidCastException here. The
                        // cached _surfStyle is updated to match.
                        surface.StyleId = ((SurfaceStyle)value).ObjectId;
                        _surfStyle = value;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Reflects the cached type field, not a live read of the drawing.
    /// </summary>
    public SurfaceType Type => type;

    /// <summary>
    /// Reads AutoRebuild on each access and returns false when the object does not open as a Civil
    /// 3D surface.
    /// </summary>
    public bool RebuildAutomatic
    {
        get
        {
            bool retVal = false;

            AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
            {
                if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                {
                    // This is a live value, so it can change between calls without anything in
                    // this class changing.
                    retVal = surface.AutoRebuild;
                }
            });
            
            return retVal;
        }
        set
        {
            // Like the Style setter, the change is applied only when ParentDrawing is the active
            // drawing; otherwise the value is dropped.
            if (ParentDrawing.Equals(AutoCAD.Active.Drawing))
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        surface.AutoRebuild = value;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Classifies the object by where it comes from. A data reference maps to Xref, an object whose
    /// parent is the active drawing maps to DataShortcut, and anything else maps to
    /// ExternalDrawing. The IsDataReference test runs first, so it wins even when the parent
    /// drawing is also the active one.
    /// </summary>
    public override ReferenceType ReferenceType
    {
        get
        {
            if (IsDataReference)
            {
                return ReferenceType.Xref;
            }
            else if (ParentDrawing.Equals(AutoCAD.Active.Drawing))
            {
                return ReferenceType.DataShortcut;
            }
            else
            {
                return ReferenceType.ExternalDrawing;
            }
        }
    }

    /// <summary>
    /// Combines two sources: the label groups Civil 3D reports for this surface, and, when the
    /// surface sits in an external reference, a scan of contour label group entities in the active
    /// document whose FeatureId equals this surface's Id. A null Id skips both passes and yields an
    /// empty list.
    /// </summary>
    public List<ISurfaceContourLabelGroup> ContourLabelGroups
    {
        get
        {
            List<ISurfaceContourLabelGroup> retVal = new List<ISurfaceContourLabelGroup>();

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    // The first pass runs inside a transaction on ParentDrawing. Its wrappers use
                    // the single-argument constructor, with no back reference to this Surface.
                    ObjectIdCollection groupIds = Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup.GetAvailableLabelGroupIds(ObjectId);
                    foreach (ObjectId id in groupIds)
                    {
                        retVal.Add(new Labels.SurfaceContourLabelGroup(id));
                    }
                });

                // The XRef scan goes through the active document's editor, not ParentDrawing. It
                // finds label groups in the drawing the user is working in that point at the
                // referenced surface.
                if (IsInXRef)
                {
                    TypedValue[] filterList = new TypedValue[1];
                    // DXF group code 0 filters by entity type name, so SelectAll returns only
                    // entities of this class.
                    filterList.SetValue(new TypedValue(0, "AECC_SURFACE_CONTOUR_LABEL_GROUP"), 0);

                    SelectionFilter selFilter = new SelectionFilter(filterList);
                    SelectionSet selSet = AutoCAD.Active.Editor.SelectAll(selFilter).Value;
                    // SelectAll gives a null Value when the selection fails or matches nothing.
                    // The null-conditional then falls back to an empty array and the loop does
                    // nothing.
                    ObjectId[] idArray = selSet?.GetObjectIds() ?? new ObjectId[0];

                    foreach (ObjectId id in idArray)
                    {
                        var labelGroup = AutoCAD.GetDBObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;

                        // Only groups attached to this surface are kept; groups that belong to
                        // other surfaces are ignored.
                        if (labelGroup.FeatureId == ObjectId)
                        {
                            // Wrappers made in this pass receive this Surface as a second
                            // argument, unlike those from the first pass.
                            ISurfaceContourLabelGroup objsLabelGroup = new Labels.SurfaceContourLabelGroup(id, this);

                            // List.Contains uses the wrapper's Equals. A group already added by
                            // the first pass is skipped only if that equality treats the two
                            // wrappers as equal.
                            if (!retVal.Contains(objsLabelGroup))
                            {
                                retVal.Add(objsLabelGroup);
                            }
                        }
                    }
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Uses the same two-pass scheme as ContourLabelGroups, with two differences. The first lookup
    /// runs without a transaction helper. The XRef scan is not nested under the null-Id check, so
    /// it still runs when the Id is null, and then only labels whose FeatureId is also null match.
    /// </summary>
    public List<ISurfaceElevationLabel> ElevationLabels
    {
        get
        {
            List<ISurfaceElevationLabel> retVal = new List<ISurfaceElevationLabel>();

            if (ObjectId != ObjectId.Null)
            {
                ObjectIdCollection labelIds = Autodesk.Civil.DatabaseServices.SurfaceElevationLabel.GetAvailableSurfaceElevationLabelIds(ObjectId);

                foreach (ObjectId id in labelIds)
                {
                    retVal.Add(new Labels.SurfaceElevationLabel(id));
                }
            }

            if (IsInXRef)
            {
                TypedValue[] filterList = new TypedValue[1];
                // Group code 0 restricts the selection to elevation label entities by type name.
                filterList.SetValue(new TypedValue(0, "AECC_SURFACE_ELEVATION_LABEL"), 0);

                SelectionFilter selFilter = new SelectionFilter(filterList);
                SelectionSet selSet = AutoCAD.Active.Editor.SelectAll(selFilter).Value;
                ObjectId[] idArray = selSet?.GetObjectIds() ?? new ObjectId[0];

                foreach (ObjectId id in idArray)
                {
                    var label = AutoCAD.GetDBObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceElevationLabel;

                    if (label.FeatureId == ObjectId)
                    {
                        // XRef-scan wrappers carry a reference to this Surface, as in the contour
                        // group scan.
                        ISurfaceElevationLabel objlabel = new Labels.SurfaceElevationLabel(id, this);

                        if (!retVal.Contains(objlabel))
                        {
                            retVal.Add(objlabel);
                        }
                    }
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Mirrors ElevationLabels for slope labels: the same first-pass lookup, followed by an
    /// active-document scan filtered on FeatureId when the surface is in an XRef.
    /// </summary>
    public List<ISurfaceSlopeLabel> SlopeLabels
    {
        get
        {
            List<ISurfaceSlopeLabel> retVal = new List<ISurfaceSlopeLabel>();

            if (ObjectId != ObjectId.Null)
            {
                ObjectIdCollection labelIds = Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel.GetAvailableSurfaceSlopeLabelIds(ObjectId);

                foreach (ObjectId id in labelIds)
                {
                    retVal.Add(new Labels.SurfaceSlopeLabel(id));
                }
            }

            if (IsInXRef)
            {
                TypedValue[] filterList = new TypedValue[1];
                // Group code 0 limits SelectAll to slope label entities.
                filterList.SetValue(new TypedValue(0, "AECC_SURFACE_SLOPE_LABEL"), 0);

                SelectionFilter selFilter = new SelectionFilter(filterList);
                SelectionSet selSet = AutoCAD.Active.Editor.SelectAll(selFilter).Value;
                ObjectId[] idArray = selSet?.GetObjectIds() ?? new ObjectId[0];

                foreach (ObjectId id in idArray)
                {
                    var label = AutoCAD.GetDBObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel;

                    if (label.FeatureId == ObjectId)
                    {
                        ISurfaceSlopeLabel objlabel = new Labels.SurfaceSlopeLabel(id, this);

                        if (!retVal.Contains(objlabel))
                        {
                            retVal.Add(objlabel);
                        }
                    }
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Rounds the reported minimum to the number of decimal places given by the ambient elevation
    /// precision. For example, with a precision of 2, a minimum of 101.23678 is returned as 101.24.
    /// Negative infinity is returned when the Id is null, the object is not a surface or the read
    /// throws; no real elevation equals that value.
    /// </summary>
    public double MinElevation
    {
        get
        {
            double retVal = double.NegativeInfinity;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            // The precision lookup sits inside the same try, so an exception from
                            // the settings is swallowed as well and the sentinel stays.
                            retVal = Math.Round(surface.GetGeneralProperties().MinimumElevation, DrawingSettings.AmbientSettings.ElevationPrecision());
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Counterpart of MinElevation, rounded the same way but defaulting to positive infinity. An
    /// unreadable surface therefore reports the widest possible range, from negative to positive
    /// infinity.
    /// </summary>
    public double MaxElevation
    {
        get
        {
            double retVal = double.PositiveInfinity;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = Math.Round(surface.GetGeneralProperties().MaximumElevation, DrawingSettings.AmbientSettings.ElevationPrecision());
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// RevisionNumber and NumberOfPoints both fall back to 0, so a failed read cannot be told apart
    /// from a surface with no revisions or no points.
    /// </summary>
    public int RevisionNumber
    {
        get
        {
            int retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().RevisionNumber;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Point count from the general properties; 0 when unavailable.
    /// </summary>
    public int NumberOfPoints
    {
        get
        {
            int retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().NumberOfPoints;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// The four extent getters return unrounded coordinates and fall back to 0, which can also be a
    /// genuine coordinate.
    /// </summary>
    public double MinXCoordinate
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().MinimumCoordinateX;
                        }
                        catch (Exception)
                        { }
                    }
                });
            }

            return retVal;
        }
    }

    public double MaxXCoordinate
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().MaximumCoordinateX;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MinYCoordinate
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().MinimumCoordinateY;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MaxYCoordinate
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().MaximumCoordinateY;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Unlike MinElevation and MaxElevation, the mean is neither rounded nor given a sentinel; a
    /// failed read returns 0.
    /// </summary>
    public double MeanElevation
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        try
                        {
                            retVal = surface.GetGeneralProperties().MeanElevation;
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// The four triangle statistics apply only to TIN surfaces. For any other surface kind, a null
    /// Id or a failed read they return 0.
    /// </summary>
    public int NumberOfTriangles
    {
        get
        {
            int retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        // The pattern match narrows to TinSurface; surfaces of other kinds skip
                        // the read entirely.
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (surface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTinProperties().NumberOfTriangles;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MaxTriangleArea
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (surface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTinProperties().MaximumTriangleArea;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MinTriangleArea
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (surface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTinProperties().MinimumTriangleArea;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MaxTriangleLength
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (surface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTinProperties().MaximumTriangleLength;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    public double MinTriangleLength
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (surface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTinProperties().MinimumTriangleLength;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Sums plan-view triangle areas by walking every triangle of the TIN instead of asking Civil
    /// 3D for an area. A triangle contributes only when at least one vertex has Z at or below zero.
    /// For example, vertices at Z 3.2, 1.0 and -0.4 are counted, while 3.2, 1.0 and 0.5 are not. A
    /// non-TIN type returns 0.
    /// </summary>
    public double Area2D
    {
        get
        {
            double area2d = 0;

            // Is this surface a TIN?
            if (type == SurfaceType.TIN)
            {
                // This getter opens the object through the active database and the Abort variant
                // of the transaction helper rather than ParentDrawing, so it reflects the active
                // drawing.
                AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                    {
                        if (tinSurface is not null)
                        {
                            try
                            {
                                foreach (TinSurfaceTriangle tinSurfaceTriangle in tinSurface.Triangles)
                                {
                                    // The single | evaluates all three comparisons but gives the
                                    // same true or false result as ||.
                                    if (tinSurfaceTriangle.Vertex1.Location.Z <= 0 | tinSurfaceTriangle.Vertex2.Location.Z <= 0 | tinSurfaceTriangle.Vertex3.Location.Z <= 0)
                                    {
                                        // Each vertex is reduced to its X and Y, so the triangle
                                        // is measured in plan.
                                        Point2d tViewPt1 = new Point2d(tinSurfaceTriangle.Vertex1.Location.X, tinSurfaceTriangle.Vertex1.Location.Y);
                                        Point2d tViewPt2 = new Point2d(tinSurfaceTriangle.Vertex2.Location.X, tinSurfaceTriangle.Vertex2.Location.Y);
                                        Point2d tViewPt3 = new Point2d(tinSurfaceTriangle.Vertex3.Location.X, tinSurfaceTriangle.Vertex3.Location.Y);

                                        // The running total lives outside the try. If a triangle
                                        // throws partway through the walk, the catch keeps the
                                        // partial sum built so far.
                                        area2d = area2d + PipeNetworkTools.GenMath.AreaOfTriangle(tViewPt1, tViewPt2, tViewPt3);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore
                            }
                        }
                    }
                });
            }

            return area2d;
        }
    }
    /// <summary>
    /// Uses the same triangle walk and vertex filter as Area2D, but keeps Z so each triangle is
    /// measured with its elevations. A non-TIN type returns 0.
    /// </summary>
    public double Area3D
    {
        get
        {
            double area3d = 0;

            // Is this surface a TIN?
            if (type == SurfaceType.TIN)
            {
                AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, (tr) =>
                {
                    // The third argument lets GetObject open the surface even if it is erased,
                    // which Area2D does not allow.
                    if (tr.GetObject(ObjectId, OpenMode.ForRead, true) is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                    {
                        if (tinSurface is not null)
                        {
                            try
                            {
                                foreach (TinSurfaceTriangle tinSurfaceTriangle in tinSurface.Triangles)
                                {
                                    if (tinSurfaceTriangle.Vertex1.Location.Z <= 0 | tinSurfaceTriangle.Vertex2.Location.Z <= 0 | tinSurfaceTriangle.Vertex3.Location.Z <= 0)
                                    {
                                        Point3d tViewPt1 = new Point3d(tinSurfaceTriangle.Vertex1.Location.X, tinSurfaceTriangle.Vertex1.Location.Y, tinSurfaceTriangle.Vertex1.Location.Z);
                                        Point3d tViewPt2 = new Point3d(tinSurfaceTriangle.Vertex2.Location.X, tinSurfaceTriangle.Vertex2.Location.Y, tinSurfaceTriangle.Vertex2.Location.Z);
                                        Point3d tViewPt3 = new Point3d(tinSurfaceTriangle.Vertex3.Location.X, tinSurfaceTriangle.Vertex3.Location.Y, tinSurfaceTriangle.Vertex3.Location.Z);

                                        // As in Area2D, a failure mid-walk leaves the partial
                                        // total in place.
                                        area3d = area3d + PipeNetworkTools.GenMath.AreaOfTriangle(tViewPt1, tViewPt2, tViewPt3);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore
                            }
                        }
                    }
                });
            }

            return area3d;
        }
    }

    /// <summary>
    /// Reads the 2D area that Civil 3D computes from the TIN terrain properties, unlike Area2D,
    /// which sums triangles itself under a Z filter. This is the only getter here that also
    /// requires ParentDrawing to be non-null before opening the transaction.
    /// </summary>
    public double SurfaceArea2D
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null && ParentDrawing is not null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (tinSurface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTerrainProperties().SurfaceArea2D;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// 3D counterpart of SurfaceArea2D, without the ParentDrawing null check; non-TIN surfaces
    /// return 0.
    /// </summary>
    public double SurfaceArea3D
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (tinSurface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTerrainProperties().SurfaceArea3D;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// The three grade getters read the terrain properties of TIN surfaces only and return 0
    /// otherwise. The value is passed through without rounding or conversion.
    /// </summary>
    public double MinGradeSlope
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (tinSurface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTerrainProperties().MinimumGradeOrSlope;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Largest grade or slope from the terrain properties; 0 for non-TIN surfaces or a failed read.
    /// </summary>
    public double MaxGradeSlope
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (tinSurface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTerrainProperties().MaximumGradeOrSlope;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Mean grade or slope; it shares the 0 fallback, which is also a valid value for a flat
    /// surface.
    /// </summary>
    public double MeanGradeSlope
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.TinSurface tinSurface)
                        {
                            if (tinSurface is not null)
                            {
                                try
                                {
                                    retVal = tinSurface.GetTerrainProperties().MeanGradeOrSlope;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// The grid getters apply only when the opened object is a GridSurface; for other kinds they
    /// return 0. Because 0 is also a valid orientation, this value alone does not separate a
    /// non-grid surface from an unrotated grid.
    /// </summary>
    public double Orientation
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.GridSurface gridSurface)
                        {
                            if (gridSurface is not null)
                            {
                                try
                                {
                                    retVal = gridSurface.GetGridProperties().Orientation;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Grid spacing along X as stored in the grid properties; 0 means a non-grid surface or a
    /// failed read.
    /// </summary>
    public double GridSpacingX
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.GridSurface gridSurface)
                        {
                            if (gridSurface is not null)
                            {
                                try
                                {
                                    retVal = gridSurface.GetGridProperties().SpacingX;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Grid spacing along Y, with the same 0 fallback as GridSpacingX.
    /// </summary>
    public double GridSpacingY
    {
        get
        {
            double retVal = 0;

            if (ObjectId != ObjectId.Null)
            {
                AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                    {
                        if (surface is Autodesk.Civil.DatabaseServices.GridSurface gridSurface)
                        {
                            if (gridSurface is not null)
                            {
                                try
                                {
                                    retVal = gridSurface.GetGridProperties().SpacingY;
                                }
                                catch (Exception)
                                {
                                    // Ignore
                                }
                            }
                        }
                    }
                });
            }

            return retVal;
        }
    }

    /// <summary>
    /// Returns the analysis wrapper built at construction; it is not rebuilt if the surface changes
    /// later.
    /// </summary>
    public ISurfaceAnalysis SurfaceAnalysis => _surfAnalysis;
    #endregion

    #region Constructors
    /// <summary>
    /// Leaves type and both caches at their defaults, and nothing is read from the drawing.
    /// </summary>
    public Surface()
    {
    }

    /// <summary>
    /// Assigns ObjectId after the base constructor. Only if the Id opens as a Civil 3D surface in
    /// the active database does it determine the type and cache the style and analysis.
    /// </summary>
    public Surface(ObjectId surfaceId) : base(surfaceId)
    {
        ObjectId = surfaceId;

        if (!surfaceId.IsNull)
        {
            if (AutoCAD.GetDBObject(surfaceId, OpenMode.ForRead, AutoCAD.Active.Database) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                // SetType runs before the caches are built and opens the surface again, through
                // ParentDrawing rather than the active database.
                SetType();
                _surfStyle = new SurfaceStyle(surface.StyleId);
                _surfAnalysis = new SurfaceAnalysis(surface);
            }
        }
    }

    /// <summary>
    /// Takes an already opened Civil 3D surface. Its ObjectId is copied, and the style and analysis
    /// are built straight from that object without reopening it. A surface not yet added to a
    /// database has a null Id, so in that case nothing is cached and type keeps its default.
    /// </summary>
    public Surface(Autodesk.Civil.DatabaseServices.Surface surface) : base(surface)
    {
        if (surface.ObjectId != ObjectId.Null)
        {
            ObjectId = surface.ObjectId;

            if (!ObjectId.IsNull)
            {
                SetType();
                _surfStyle = new SurfaceStyle(surface.StyleId);
                _surfAnalysis = new SurfaceAnalysis(surface);
            }
        }
    }

    /// <summary>
    /// Resolves a handle to an Id, using the active database when none is given. False is passed
    /// for the create flag, so no new Id is made for an unknown handle. The follow-up open uses the
    /// active database regardless of which database resolved the handle.
    /// </summary>
    public Surface(Handle handle, Database database = null) : base(handle, database)
    {
        if (database is null)
        {
            database = AutoCAD.Active.Database;
        }

        ObjectId = database.GetObjectId(false, handle, 0);

        if (!ObjectId.IsNull)
        {
            if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead, AutoCAD.Active.Database) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                SetType();
                _surfStyle = new SurfaceStyle(surface.StyleId);
                _surfAnalysis = new SurfaceAnalysis(surface);
            }
        }
    }

    /// <summary>
    /// Creates a new surface in the drawing instead of wrapping an existing one, and hands all the
    /// work to CreateSurface.
    /// </summary>
    public Surface(string newSurfaceName, SurfaceType newSurfaceType, Database database = null, ObjectId? baseSurfaceId = null, ObjectId? comparisonSurfaceId = null, double gridX = 5, double gridY = 5, double gridOrientation = 0)
    {
        CreateSurface(newSurfaceName, newSurfaceType, database, baseSurfaceId, comparisonSurfaceId, gridX, gridY, gridOrientation);
    }

    /// <summary>
    /// Creates the surface that matches newSurfaceType and stores its Id, setting type straight
    /// from the argument without calling SetType. TIN and grid surfaces go into the given or active
    /// database. Volume surfaces take base and comparison Ids, and both nullables must hold values,
    /// because .Value on an empty one throws InvalidOperationException before the IsNull test.
    /// Spacing and orientation default to 5, 5 and 0 and are used only by the grid kinds.
    /// </summary>
    protected void CreateSurface(string newSurfaceName, SurfaceType newSurfaceType, Database database = null, ObjectId? baseSurfaceId = null, ObjectId? comparisonSurfaceId = null, double gridX = 5, double gridY = 5, double gridOrientation = 0)
    {
        if (database is null)
        {
            database = AutoCAD.Active.Database;
        }

        type = newSurfaceType;

        // Need to create surface objects
        if (newSurfaceType == SurfaceType.TIN)
        {
            // Create returns the new object's Id, which becomes this wrapper's ObjectId.
            ObjectId = TinSurface.Create(database, newSurfaceName);
        }
        else if (newSurfaceType == SurfaceType.Grid)
        {
            double gridspacingX = gridX;
            double gridspacingY = gridY;
            double gridOrient = gridOrientation;

            ObjectId = GridSurface.Create(database, newSurfaceName, gridspacingX, gridspacingY, gridOrient);
        }
        else if (newSurfaceType == SurfaceType.TinVolume && !baseSurfaceId.Value.IsNull && !comparisonSurfaceId.Value.IsNull)
        {
            // No database argument is passed on this path, so the database parameter has no effect
            // for TIN volume surfaces.
            ObjectId = TinVolumeSurface.Create(newSurfaceName, baseSurfaceId.Value, comparisonSurfaceId.Value);
        }
        else if (newSurfaceType == SurfaceType.GridVolume && !baseSurfaceId.Value.IsNull && !comparisonSurfaceId.Value.IsNull)
        {
            double gridspacingX = gridX;
            double gridspacingY = gridY;
            double gridOrient = gridOrientation;

            // Grid volume surfaces use both surface Ids plus the spacing and orientation values;
            // the database parameter is not used here either.
            ObjectId = GridVolumeSurface.Create(newSurfaceName, baseSurfaceId.Value, comparisonSurfaceId.Value, gridspacingX, gridspacingY, gridOrient);
        }

        // If no branch matched, ObjectId keeps whatever value it had. The caches are filled only
        // when that Id opens as a surface in the active database.
        if (!ObjectId.IsNull)
        {
            if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead, AutoCAD.Active.Database) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                _surfStyle = new SurfaceStyle(surface.StyleId);
                _surfAnalysis = new SurfaceAnalysis(surface);
            }
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Adds polylines as contour data to a TIN surface and rebuilds it so the data takes effect;
    /// for any other cached type the call does nothing. midOrdinate, maxDistance, weedDistance and
    /// weedAngle go to the contour definition unchanged, with defaults of 0.1, 10, 5 and 4.
    /// </summary>
    public void AddContours(List<IPolyline> contours, double midOrdinate = 0.1, double maxDistance = 10, double weedDistance = 5, double weedAngle = 4)
    {
        if (type == SurfaceType.TIN)
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
            {
                if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite, AutoCAD.Active.Database) is TinSurface tinSurface)
                {
                    ObjectIdCollection objIds = new ObjectIdCollection();

                    // The foreach casts each IPolyline element to Polyline. Every element must be
                    // that class, or an InvalidCastException is thrown before any contour is
                    // added.
                    foreach (Polyline contour in contours)
                    {
                        objIds.Add(contour.ObjectId);
                    }

                    tinSurface.ContoursDefinition.AddContours(objIds, midOrdinate, maxDistance, weedDistance, weedAngle);

                    // Rebuild follows the definition change so the triangulation includes the new
                    // contours. An empty list still reaches AddContours and Rebuild.
                    tinSurface.Rebuild();
                }
            });
        }
    }

    /// <summary>
    /// Adds one polyline as a boundary of the given type to any surface kind, then rebuilds. A null
    /// boundary leaves the surface untouched, though the transaction is still opened.
    /// </summary>
    public void AddBoundary(IPolyline boundary, SurfaceBoundaryType boundaryType, double midOrdinate = 0.1)
    {
        AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
        {
            if (boundary is not null)
            {
                if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite, AutoCAD.Active.Database) is Autodesk.Civil.DatabaseServices.Surface surface)
                {
                    ObjectIdCollection objIds = new ObjectIdCollection();
                    // The boundary must be the Polyline class; the cast throws for any other
                    // IPolyline.
                    objIds.Add(((Polyline)boundary).ObjectId);

                    // The final true is Civil 3D's non-destructive breakline flag, passed the same
                    // way here and in AddBoundaries.
                    surface.BoundariesDefinition.AddBoundaries(objIds, midOrdinate, boundaryType, true);

                    surface.Rebuild();
                }
            }
        });
    }

    /// <summary>
    /// List form of AddBoundary: all polylines are collected and added in one call, followed by a
    /// single rebuild. The list must be non-null and each item must be a Polyline, since neither is
    /// checked before the foreach cast.
    /// </summary>
    public void AddBoundaries(List<IPolyline> boundaries, SurfaceBoundaryType boundaryType, double midOrdinate = 0.1)
    {
        AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
        {
            if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite, AutoCAD.Active.Database) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                ObjectIdCollection objIds = new ObjectIdCollection();

                foreach (Polyline boundary in boundaries)
                {
                    objIds.Add(boundary.ObjectId);
                }

                surface.BoundariesDefinition.AddBoundaries(objIds, midOrdinate, boundaryType, true);

                surface.Rebuild();
            }
        });
    }

    /// <summary>
    /// Pastes another surface into this one, but only when this surface is a TIN. The argument must
    /// be this Surface class, because its ObjectId is reached through a direct cast.
    /// </summary>
    public void PasteSurface(ISurface surface)
    {
        if (type == SurfaceType.TIN)
        {
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
            {
                if (AutoCAD.GetDBObject(ObjectId, OpenMode.ForWrite, AutoCAD.Active.Database) is TinSurface tinSurface)
                {
                    Surface srcSurface = (Surface)surface;
                    tinSurface.PasteSurface(srcSurface.ObjectId);

                    // Rebuild follows so the pasted data is applied to the triangulation.
                    tinSurface.Rebuild();
                }
            });
        }
    }

    /// <summary>
    /// Maps the exact runtime class of the opened surface to SurfaceType. It uses GetType equality
    /// rather than is, so each class matches only its own branch even where one Civil 3D surface
    /// class derives from another. A class that matches none of the four leaves type unchanged.
    /// </summary>
    private void SetType()
    {
        if (!ObjectId.IsNull)
        {
            AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
            {
                if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
                {
                    if (surface.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinSurface))
                    {
                        type = SurfaceType.TIN;
                    }

                    if (surface.GetType() == typeof(Autodesk.Civil.DatabaseServices.GridSurface))
                    {
                        type = SurfaceType.Grid;
                    }

                    if (surface.GetType() == typeof(Autodesk.Civil.DatabaseServices.TinVolumeSurface))
                    {
                        type = SurfaceType.TinVolume;
                    }

                    if (surface.GetType() == typeof(Autodesk.Civil.DatabaseServices.GridVolumeSurface))
                    {
                        type = SurfaceType.GridVolume;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Tests whether the point's XY falls on the surface by probing it. The direction lookup throws
    /// for a location it cannot evaluate, so any exception gives false and a normal return gives
    /// true. The returned value is discarded, and the point's Z is ignored.
    /// </summary>
    public bool PointIsOnSurface(IPoint point)
    {
        bool retVal = false;

        AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
        {
            if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                try
                {
                    double z = surface.FindDirectionAtXY(point.X, point.Y);
                    retVal = true;
                }
                catch (Exception)
                {
                    retVal = false;
                }
            }
        });

        return retVal;
    }

    /// <summary>
    /// Returns the surface elevation at the point's XY, or NaN when the surface cannot be opened or
    /// the lookup throws, as for a location outside the surface. Test the result with double.IsNaN,
    /// because NaN never equals itself.
    /// </summary>
    public double ElevationAtLocation(IPoint point)
    {
        double retVal = double.NaN;

        AutoCAD.UsingTransactionCommit(ParentDrawing, (tr) =>
        {
            if (tr.GetObject(ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Surface surface)
            {
                try
                {
                    retVal = surface.FindElevationAtXY(point.X, point.Y);
                }
                catch (Exception)
                { }
            }
        });

        return retVal;
    }

    /// <summary>
    /// Returns a triangle wrapper only for TIN surfaces with a non-null Id, and null otherwise. The
    /// object is fetched through GetDBObject in the active database, not ParentDrawing.
    /// </summary>
    public ISurfaceTriangle TriangleAtPoint(IPoint point)
    {
        ISurfaceTriangle retVal = null;

        if (ObjectId != ObjectId.Null && Type == SurfaceType.TIN)
        {
            Autodesk.Civil.DatabaseServices.TinSurface tinSurface = AutoCAD.GetDBObject(ObjectId, OpenMode.ForRead, AutoCAD.Active.Database) as TinSurface;

            // Exceptions from the triangle lookup are not caught here, unlike in
            // ElevationAtLocation, so they reach the caller.
            TinSurfaceTriangle tinTriangle = tinSurface.FindTriangleAtXY(point.X, point.Y);

            retVal = new SurfaceTriangle(tinTriangle);
        }

        return retVal;
    }
    #endregion
}
