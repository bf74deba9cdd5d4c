using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using MELMEVEX_Resources.Interfaces.Labels;

using AcadSurf = Autodesk.Civil.DatabaseServices.Surface;

namespace PipeNetworkToolsCore.Objects
{
    public class VolumeSurface : Surface, IVolumeSurface
    {
        #region "Fields"
        private SurfaceType _type;
        private ISurfaceStyle _surfStyle;
        private ISurface _baseSurface;
        private ISurface _comparisonSurface;
        private ISurfaceAnalysis _surfAnalysis;
        private double _cut;
        private double _fill;
        #endregion

        #region "Properties"
        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>
        /// The name of the object.
        /// </value>
        public string Name
        {
            get
            {
                string retVal = "";

                if (this.ObjectId != ObjectId.Null)
                {
                    // The transaction is aborted after reading, so nothing is written back. A
                    // missing id yields an empty string.
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.Name;
                        }
                    });
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(this.ParentDrawing, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is AcadSurf surf)
                        {
                            surf.Name = value;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Gets or sets the description of the object.
        /// </summary>
        /// <value>
        /// The description of the object.
        /// </value>
        public string Description
        {
            get
            {
                string retVal = "";

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.Description;
                        }
                    });
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(this.ParentDrawing, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is AcadSurf surf)
                        {
                            surf.Description = value;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Gets or sets the style of the Surface.
        /// </summary>
        /// <value>
        /// The ISurfaceStyle object.
        /// </value>
        public ISurfaceStyle Style
        {
            get
            {
                // The style is created lazily on first read and then cached. A value assigned
                // through the setter is returned as-is and is not written to the drawing.
                if (this._surfStyle == null && this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            this._surfStyle = new Styles.SurfaceStyle(surf.StyleId);
                        }
                    });
                }

                return this._surfStyle;
            }
            set
            {
                this._surfStyle = value;
            }
        }
        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>
        /// The type of the object.
        /// </value>
        public SurfaceType Type
        {
            get { return this._type; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether surface will automatically be rebuilt after modification.
        /// </summary>
        /// <value>
        ///   <c>true</c> if surface will automatically be rebuilt after modification; otherwise, <c>false</c>.
        /// </value>
        public bool RebuildAutomatic
        {
            get
            {
                bool retVal = false;

                // Unlike the other getters, this one reads through ParentDrawing with a committing
                // transaction rather than the active database. It needs a valid ObjectId, since
                // there is no null-id guard here.
                Classes.AutoCAD.UsingTransactionCommit(this.ParentDrawing, tr =>
                {
                    if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                    {
                        retVal = surf.AutoRebuild;
                    }
                });

                return retVal;
            }
            set
            {
                // The write is applied only when the owning drawing is the active one. Otherwise
                // the assignment is silently ignored.
                if (this.ParentDrawing.Equals(Classes.AutoCAD.Active.Drawing))
                {
                    Classes.AutoCAD.UsingTransactionCommit(this.ParentDrawing, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is AcadSurf surf)
                        {
                            surf.AutoRebuild = value;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Gets or sets the Base Surface for VolumeSurface where cut and fill volumes are based.
        /// Or the ISurface for SumVolumeSurface.
        /// </summary>
        /// <value>
        /// The base ISurface.
        /// </value>
        public ISurface BaseSurface
        {
            get { return this._baseSurface; }
            set { this._baseSurface = value; }
        }
        /// <summary>
        /// Gets or sets the Comparison Surface.
        /// </summary>
        /// <value>
        /// The Comparison ISurface.
        /// </value>
        public ISurface ComparisonSurface
        {
            get { return this._comparisonSurface; }
            set { this._comparisonSurface = value; }
        }
        /// <summary>
        /// Gets the contour label groups.
        /// </summary>
        /// <value>
        /// The Surface contour label groups.
        /// </value>
        public List<ISurfaceContourLabelGroup> ContourLabelGroups
        {
            get
            {
                List<ISurfaceContourLabelGroup> retVal = new List<ISurfaceContourLabelGroup>();

                // Label group ids are resolved from this surface's id on every access, so each
                // call builds fresh wrapper objects.
                Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                {
                    foreach (ObjectId conLabGrp in SurfaceContourLabelGroup.GetAvailableLabelGroupIds(this.ObjectId))
                    {
                        retVal.Add(new Labels.SurfaceContourLabelGroup(conLabGrp));
                    }
                });

                return retVal;
            }
        }
        /// <summary>
        /// Gets the elevation labels.
        /// </summary>
        /// <value>
        /// The Surface elevation labels.
        /// </value>
        public List<ISurfaceElevationLabel> ElevationLabels
        {
            get
            {
                List<ISurfaceElevationLabel> retVal = new List<ISurfaceElevationLabel>();

                // These labels are read without an enclosing transaction, unlike the contour label
                // groups.
                foreach (ObjectId elevLab in SurfaceElevationLabel.GetAvailableSurfaceElevationLabelIds(this.ObjectId))
                {
                    retVal.Add(new Labels.SurfaceElevationLabel(elevLab));
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the slope labels.
        /// </summary>
        /// <value>
        /// The Surface slope labels.
        /// </value>
        public List<ISurfaceSlopeLabel> SlopeLabels
        {
            get
            {
                List<ISurfaceSlopeLabel> retVal = new List<ISurfaceSlopeLabel>();

                foreach (ObjectId slopeLab in SurfaceSlopeLabel.GetAvailableSurfaceSlopeLabelIds(this.ObjectId))
                {
                    retVal.Add(new Labels.SurfaceSlopeLabel(slopeLab));
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets or sets a value representing the CutFactor (default = 1.0).
        /// </summary>
        /// <value>
        /// The CutFactor.
        /// </value>
        public double CutFactor
        {
            get { return this._cut; }
            set { this._cut = value; }
        }
        /// <summary>
        /// Gets or sets a value representing the FillFactor (default = 1.0).
        /// </summary>
        /// <value>
        /// The FillFactor.
        /// </value>
        public double FillFactor
        {
            get { return this._fill; }
            set { this._fill = value; }
        }
        /// <summary>
        /// Gets a value representing the volume of earth that needs to 
        /// be removed or cut from the comparison surface to make it match the base surface.
        /// This value is adjusted based on the CutFactor.
        /// </summary>
        /// <value>
        /// The adjusted cut volume.
        /// </value>
        public double CutVolumeAdj
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            // The exact type match selects the grid or TIN volume API. Any other
                            // surface type leaves the result at 0, which cannot be told apart from
                            // a real zero volume.
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().AdjustedCutVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().AdjustedCutVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets a value representing the volume of earth that needs to 
        /// be added or filled to the comparison surface to make it match the base surface.
        /// This value is adjusted based on the FillFactor.
        /// </summary>
        /// <value>
        /// The adjusted fill volume.
        /// </value>
        public double FillVolumeAdj
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            // Same dispatch as CutVolumeAdj. A surface that is neither grid nor
                            // TIN volume reports 0.
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().AdjustedFillVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().AdjustedFillVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets a value representing the total volume, in the 3D volume surface, 
        /// representing the material that needs to be removed or added to the 
        /// comparison surface material to make it match the base surface material.
        /// Net volumes are adjusted by the user-specified Fill and Cut factors.
        /// </summary>
        /// <value>
        /// The adjusted net volume.
        /// </value>
        public double NetVolumeAdj
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            // The net value comes from the drawing's volume properties, not from
                            // CutVolumeAdj minus FillVolumeAdj computed here, so it follows the
                            // stored factors.
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().AdjustedNetVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().AdjustedNetVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets a value representing the volume of earth that needs to 
        /// be removed or cut from the comparison surface to make it match the base surface.
        /// This value is unadjusted.
        /// </summary>
        /// <value>
        /// The unadjusted cut volume.
        /// </value>
        public double CutVolume
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            // These are the unadjusted volumes, so the cut and fill factors do not
                            // apply. With factors of 1.0 they equal the Adj values.
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().UnadjustedCutVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().UnadjustedCutVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets a value representing the volume of earth that needs to 
        /// be added or filled to the comparison surface to make it match the base surface.
        /// This value is unadjusted.
        /// </summary>
        /// <value>
        /// The unadjusted fill volume.
        /// </value>
        public double FillVolume
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().UnadjustedFillVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().UnadjustedFillVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets a value representing the total volume, in the 3D volume surface, 
        /// representing the material that needs to be removed or added to the 
        /// comparison surface material to make it match the base surface 
        /// material. This value is unadjusted.
        /// </summary>
        /// <value>
        /// The unadjusted net volume.
        /// </value>
        public double NetVolume
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            if (surf.GetType() == typeof(GridVolumeSurface))
                            {
                                if (surf is GridVolumeSurface gridSurf)
                                {
                                    retVal = gridSurf.GetVolumeProperties().UnadjustedNetVolume;
                                }
                            }
                            else if (surf.GetType() == typeof(TinVolumeSurface))
                            {
                                if (surf is TinVolumeSurface tinSurf)
                                {
                                    retVal = tinSurf.GetVolumeProperties().UnadjustedNetVolume;
                                }
                            }
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum elevation.
        /// </summary>
        /// <value>
        /// The minimum elevation.
        /// </value>
        public double MinElevation
        {
            get
            {
                // Negative infinity is the result when no id is set or the object does not open as
                // the requested type. Callers can tell this apart from a real elevation.
                double retVal = double.NegativeInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // An object that does not open as a surface leaves the sentinel value in
                        // place.
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MinimumElevation;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum elevation.
        /// </summary>
        /// <value>
        /// The maximum elevation.
        /// </value>
        public double MaxElevation
        {
            get
            {
                // Positive infinity is the sentinel for maxima, mirroring the negative-infinity
                // sentinel used by the minimum getters.
                double retVal = double.PositiveInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            // The maximum is rounded to the drawing's ambient elevation precision.
                            // For example, 12.3456 with precision 2 gives 12.35. The minimum and
                            // mean are returned unrounded, so comparisons between them can differ
                            // in the last digits.
                            retVal = Math.Round(surf.GetGeneralProperties().MaximumElevation, Classes.Civil3D.Settings.DrawingSettings.AmbientSettings.ElevationPrecision());
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the revision number
        /// </summary>
        /// <value>
        /// The revision number.
        /// </value>
        public int RevisionNumber
        {
            get
            {
                int retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().RevisionNumber;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the number of points.
        /// </summary>
        /// <value>
        /// The number of points.
        /// </value>
        public int NumberOfPoints
        {
            get
            {
                int retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().NumberOfPoints;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum X coordinate.
        /// </summary>
        /// <value>
        /// The minimum X coordinate.
        /// </value>
        public double MinXCoordinate
        {
            get
            {
                // Extents use infinite sentinels when unavailable, so a missing surface gives a
                // range of -∞ to +∞ rather than 0 to 0.
                double retVal = double.NegativeInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MinimumCoordinateX;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum X coordinate.
        /// </summary>
        /// <value>
        /// The maximum X coordinate.
        /// </value>
        public double MaxXCoordinate
        {
            get
            {
                double retVal = double.PositiveInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MaximumCoordinateX;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum Y coordinate.
        /// </summary>
        /// <value>
        /// The minimum Y coordinate.
        /// </value>
        public double MinYCoordinate
        {
            get
            {
                double retVal = double.NegativeInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MinimumCoordinateY;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum Y coordinate.
        /// </summary>
        /// <value>
        /// The maximum Y coordinate.
        /// </value>
        public double MaxYCoordinate
        {
            get
            {
                double retVal = double.PositiveInfinity;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MaximumCoordinateY;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the mean elevation of Surface.
        /// </summary>
        /// <value>
        /// The mean elevation.
        /// </value>
        public double MeanElevation
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surf)
                        {
                            retVal = surf.GetGeneralProperties().MeanElevation;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the number of triangles.
        /// </summary>
        /// <value>
        /// The number of triangles.
        /// </value>
        public int NumberOfTriangles
        {
            get
            {
                int retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // Triangle statistics come from TIN properties and need a TinSurface
                        // instance. Otherwise the result stays 0.
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTinProperties().NumberOfTriangles;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum triangle area.
        /// </summary>
        /// <value>
        /// The maximum triangle area.
        /// </value>
        public double MaxTriangleArea
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTinProperties().MaximumTriangleArea;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum triangle area.
        /// </summary>
        /// <value>
        /// The minimum triangle area.
        /// </value>
        public double MinTriangleArea
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTinProperties().MinimumTriangleArea;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum length of the triangle.
        /// </summary>
        /// <value>
        /// The maximum length of the triangle.
        /// </value>
        public double MaxTriangleLength
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTinProperties().MaximumTriangleLength;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum length of the triangle.
        /// </summary>
        /// <value>
        /// The minimum length of the triangle.
        /// </value>
        public double MinTriangleLength
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTinProperties().MinimumTriangleLength;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the surface 2D area.
        /// </summary>
        /// <value>
        /// The surface 2D area.
        /// </value>
        public double SurfaceArea2D
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // Terrain areas and slopes are read through the TIN terrain properties.
                        // Non-TIN objects report 0.
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTerrainProperties().SurfaceArea2D;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the surface 3D area.
        /// </summary>
        /// <value>
        /// The surface 3D area.
        /// </value>
        public double SurfaceArea3D
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTerrainProperties().SurfaceArea3D;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the minimum grade or slope.
        /// </summary>
        /// <value>
        /// The minimum grade or slope.
        /// </value>
        public double MinGradeSlope
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTerrainProperties().MinimumGradeOrSlope;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the maximum grade or slope.
        /// </summary>
        /// <value>
        /// The maximum grade or slope.
        /// </value>
        public double MaxGradeSlope
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTerrainProperties().MaximumGradeOrSlope;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the mean grade or slope.
        /// </summary>
        /// <value>
        /// The mean grade or slope.
        /// </value>
        public double MeanGradeSlope
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is TinSurface surf)
                        {
                            retVal = surf.GetTerrainProperties().MeanGradeOrSlope;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <value>
        /// The orientation.
        /// </value>
        public double Orientation
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // Grid orientation and spacing need a GridSurface instance. Other surfaces
                        // report 0.
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is GridSurface surf)
                        {
                            retVal = surf.GetGridProperties().Orientation;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the grid spacing x.
        /// </summary>
        /// <value>
        /// The grid spacing x.
        /// </value>
        public double GridSpacingX
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is GridSurface surf)
                        {
                            retVal = surf.GetGridProperties().SpacingX;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the grid spacing y.
        /// </summary>
        /// <value>
        /// The grid spacing y.
        /// </value>
        public double GridSpacingY
        {
            get
            {
                double retVal = 0;

                if (this.ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is GridSurface surf)
                        {
                            retVal = surf.GetGridProperties().SpacingY;
                        }
                    });
                }

                return retVal;
            }
        }
        /// <summary>
        /// Gets the surface analysis.
        /// </summary>
        /// <value>
        /// The surface analysis.
        /// </value>
        public ISurfaceAnalysis SurfaceAnalysis
        {
            get { return this._surfAnalysis; }
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeSurface"/> class.
        /// </summary>
        /// <param name="surfaceId">The surface identifier.</param>
        public VolumeSurface(ObjectId surfaceId) : base(surfaceId)
        {
            // The base constructor receives the same id, and it is set again here so the checks
            // below can clear it.
            this.ObjectId = surfaceId;
            // A null id leaves the wrapper empty and skips the database entirely. Every getter
            // below then returns its default value instead of opening an object.
            if (!surfaceId.IsNull)
            {
                Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
                {
                    if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surface)
                    {
                        if (surface != null)
                        {
                            // The exact-type checks reject plain TIN and grid surfaces by clearing
                            // ObjectId, so the getters below treat the wrapper as empty. The
                            // checks match exact runtime types only, so volume subclasses fall
                            // through to the else branch.
                            if (surface.GetType() == typeof(TinSurface))
                            {
                                this.ObjectId = ObjectId.Null;
                            }
                            else if (surface.GetType() == typeof(GridSurface))
                            {
                                this.ObjectId = ObjectId.Null;
                            }
                            else
                            {
                                // Type, cut and fill factors, base and comparison surfaces, style
                                // and analysis are filled in only for volume surfaces. Any other
                                // accepted surface keeps its id, but these fields stay at their
                                // defaults.
                                if (surface.IsVolumeSurface)
                                {
                                    Autodesk.Civil.DatabaseServices.VolumeSurfaceProperties volSurfProperties = null;

                                    if (surface.GetType() == typeof(TinVolumeSurface))
                                    {
                                        this._type = SurfaceType.TinVolume;
                                        // The surface is fetched again through GetDBObject to
                                        // reach the volume-specific GetVolumeProperties. The
                                        // AcadSurf reference from the transaction does not expose
                                        // that method.
                                        volSurfProperties = (Classes.AutoCAD.GetDBObject(surfaceId, OpenMode.ForRead, Classes.AutoCAD.Active.Database) as TinVolumeSurface).GetVolumeProperties();
                                    }
                                    if (surface.GetType() == typeof(GridVolumeSurface))
                                    {
                                        this._type = SurfaceType.GridVolume;
                                        volSurfProperties = (Classes.AutoCAD.GetDBObject(surfaceId, OpenMode.ForRead, Classes.AutoCAD.Active.Database) as GridVolumeSurface).GetVolumeProperties();
                                    }

                                    // The cut and fill factors are cached here once. Later changes
                                    // to CutFactor or FillFactor only update these fields, and the
                                    // Adj volume properties always read the drawing's own stored
                                    // values.
                                    if (volSurfProperties != null)
                                    {
                                        this._cut = volSurfProperties.CutFactor;
                                        this._fill = volSurfProperties.FillFactor;
                                        this._baseSurface = new Surface(volSurfProperties.BaseSurface);
                                        this._comparisonSurface = new Surface(volSurfProperties.ComparisonSurface);
                                    }

                                    if (surface != null)
                                    {
                                        this._surfStyle = new Styles.SurfaceStyle(surface.StyleId);
                                        this._surfAnalysis = new SurfaceAnalysis(surface);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An id that opens as something other than a surface is cleared, so the
                        // wrapper behaves as empty from then on.
                        this.ObjectId = ObjectId.Null;
                    }
                });
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeSurface"/> class.
        /// </summary>
        /// <param name="newSurfaceName">Name of the new surface.</param>
        /// <param name="newSurfaceType">New type of the surface.</param>
        /// <param name="database">The database.</param>
        /// <param name="baseSurface">The base surface.</param>
        /// <param name="comparisonSurface">The comparison surface.</param>
        /// <param name="gridX">The grid x.</param>
        /// <param name="gridY">The grid y.</param>
        /// <param name="gridOrientation">The grid orientation.</param>
        public VolumeSurface(string newSurfaceName, SurfaceType newSurfaceType, Database database = null, ISurface baseSurface = null, ISurface comparisonSurface = null, double gridX = 5.0, double gridY = 5.0, double gridOrientation = 0.0)
        {
            Surface myBase = baseSurface as Surface;
            Surface myComparison = comparisonSurface as Surface;

            // Both surfaces are unwrapped through an "as Surface" cast. A missing surface, or one
            // of another kind, gives a null id, with which no volume surface is created.
            CreateSurface(
                newSurfaceName,
                newSurfaceType,
                database,
                myBase?.ObjectId ?? ObjectId.Null,
                myComparison?.ObjectId ?? ObjectId.Null,
                gridX,
                gridY,
                gridOrientation
            );
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeSurface"/> class.
        /// </summary>
        /// <param name="newSurfaceName">Name of the new surface.</param>
        /// <param name="newSurfaceType">New type of the surface.</param>
        /// <param name="database">The database.</param>
        /// <param name="baseSurfaceId">The base surface identifier.</param>
        /// <param name="comparisonSurfaceId">The comparison surface identifier.</param>
        /// <param name="gridX">The grid x.</param>
        /// <param name="gridY">The grid y.</param>
        /// <param name="gridOrientation">The grid orientation.</param>
        public VolumeSurface(string newSurfaceName, SurfaceType newSurfaceType, Database database = null, ObjectId? baseSurfaceId = null, ObjectId? comparisonSurfaceId = null, double gridX = 5.0, double gridY = 5.0, double gridOrientation = 0.0)
            : base(
                  newSurfaceName, 
                  newSurfaceType, 
                  database,
                  baseSurfaceId,
                  comparisonSurfaceId,
                  gridX,
                  gridY, 
                  gridOrientation
             ) { }
        #endregion

        #region "Methods"
        /// <summary>
        /// Determines whether the point is on the surface.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>true if point is on the surface.</returns>
        public bool PointIsOnSurface(IPoint point)
        {
            bool retVal = false;

            Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
            {
                if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surface)
                {
                    try
                    {
                        // FindDirectionAtXY throws outside the surface boundary. The exception is
                        // the only signal used here, so any failure, including a null point,
                        // reports false.
                        surface.FindDirectionAtXY(point.X, point.Y);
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
        /// Gets the elevation at a location.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>elevation at location.</returns>
        public double ElevationAtLocation(IPoint point)
        {
            // NaN is returned when the point is off the surface, the id cannot be opened, or the
            // lookup throws. Check it with double.IsNaN, since NaN never equals itself.
            double retVal = double.NaN;

            Classes.AutoCAD.UsingTransactionAbort(Classes.AutoCAD.Active.Database, tr =>
            {
                if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is AcadSurf surface)
                {
                    try
                    {
                        retVal = surface.FindElevationAtXY(point.X, point.Y);
                    }
                    catch (Exception)
                    {
                        // Intentional no-op
                    }
                }
            });

            return retVal;
        }
        /// <summary>
        /// Gets the TIN surface triangle at a point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>the surface triangle at location.</returns>
        public ISurfaceTriangle TriangleAtPoint(IPoint point)
        {
            ISurfaceTriangle retVal = null;

            // The Type guard limits the triangle lookup to wrappers whose Type is Tin. In every
            // other case the result is null.
            if (this.ObjectId != ObjectId.Null && this.Type == SurfaceType.Tin)
            {
                if (Classes.AutoCAD.GetDBObject(this.ObjectId, OpenMode.ForRead, Classes.AutoCAD.Active.Database) is TinSurface surface)
                {
                    retVal = new SurfaceTriangle(surface.FindTriangleAtXY(point.X, point.Y));
                }
            }

            return retVal;
        }
        #endregion
    }
}
