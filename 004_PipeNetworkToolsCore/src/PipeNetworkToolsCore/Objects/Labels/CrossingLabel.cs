/*
 * Keeps one pipe-crossing label in step with an AutoCAD multileader. The label finds its crossing
 * by ID in the shared crossings collection, lazily wraps its surface, alignment and profile view
 * ids, and builds text either from a style template through named property resolvers or from the
 * crossing-label settings. CreateMLeader, UpdateMLeader, RecreateMLeader and DeleteMLeader draw,
 * refresh and erase the leader, choosing among conflict, proximity, profile and plan styles. State
 * is saved as Xrecord key=value strings and restored from result buffers or leader xdata;
 * multileader undo and redo events re-register the label with its crossing, and
 * ConvertContentToStyle derives a style from existing leader text.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects;
using PipeNetworkToolsCore.Objects.Labels;
using PipeNetworkTools;
using CysaVia;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static PipeNetworkTools.GenPipeNetworkFunctions;


namespace PipeNetworkToolsCore.Objects.Labels
{
    #region Classes

    /// <summary>
    /// A label tied to one pipe crossing. Most derived values are read live from the crossing
    /// through PipeCrossing, so they follow the current pipe geometry. The label itself stores only
    /// the crossing number, the four style slots and the surface, alignment and profile view ids.
    /// The _isLoading flag is true until a constructor finishes. While it is set, setters do not
    /// raise IsModified and OnModified does not notify the crossing.
    /// </summary>
    public class CrossingLabel : LabelBase, IPipeCrossingLabel, IComparable<CrossingLabel>
    {
        #region Fields

        /// <summary>
        /// The four cache fields are filled lazily by EnsureCrossingCache and emptied by
        /// InvalidateCrossingCache. Text generation and each multileader create, update and
        /// recreate call the invalidation first. Those operations therefore look the crossing up
        /// again and rebuild the wrappers from the current ids instead of using stale objects.
        /// </summary>
        private IPipeCrossing _cachedCrossing;
        private ISurface _cachedSurface;
        private IAlignment _cachedAlignment;
        private IProfileView _cachedProfileView;
        /// <summary>
        /// This is the key of the crossing in CysaVia.CysaVia.CrossingsCollection, and
        /// EnsureCrossingCache compares it with each crossing's ID. It stays 0 until a constructor
        /// or a "CrossingID" result-buffer entry assigns it.
        /// </summary>
        private long pipeCrossingId = 0;
        /// <summary>
        /// The flag is static, so all labels share it. While one ConvertContentToStyle call is
        /// running, a call on any label returns without converting. The finally block of that
        /// method resets the flag.
        /// </summary>
        private static bool _isConvertingLabel = false;

        #region Settings

        /// <summary>
        /// Holds the crossing-label settings for this label; null means they have not been fetched
        /// yet.
        /// </summary>
        private Settings.SettingsCrossingPipeLabel _pipeCrossingLabelSettings;
        /// <summary>
        /// On first read, the settings are fetched from the application's settings collection and
        /// kept. A constructor or the setter can supply an object directly, and in that case the
        /// application collection is not consulted for this label.
        /// </summary>
        public Settings.SettingsCrossingPipeLabel CrossingPipeLabelSettings
        {
            get
            {
                if (_pipeCrossingLabelSettings == null)
                {
                    Settings.SettingsCollection allSettings = Globals.Application.GetSettings() as Settings.SettingsCollection;
                    _pipeCrossingLabelSettings = allSettings.GetSettingsByType(typeof(Settings.SettingsCrossingPipeLabel)) as Settings.SettingsCrossingPipeLabel;
                }
                return _pipeCrossingLabelSettings;
            }
            set
            {
                _pipeCrossingLabelSettings = value;
            }
        }

        /// <summary>
        /// Holds the global settings; ConvertContentToStyle reads their elevation abbreviations to
        /// classify pipe lines.
        /// </summary>
        private Settings.SettingsGlobals _globalSettings;
        /// <summary>
        /// Follows the same fetch-once pattern as CrossingPipeLabelSettings, using the
        /// SettingsGlobals entry of the application collection.
        /// </summary>
        public Settings.SettingsGlobals GlobalSettings
        {
            get
            {
                if (_globalSettings == null)
                {
                    Settings.SettingsCollection allSettings = Globals.Application.GetSettings() as Settings.SettingsCollection;
                    _globalSettings = allSettings.GetSettingsByType(typeof(Settings.SettingsGlobals)) as Settings.SettingsGlobals;
                }
                return _globalSettings;
            }
            set
            {
                _globalSettings = value;
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Reads Style, so the style name shown depends on the current conflict, proximity and
        /// profile state, not only on the stored plan style.
        /// </summary>
        public override string ToString()
        {
            return "Crossing Label (Number: " + CrossingNumber.ToString() + " | ID: " + ID.ToString() + " | Style: " + Style.Name + " )";
        }

        /// <summary>
        /// Clears IsModified before building the record, so the label counts as saved once its
        /// record exists. The conversion itself is done by the implicit Xrecord operator further
        /// down.
        /// </summary>
        public object ToXRecord()
        {
            IsModified = false;
            return (Xrecord)this;
        }

        /// <summary>
        /// Has no effect when the multileader is not drawn; otherwise the helper moves the leader
        /// entity to the named layer.
        /// </summary>
        public void SetLayer(string layerName)
        {
            if (this.IsDrawn)
            {
                PipeNetworkTools.GenACADFunctions.setEntityLayer(this.MLeaderId, layerName);
            }
        }

        /// <summary>
        /// Maps each label-style property name to a function that computes its text when a template
        /// is expanded. None of these functions uses the code argument it receives. Each call
        /// re-reads the crossing, alignment or surface, so the values follow the current geometry.
        /// Alignment values come from StationOffsetAtPoint at the crossing location: Item1 is the
        /// station and Item2 is the offset.
        /// </summary>
        protected override void RegisterDefaultHandlers()
        {
            // Base handlers are registered first, so any entry below with the same name replaces
            // the base entry.
            base.RegisterDefaultHandlers();
            PropertyResolvers[PropertyNames.AlignmentName] = (code) =>
            {
                return Alignment.Name.ToString();
            };
            PropertyResolvers[PropertyNames.AlignmentStation] = (code) =>
            {
                return Alignment.StationOffsetAtPoint(CrossingLocation).Item1.ToString();
            };
            PropertyResolvers[PropertyNames.AlignmentOffset] = (code) =>
            {
                return Alignment.StationOffsetAtPoint(CrossingLocation).Item2.ToString();
            };
            // Side is derived from the offset of a fresh station/offset lookup, so every expansion
            // recomputes it rather than using a stored value.
            PropertyResolvers[PropertyNames.AlignmentSide] = (code) =>
            {
                return Alignment.Side(Alignment.StationOffsetAtPoint(CrossingLocation).Item2).ToString();
            };
            PropertyResolvers[PropertyNames.Counter] = (code) =>
            {
                return CrossingNumber.ToString();
            };
            // For both pipes, the diameter and width entries return the width value (inner or
            // outer), and the height entries return the height.
            PropertyResolvers[PropertyNames.HigherPipeInnerPipeDiameter] = (code) =>
            {
                return PipeCrossing.HigherPipe.InnerWidth.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeInnerPipeHeight] = (code) =>
            {
                return PipeCrossing.HigherPipe.InnerHeight.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeInnerPipeWidth] = (code) =>
            {
                return PipeCrossing.HigherPipe.InnerWidth.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeOuterPipeDiameter] = (code) =>
            {
                return PipeCrossing.HigherPipe.OuterWidth.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeOuterPipeHeight] = (code) =>
            {
                return PipeCrossing.HigherPipe.OuterHeight.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeOuterPipeWidth] = (code) =>
            {
                return PipeCrossing.HigherPipe.OuterWidth.ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipePartSizeName] = (code) =>
            {
                return PipeCrossing.HigherPipe.PartSizeName;
            };
            // Elevations are taken at the crossing location. Bottom uses AlignMode.Inside,
            // Centerline uses Center, Crown uses Crown, Invert uses Invert and Top uses Outside;
            // the lower pipe entries further down use the same mapping.
            PropertyResolvers[PropertyNames.HigherPipeBottomElevation] = (code) =>
            {
                return PipeCrossing.HigherPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Inside, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeCenterlineElevation] = (code) =>
            {
                return PipeCrossing.HigherPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Center, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeCrownElevation] = (code) =>
            {
                return PipeCrossing.HigherPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Crown, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeDescription] = (code) =>
            {
                return PipeCrossing.HigherPipe.Description;
            };
            PropertyResolvers[PropertyNames.HigherPipeMaterial] = (code) =>
            {
                return PipeCrossing.HigherPipe.Material;
            };
            PropertyResolvers[PropertyNames.HigherPipeInvertElevation] = (code) =>
            {
                return PipeCrossing.HigherPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Invert, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.HigherPipeTopElevation] = (code) =>
            {
                return PipeCrossing.HigherPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Outside, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeInnerPipeDiameter] = (code) =>
            {
                return PipeCrossing.LowerPipe.InnerWidth.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeInnerPipeHeight] = (code) =>
            {
                return PipeCrossing.LowerPipe.InnerHeight.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeInnerPipeWidth] = (code) =>
            {
                return PipeCrossing.LowerPipe.InnerWidth.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeOuterPipeDiameter] = (code) =>
            {
                return PipeCrossing.LowerPipe.OuterWidth.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeOuterPipeHeight] = (code) =>
            {
                return PipeCrossing.LowerPipe.OuterHeight.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeOuterPipeWidth] = (code) =>
            {
                return PipeCrossing.LowerPipe.OuterWidth.ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipePartSizeName] = (code) =>
            {
                return PipeCrossing.LowerPipe.PartSizeName;
            };
            PropertyResolvers[PropertyNames.LowerPipeBottomElevation] = (code) =>
            {
                return PipeCrossing.LowerPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Inside, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeCenterlineElevation] = (code) =>
            {
                return PipeCrossing.LowerPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Center, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeCrownElevation] = (code) =>
            {
                return PipeCrossing.LowerPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Crown, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeDescription] = (code) =>
            {
                return PipeCrossing.LowerPipe.Description;
            };
            PropertyResolvers[PropertyNames.LowerPipeMaterial] = (code) =>
            {
                return PipeCrossing.LowerPipe.Material;
            };
            PropertyResolvers[PropertyNames.LowerPipeInvertElevation] = (code) =>
            {
                return PipeCrossing.LowerPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Invert, CrossingLocation).ToString();
            };
            PropertyResolvers[PropertyNames.LowerPipeTopElevation] = (code) =>
            {
                return PipeCrossing.LowerPipe.GetElevationAtPoint(Settings.Enums.AlignMode.Outside, CrossingLocation).ToString();
            };
            // The reference alignment entries compute the same values as the alignment entries
            // above, so both sets of codes produce identical text.
            PropertyResolvers[PropertyNames.ReferenceAlignmentName] = (code) =>
            {
                return Alignment.Name.ToString();
            };
            PropertyResolvers[PropertyNames.ReferenceAlignmentOffset] = (code) =>
            {
                return Alignment.StationOffsetAtPoint(CrossingLocation).Item2.ToString();
            };
            PropertyResolvers[PropertyNames.ReferenceAlignmentSide] = (code) =>
            {
                return Alignment.Side(Alignment.StationOffsetAtPoint(CrossingLocation).Item2).ToString();
            };
            PropertyResolvers[PropertyNames.ReferenceAlignmentStation] = (code) =>
            {
                return Alignment.StationOffsetAtPoint(CrossingLocation).Item1.ToString();
            };
            PropertyResolvers[PropertyNames.SeparationDistance] = (code) =>
            {
                return SeparationDistance.ToString();
            };
            PropertyResolvers[PropertyNames.SurfaceName] = (code) =>
            {
                return Surface.Name;
            };
            // The elevation comes from the cached surface wrapper at the crossing location. The
            // SurfaceElevation property instead goes through GenSurfaceFunctions with SurfaceId.
            PropertyResolvers[PropertyNames.SurfaceElevation] = (code) =>
            {
                return Surface.ElevationAtLocation(CrossingLocation).ToString();
            };
            // Northing is the Y coordinate and Easting the X coordinate of the crossing location,
            // written with default number formatting.
            PropertyResolvers[PropertyNames.Northing] = (code) =>
            {
                return CrossingLocation.Y.ToString();
            };
            PropertyResolvers[PropertyNames.Easting] = (code) =>
            {
                return CrossingLocation.X.ToString();
            };

            // Registers the DRVSTN( function for content expressions. EvaluateFunction from the
            // base receives the expression and position and passes an argument to the lambda. The
            // lambda asks the alignment for a station string with equations applied and parses
            // that string back to a double, so text that is not a plain number makes double.Parse
            // throw.
            ExpressionResolvers["DRVSTN("] = (expr, pos) =>
            {
                return EvaluateFunction(expr, pos, (site) =>
                {
                    return double.Parse(Alignment.GetStationStringWithEquations(site));
                });
            };
        }

        /// <summary>
        /// Loads the fixed list of crossing-label properties. It then appends every expression in
        /// CysaVia.CysaVia.ExpressionsCollection to Expressions, creating the list first if it is
        /// null. A list that already exists keeps its entries, and the collection's expressions are
        /// added after them.
        /// </summary>
        protected override void PopulatePropertiesExpressions()
        {
            Properties = TelleRex.Objects.Labels.LabelStylePropertyLists.PipeCrossingLabelProperties;
            if (Expressions == null)
            {
                Expressions = new List<IExpression>();
            }
            foreach (IExpression expression in CysaVia.CysaVia.ExpressionsCollection)
            {
                Expressions.Add(expression);
            }
        }

        /// <summary>
        /// Returns the next counter from the settings and advances it. For example, with
        /// NextLabelNumber 7 the call returns 7 and leaves 8. With renumber true,
        /// NextRenumberLabelNumber is used in the same way. Returns -1 when no settings object can
        /// be found.
        /// </summary>
        public int GetNextCrossingLabelNumber(Settings.SettingsCrossingPipeLabel labelSettings = null, bool renumber = false)
        {
            int result = -1;
            bool settingsSave = false;
            // Settings fetched here belong to the application collection, so the advanced counter
            // is written back through SaveSettings below. Settings passed in by a caller are
            // changed only in memory, and saving them is left to that caller.
            if (labelSettings == null)
            {
                settingsSave = true;
                Settings.SettingsCollection allSettings = Globals.Application.GetSettings() as Settings.SettingsCollection;
                if (allSettings != null)
                {
                    labelSettings = allSettings.GetSettingsByType(typeof(Settings.SettingsCrossingPipeLabel)) as Settings.SettingsCrossingPipeLabel;
                }
            }
            if (labelSettings != null)
            {
                if (!renumber)
                {
                    result = labelSettings.NextLabelNumber;
                    labelSettings.NextLabelNumber++;
                }
                else
                {
                    result = labelSettings.NextRenumberLabelNumber;
                    labelSettings.NextRenumberLabelNumber++;
                }
                if (settingsSave)
                {
                    Settings.SettingsCollection allSettings = Globals.Application.GetSettings() as Settings.SettingsCollection;
                    if (allSettings != null)
                    {
                        Settings.GenSettingsFunctions.SaveSettings(Globals.AppData, allSettings);
                    }
                }
            }
            return result;
        }

        #region MLeader

        /// <summary>
        /// Drops all four cached objects, so the next read of PipeCrossing, Surface, Alignment or
        /// ProfileView performs a new lookup.
        /// </summary>
        public void InvalidateCrossingCache()
        {
            _cachedCrossing = null;
            _cachedSurface = null;
            _cachedAlignment = null;
            _cachedProfileView = null;
        }

        /// <summary>
        /// Finds the crossing with a linear search of the crossings collection, then builds
        /// surface, alignment and profile view wrappers from the stored ids. When no crossing
        /// matches, the wrappers are not built. Any exception is swallowed, which leaves the
        /// remaining caches null; property getters then return null instead of throwing.
        /// </summary>
        public void EnsureCrossingCache()
        {
            try
            {
                if (_cachedCrossing == null)
                {
                    foreach (IPipeCrossing crossing in CysaVia.CysaVia.CrossingsCollection)
                    {
                        if (crossing.ID == pipeCrossingId)
                        {
                            _cachedCrossing = crossing;
                            break;
                        }
                    }
                }
                if (_cachedCrossing == null)
                    return;

                if (_cachedSurface == null)
                    _cachedSurface = new Surface(SurfaceId);

                if (_cachedAlignment == null)
                    _cachedAlignment = new Alignment(AlignmentId);

                if (_cachedProfileView == null)
                    _cachedProfileView = new ProfileView(ProfileViewId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Persisted under "ID". The value is the numeric value of the multileader's handle, so it
        /// only changes when ObjectId points to another multileader.
        /// </summary>
        [DataSerialize("ID")]
        public long ID
        {
            get
            {
                return ObjectId.Handle.Value;
            }
        }

        /// <summary>
        /// Each read runs EnsureCrossingCache, so the result is null when no crossing with the
        /// stored ID exists. Many members below check for that null before using it.
        /// </summary>
        public IPipeCrossing PipeCrossing
        {
            get
            {
                EnsureCrossingCache();
                return _cachedCrossing;
            }
        }

        [DataSerialize("Surface")]
        public ISurface Surface
        {
            get
            {
                EnsureCrossingCache();
                return _cachedSurface;
            }
            // The setter stores only the id, resolved from the entity's handle, and clears the
            // cache, so the next read builds a new wrapper from SurfaceId. The comparison is
            // against the cached wrapper, so assigning the object already cached changes nothing.
            set
            {
                if (_cachedSurface != value)
                {
                    if (value == null)
                    {
                        SurfaceId = ObjectId.Null;
                    }
                    else
                    {
                        SurfaceId = PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId(((IEntity)value).Handle);
                    }
                    _cachedSurface = null;
                    if (!_isLoading)
                    {
                        IsModified = true;
                    }
                }
            }
        }

        [DataSerialize("Alignment")]
        public IAlignment Alignment
        {
            get
            {
                EnsureCrossingCache();
                return _cachedAlignment;
            }
            // Follows the same pattern as the Surface setter: the new handle becomes AlignmentId,
            // the cache is cleared, and the label is marked modified only after loading.
            set
            {
                if (_cachedAlignment != value)
                {
                    if (value == null)
                    {
                        AlignmentId = ObjectId.Null;
                    }
                    else
                    {
                        AlignmentId = PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId(((IEntity)value).Handle);
                    }
                    _cachedAlignment = null;
                    if (!_isLoading)
                    {
                        IsModified = true;
                    }
                }
            }
        }

        public IProfileView ProfileView
        {
            get
            {
                EnsureCrossingCache();
                return _cachedProfileView;
            }
            // Unlike the Surface and Alignment setters, this one changes ProfileViewId only when
            // the label is not loading. During construction it clears the cache but leaves the id
            // the constructor set.
            set
            {
                if (_cachedProfileView != value)
                {
                    if (!_isLoading)
                    {
                        if (value == null)
                        {
                            ProfileViewId = ObjectId.Null;
                        }
                        else
                        {
                            ProfileViewId = PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId(((IEntity)value).Handle);
                        }
                    }
                    _cachedProfileView = null;
                    if (!_isLoading)
                    {
                        IsModified = true;
                    }
                }
            }
        }

        /// <summary>
        /// True means the multileader cannot be refreshed in place. A drawn label is writable only
        /// when it has a plan style and is either in plan (ProfileViewId null) or has a profile
        /// style. For example, a drawn label in a profile view without a ProfileStyle is read-only,
        /// and so is a drawn label whose PlanStyle is null.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (!IsDrawn)    // If mleader no longer exists, or does not exist we cannot update the mleader
                {
                    return true;
                }
                if (PlanStyle != null)
                {
                    return (ProfileStyle == null) & !ProfileViewId.IsNull;
                }
                return true;
            }
        }

        /// <summary>
        /// A writable label is refreshed in place, and a label whose multileader is gone is drawn
        /// again. A label that is drawn but read-only is left untouched, and the method returns
        /// false.
        /// </summary>
        public bool Update()
        {
            bool pass = false;
            if (!IsReadOnly)
            {
                pass = UpdateMLeader();                                     // Update Multileader
            }
            else if (!IsDrawn)
            {
                pass = RecreateMLeader();                                  // If mleader does not exist but can be updated (ie. profile view), recreate it
            }
            return pass;
        }

        /// <summary>
        /// Builds the multileader text. With a style, the style's LabelContent template is expanded
        /// through the registered resolvers. Without a style, the text is assembled from the
        /// settings in this order: title, counter, station/offset line, surface elevation line,
        /// higher pipe elevation, lower pipe elevation, then a separation or conflict line. Any
        /// exception is written to the console, and the text built up to that point is returned.
        /// </summary>
        public string GenerateLabelText()
        {
            // Clearing the caches here means every resolver and property read below fetches fresh
            // crossing, alignment and surface data.
            InvalidateCrossingCache();
            string labelText = "";
            try
            {
                if (Style != null)
                {
                    labelText = ProcessLabelContentString(Style.LabelContent);
                }
                else
                {
                    if (CrossingPipeLabelSettings.CrossingTitle.Length > 0)
                    {
                        labelText = CrossingPipeLabelSettings.CrossingTitle;
                    }
                    else
                    {
                        labelText = MessageStrings.MessageCrossingDefaultLabel;
                    }
                    // The counter is added only for positive numbers, as prefix, formatted number
                    // and suffix; CrossingNumberAsString applies the leading-zero setting. For
                    // example, a prefix "#" and number 7 add "#" followed by the formatted 7
                    // directly after the title.
                    if (CrossingPipeLabelSettings.CountCrossings == true && CrossingNumber > 0)
                    {
                        labelText = labelText + CrossingPipeLabelSettings.CountPrefix + CrossingNumberAsString + CrossingPipeLabelSettings.CountSuffix;
                    }
                    if (CrossingPipeLabelSettings.LabelAlignmentStation == true && AlignmentStationOffsetString.Length > 0)
                    {
                        labelText = labelText + Environment.NewLine + AlignmentStationOffsetString;
                    }
                    if (CrossingPipeLabelSettings.LabelSurfaceElevation == true && SurfaceElevationString.Length > 0)
                    {
                        labelText = labelText + Environment.NewLine + SurfaceElevationString;
                    }
                    // Upper-casing here covers the title, counter, station and surface lines only,
                    // because the two pipe elevation lines are appended afterwards. Those pipe
                    // lines apply AllCaps in their own property getters.
                    if (CrossingPipeLabelSettings.AllCaps == true)
                    {
                        labelText = labelText.ToUpper();
                    }
                    labelText = labelText + Environment.NewLine + HigherPipeElevationString;
                    labelText = labelText + Environment.NewLine + LowerPipeElevationString;
                    string conflictString = "";
                    string separationString = "";
                    // Separation is shown only when the pipes do not conflict, and a conflict gets
                    // the conflict line instead, so at most one of the two strings is non-empty.
                    // Feet mode formats with Formatting.ToFeetAndInches; otherwise
                    // Formatting.CorrectPrecision is used with the settings precision.
                    if ((CrossingPipeLabelSettings.IncludeSeparation == true) & !PipesConflict)
                    {
                        separationString = separationString + Environment.NewLine + CrossingPipeLabelSettings.SeparationPrefix + " " +
                            (CrossingPipeLabelSettings.LabelSeparationInFeet == true ? Formatting.ToFeetAndInches(SeparationDistance) : Formatting.CorrectPrecision(SeparationDistance, CrossingPipeLabelSettings.Precision));
                        if (CrossingPipeLabelSettings.AllCaps == true)
                        {
                            separationString = separationString.ToUpper();
                        }
                        // The drawing units suffix is added after upper-casing and only in decimal
                        // mode, so it keeps its own case and never follows feet-and-inches text.
                        if ((CrossingPipeLabelSettings.LabelSeparationInFeet == false) & (CrossingPipeLabelSettings.ShowUnitsSeparation == true))
                        {
                            separationString += GenC3DFunctions.GetDwgUnitsSuffix();
                        }
                    }
                    // Math.Abs makes the value shown positive even when SeparationDistance is
                    // negative. For example, -0.15 is shown as 0.15 in the decimal format,
                    // followed by the overlap keyword inside the parentheses.
                    if (PipesConflict & (CrossingPipeLabelSettings.ConflictLabel == true))
                    {
                        conflictString = conflictString + Environment.NewLine + CrossingPipeLabelSettings.ConflictText;
                        conflictString = conflictString + " (" +
                            (CrossingPipeLabelSettings.LabelSeparationInFeet == true ? Formatting.ToFeetAndInches(Math.Abs(SeparationDistance)) : Formatting.CorrectPrecision(Math.Abs(SeparationDistance), CrossingPipeLabelSettings.Precision)) +
                            " " + Keywords.KeywordOverlap + ")";
                        if (CrossingPipeLabelSettings.AllCaps == true)
                        {
                            conflictString = conflictString.ToUpper();
                        }
                        if ((CrossingPipeLabelSettings.LabelSeparationInFeet == false) & (CrossingPipeLabelSettings.ShowUnitsSeparation == true))
                        {
                            conflictString += GenC3DFunctions.GetDwgUnitsSuffix();
                        }
                    }
                    labelText = labelText + separationString + conflictString;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return labelText;
        }

        /// <summary>
        /// Draws a new multileader for the label and stores its id in ObjectId. In a profile view
        /// the leader gets two arrows, at the higher and lower pipe points, with the text offset
        /// from their midpoint. In plan it gets a single arrow at the crossing location. Returns
        /// false if creation throws, and the error is written to the command line; OnModified runs
        /// in both cases.
        /// </summary>
        public bool CreateMLeader()
        {
            InvalidateCrossingCache();
            bool created = false;
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // Sets the distance from the arrow point to the text. A non-annotative multileader
            // style uses 1 divided by the current annotation scale, so a scale of 0.02 gives 50
            // drawing units. An annotative style uses five times the style's text height, so a
            // height of 2.5 gives 12.5.
            double leaderLength = 1;
            if (PipeNetworkTools.GenACADFunctions.GetMlAnnotative(db.MLeaderstyle) == AnnotativeStates.False)
            {
                leaderLength = 1 / db.Cannoscale.Scale;
            }
            else
            {
                leaderLength = 5 * Convert.ToDouble(PipeNetworkTools.GenACADFunctions.GetMlStyleTextHeight(db.MLeaderstyle));
            }
            Point3dCollection textLocations = new Point3dCollection();
            Point3dCollection leaderLocations = new Point3dCollection();
            if (!ProfileViewId.IsNull)
            {
                leaderLocations = GetProfileLeaderLocations();
                if (leaderLocations.Count > 0)
                {
                    // Computes the midpoint of the two arrow points as half the absolute
                    // difference plus the smaller coordinate. For example, (10, 20) and (14, 12)
                    // give x = 2 + 10 = 12 and y = 4 + 12 = 16.
                    Point3d midPoint = new Point3d(
                        Math.Abs(leaderLocations[0].X - leaderLocations[1].X) / 2 + (leaderLocations[0].X <= leaderLocations[1].X ? leaderLocations[0].X : leaderLocations[1].X),
                        Math.Abs(leaderLocations[0].Y - leaderLocations[1].Y) / 2 + (leaderLocations[0].Y <= leaderLocations[1].Y ? leaderLocations[0].Y : leaderLocations[1].Y),
                        0);
                    // The text point lies at the leader length from the midpoint, in the direction
                    // given by 45 as passed to PolarPoints3D. When no points were found, both
                    // collections stay empty.
                    textLocations.Add(PipeNetworkTools.GenACADFunctions.PolarPoints3D(midPoint, 45, leaderLength));
                }
            }
            else
            {
                try
                {
                    // In plan, the crossing location itself is the single arrow point. Any failure
                    // here, for example a crossing that cannot be found, is swallowed and leaves
                    // both point collections empty for the creation step.
                    Point location = (Point)PipeCrossing.CrossingLocation;
                    if (location != null)
                    {
                        leaderLocations.Add(location.AsPoint3d);
                        textLocations.Add(PipeNetworkTools.GenACADFunctions.PolarPoints3D(location.AsPoint3d, 45, leaderLength));
                    }
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // An open/close transaction reads the layer and multileader style records named by
                // Style. The helper creates the multileader, which is then reopened for write so
                // the text rotation can be set from the style's degrees converted to radians.
                using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    ObjectId layerId = PipeNetworkToolsCore.Classes.AutoCAD.Layers.LayerId(Style.LabelLayerName, null);
                    LayerTableRecord layer = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                    MLeaderStyle mleaderStyle = tr.GetObject(PipeNetworkToolsCore.Classes.AutoCAD.Styles.MLeaderStyleId(Style.AcadObjectStyleName, null), OpenMode.ForRead) as MLeaderStyle;
                    ObjectId = PipeNetworkTools.GenACADFunctions.CreateMultileader(leaderLocations, textLocations, mleaderStyle.Name, GenerateLabelText(), layer.Name);
                    Color color = PipeNetworkTools.GenACADFunctions.ColorFromString(Style.Color.ToString());
                    PipeNetworkTools.GenACADFunctions.ChangeEntityColor(ObjectId, color);
                    Autodesk.AutoCAD.DatabaseServices.MLeader mleader = tr.GetObject(ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.MLeader;
                    // The MText taken from the leader is rotated and then assigned back to the
                    // leader, so the rotation reaches the entity. The using block disposes the
                    // MText object afterwards.
                    using (Autodesk.AutoCAD.DatabaseServices.MText mtext = mleader.MText)
                    {
                        mtext.Rotation = GenMath.DegreesToRadians(Style.LabelRotation);
                        mleader.MText = mtext;
                    }
                    tr.Commit();
                    created = true;
                }
            }
            catch (Exception ex)
            {
                PipeNetworkToolsCore.Classes.AutoCAD.Active.WriteMessage(Environment.NewLine + ErrorMessages.ErrorCreatingMLeader + ex.Message.ToString() + ex.StackTrace + Environment.NewLine);
            }
            OnModified(EventArgs.Empty);
            return created;
        }

        /// <summary>
        /// Refreshes an existing multileader inside a locked document and a regular transaction. If
        /// the pipes no longer cross, a label that exists or is kept is deleted, and Keep is set
        /// when both pipes still exist. A label that neither exists nor is kept is left alone when
        /// its pipes do not cross. Otherwise Keep is cleared, a missing leader is recreated, and a
        /// drawn leader gets new text, style, arrows, layer and colour.
        /// </summary>
        public bool UpdateMLeader()
        {
            InvalidateCrossingCache();
            bool updated = false;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Returning from inside the using block disposes the transaction without a
                        // commit, so nothing started in it is kept.
                        if (!Exists & !Keep)
                        {
                            if (!PipeCrossing.PipesCross)
                            {
                                return updated;
                            }
                        }
                        else if (!PipesCross)
                        {
                            // Keep marks a label whose pipes still exist but no longer cross, so
                            // the label object survives while its leader is deleted. The Keep
                            // getter returns false as soon as either pipe is erased.
                            if (!HigherPipeId.IsErased & !LowerPipeId.IsErased)
                            {
                                Keep = true;
                            }
                            DeleteMLeader();
                            tr.Commit();
                            updated = true;
                            return updated;
                        }
                        Keep = false;
                        // RecreateMLeader draws through its own transaction, so this one is
                        // disposed without a commit on return.
                        if (ObjectId.IsNull)
                        {
                            updated = RecreateMLeader();
                            return updated;
                        }
                        // The leader is opened with openErased set to true, so an erased leader
                        // can still be reached. Erase(false) un-erases it, and a new leader is
                        // drawn only if it still reports erased afterwards.
                        Autodesk.AutoCAD.DatabaseServices.MLeader mleader = tr.GetObject(ObjectId, OpenMode.ForWrite, true) as Autodesk.AutoCAD.DatabaseServices.MLeader;
                        if (ObjectId.IsErased)
                        {
                            mleader.Erase(false);
                            if (mleader.IsErased)
                            {
                                updated = RecreateMLeader();
                                mleader = tr.GetObject(ObjectId, OpenMode.ForWrite, true) as Autodesk.AutoCAD.DatabaseServices.MLeader;
                                return updated;
                            }
                        }
                        // Only a leader with content is refreshed. Otherwise updated stays false
                        // and the transaction ends without a commit.
                        if (mleader.HasContent())
                        {
                            MLeaderStyle mleaderStyle = tr.GetObject(PipeNetworkToolsCore.Classes.AutoCAD.Styles.MLeaderStyleId(Style.AcadObjectStyleName, null), OpenMode.ForRead) as MLeaderStyle;
                            // The multileader style is switched only when it differs, and
                            // SetFromStyle then reapplies that style's properties. A failure is
                            // reported on the command line but does not stop the refresh.
                            if (mleader.MLeaderStyle != mleaderStyle.ObjectId)
                            {
                                try
                                {
                                    mleader.MLeaderStyle = mleaderStyle.ObjectId;
                                    mleader.SetFromStyle();
                                }
                                catch (Exception ex)
                                {
                                    ed.WriteMessage(Environment.NewLine + ex.Message);
                                }
                            }
                            mleader.ContentType = ContentType.MTextContent;
                            // The current text alignment is captured before the new MText is
                            // assigned and written back afterwards, together with the style's text
                            // height. Failures while writing these two values are ignored.
                            TextAlignmentType textAlignment = mleader.TextAlignmentType;
                            // A fresh MText with database defaults, the style's text style, the
                            // newly generated text and the style rotation replaces the old
                            // content.
                            using (Autodesk.AutoCAD.DatabaseServices.MText mtext = new Autodesk.AutoCAD.DatabaseServices.MText())
                            {
                                mtext.SetDatabaseDefaults();
                                mtext.TextStyleId = mleaderStyle.TextStyleId;
                                mtext.Contents = GenerateLabelText();
                                mtext.Rotation = GenMath.DegreesToRadians(Style.LabelRotation);
                                mleader.MText = mtext;
                            }
                            try
                            {
                                mleader.TextHeight = mleaderStyle.TextHeight;
                                mleader.TextAlignmentType = textAlignment;
                            }
                            catch (Exception)
                            {
                            }
                            // In plan, the first arrow is removed and one new arrow is added at
                            // the crossing location. Errors, for example from a crossing that
                            // cannot be found, are ignored and leave the arrows as they are at
                            // that moment.
                            if (ProfileViewId.IsNull)
                            {
                                try
                                {
                                    if (mleader.GetLeaderIndexes().Count > 0)
                                    {
                                        mleader.RemoveLeader((int)mleader.GetLeaderIndexes()[0]);
                                    }
                                    mleader.AddLeaderLine(((Point)PipeCrossing.CrossingLocation).AsPoint3d);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // In a profile view, both leaders are removed by their current
                                // indexes (re-added leaders get new ones) and re-added, the first to
                                // the higher pipe point and the second to the lower one, in the
                                // order GetProfileLeaderLocations returns them.
                                Point3dCollection leaderLocations = GetProfileLeaderLocations();
                                // When the pipe points cannot be computed because a pipe is
                                // missing, the collection is empty and the old arrows are kept.
                                if (leaderLocations.Count > 0)
                                {
                                    mleader.RemoveLeader((int)mleader.GetLeaderIndexes()[1]);
                                    mleader.RemoveLeader((int)mleader.GetLeaderIndexes()[0]);
                                    mleader.AddLeaderLine(leaderLocations[0]);
                                    mleader.AddLeaderLine(leaderLocations[1]);
                                }
                            }
                            // Layer and colour follow the current Style, which can change between
                            // plan, profile, proximity and conflict styles as the crossing state
                            // changes.
                            if (mleader.Layer != Style.LabelLayerName)
                            {
                                mleader.Layer = Style.LabelLayerName;
                            }
                            Color color = PipeNetworkTools.GenACADFunctions.ColorFromString(Style.Color.ToString());
                            PipeNetworkTools.GenACADFunctions.ChangeEntityColor(ObjectId, color);
                            tr.Commit();
                            updated = true;
                            // OnModified is raised only after a successful commit. The failure
                            // path aborts and returns false.
                            OnModified(EventArgs.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                        ed.WriteMessage(Environment.NewLine + ErrorMessages.ErrorCreatingMLeader + ex.Message.ToString() + ex.StackTrace + Environment.NewLine);
                        tr.Abort();
                    }
                }
            }
            return updated;
        }

        /// <summary>
        /// Erases the label's multileader if the id opens as one. Any failure, such as an id that
        /// is null or already erased, is swallowed. The transaction is then committed and
        /// OnModified raised in either case.
        /// </summary>
        public void DeleteMLeader()
        {
            using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
            {
                try
                {
                    Autodesk.AutoCAD.DatabaseServices.MLeader mleader = tr.GetObject(ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.MLeader;
                    if (mleader != null)
                    {
                        mleader.Erase();
                    }
                }
                catch (Exception)
                {
                }
                tr.Commit();
                OnModified(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Draws the leader again while managing the crossing's label list. An existing entry for
        /// this label is removed before CreateMLeader, and the label is added back afterwards
        /// whether or not creation succeeded.
        /// </summary>
        public bool RecreateMLeader()
        {
            InvalidateCrossingCache();
            // The cache was just cleared, so this read looks the crossing up again. The cast to
            // the concrete PipeCrossing type gives access to its CrossingLabels list.
            PipeCrossing crossing = this.PipeCrossing as PipeCrossing;
            if (crossing.CrossingLabels.Contains(this))
            {
                crossing.CrossingLabels.Remove(this);
            }
            bool created = CreateMLeader();
            crossing.CrossingLabels.Add(this);
            return created;
        }

        /// <summary>
        /// Converts the crossing into two points on the profile view. The plan location becomes a
        /// station on the view's alignment. Each pipe's elevation, chosen by the HighPipe and
        /// LowPipe settings, becomes view coordinates at that station. The result is [higher,
        /// lower], or empty when either pipe is missing; callers read indexes 0 and 1 only when
        /// Count is above 0.
        /// </summary>
        public Point3dCollection GetProfileLeaderLocations()
        {
            Autodesk.Civil.DatabaseServices.ProfileView profileView = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(ProfileViewId, OpenMode.ForRead, null) as Autodesk.Civil.DatabaseServices.ProfileView;
            Autodesk.Civil.DatabaseServices.Alignment alignment = PipeNetworkToolsCore.Classes.AutoCAD.GetDBObject(profileView.AlignmentId, OpenMode.ForRead, null) as Autodesk.Civil.DatabaseServices.Alignment;
            Point3dCollection leaderLocations = new Point3dCollection();
            if (PipeCrossing.HigherPipe != null && PipeCrossing.LowerPipe != null)
            {
                double higherElevation = PipeCrossing.GetHigherPipeElevation(CrossingPipeLabelSettings.HighPipe);
                double lowerElevation = PipeCrossing.GetLowerPipeElevation(CrossingPipeLabelSettings.LowPipe);
                double station = 0;
                double offset = 0;
                try
                {
                    // If the location lies outside the alignment, a message is written and station
                    // stays 0, so both points are placed at station 0 of the view.
                    alignment.StationOffset(PipeCrossing.CrossingLocation.X, PipeCrossing.CrossingLocation.Y, ref station, ref offset);
                }
                catch (Autodesk.Civil.PointNotOnEntityException)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageCrossingOutsideAlignmentPVExtents);
                }
                double x = 0;
                double y = 0;
                // The x and y variables are reused: the second call overwrites them, which is why
                // higherPoint is built between the two calls.
                profileView.FindXYAtStationAndElevation(station, higherElevation, ref x, ref y);
                Point3d higherPoint = new Point3d(x, y, 0);
                profileView.FindXYAtStationAndElevation(station, lowerElevation, ref x, ref y);
                Point3d lowerPoint = new Point3d(x, y, 0);
                leaderLocations.Add(higherPoint);
                leaderLocations.Add(lowerPoint);
            }
            return leaderLocations;
        }

        /// <summary>
        /// Rewrites the multileader xdata from scratch. The old entries for the application are
        /// removed, then a fresh set is added with both pipe handles, the profile view, surface and
        /// alignment handles and the crossing number. The handle lookups read Pipe1 and Pipe2, so
        /// the crossing must be found.
        /// </summary>
        public void UpdateXData()
        {
            PipeNetworkTools.GenPipeNetworkFunctions.RemoveXDATA(MLeaderId, Globals.AppData);
            PipeNetworkTools.GenPipeNetworkFunctions.AddXdata(MLeaderId, ((IEntity)Pipe1).Handle.ToString(), ((IEntity)Pipe2).Handle.ToString(), Globals.AppData, ProfileViewHandle, SurfaceHandle, AlignmentHandle, CrossingNumber);
        }

        /// <summary>
        /// The label's name is its handle value as text, so two labels share a name only when they
        /// refer to the same multileader.
        /// </summary>
        public override string Name
        {
            get
            {
                return ID.ToString();
            }
        }

        /// <summary>
        /// Chooses the effective style by priority. The conflict style wins when conflict switching
        /// is on and the pipes conflict; the proximity style follows under the same rule. Next
        /// comes the profile style when a profile view is set, and otherwise the plan style. If
        /// reading the settings or crossing throws, the plan style is returned.
        /// </summary>
        public ICrossingLabelStyle Style
        {
            get
            {
                ICrossingLabelStyle style = this.PlanStyle;
                try
                {
                    if (CrossingPipeLabelSettings.ConflictChangeStyle && PipesConflict)
                    {
                        return ConflictStyle;
                    }
                    else if (CrossingPipeLabelSettings.ProximityChangeStyle && PipesInProximity)
                    {
                        return ProximityStyle;
                    }
                    else if (!ProfileViewId.IsNull)
                    {
                        return ProfileStyle;
                    }
                }
                catch (Exception)
                {
                }
                return style;
            }
            // The setter writes to the slot the getter would read right now. A value set while the
            // pipes conflict therefore becomes ConflictStyle, and PlanStyle keeps its old value.
            // The base Style is updated as well.
            set
            {
                if (CrossingPipeLabelSettings.ConflictChangeStyle && PipesConflict)
                {
                    ConflictStyle = value;
                }
                else if  (CrossingPipeLabelSettings.ProximityChangeStyle && PipesInProximity)
                {
                    ProximityStyle = value;
                }
                else if (!ProfileViewId.IsNull)
                {
                    ProfileStyle = value;
                }
                else
                {
                    PlanStyle = value;
                }
                base.Style = value;
            }
        }

        /// <summary>
        /// This is an explicit interface implementation. A style that is not an ICrossingLabelStyle
        /// becomes null through the as cast. Unlike the public setter, this one also marks the
        /// label modified when it is not loading.
        /// </summary>
        IStyle ILabelBase.Style
        {
            get
            {
                return this.Style;
            }
            set
            {
                this.Style = value as ICrossingLabelStyle;
                if (!_isLoading)
                {
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// The four style slots are stored and persisted separately under their own keys; Style
        /// only chooses among them.
        /// </summary>
        [DataSerialize("PlanStyle")]
        public ICrossingLabelStyle PlanStyle { get; set; }

        [DataSerialize("ProfileStyle")]
        public ICrossingLabelStyle ProfileStyle { get; set; }

        [DataSerialize("ProximityStyle")]
        public ICrossingLabelStyle ProximityStyle { get; set; }
        [DataSerialize("ConflictStyle")]
        public ICrossingLabelStyle ConflictStyle { get; set; }

        /// <summary>
        /// An alias for the base ObjectId of the drawn multileader, used by the xdata and
        /// event-handler helpers.
        /// </summary>
        public ObjectId MLeaderId { get => ObjectId; }

        /// <summary>
        /// Pipe1 is the higher pipe and Pipe2 the lower one; both are null when the crossing cannot
        /// be found.
        /// </summary>
        public IPipe Pipe1
        {
            get
            {
                if (PipeCrossing == null) return null;
                return PipeCrossing.HigherPipe;
            }
        }

        public IPipe Pipe2
        {
            get
            {
                if (PipeCrossing == null) return null;
                return PipeCrossing.LowerPipe;
            }
        }

        /// <summary>
        /// The setter ignores assignments, so the location always comes from the crossing and is
        /// null without one.
        /// </summary>
        public IPoint CrossingLocation
        {
            get
            {
                if (PipeCrossing == null) return null;
                return PipeCrossing.CrossingLocation;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns ObjectId.Null when there is no crossing. Otherwise the crossing's pipe is cast
        /// to the concrete Pipe type to reach its id.
        /// </summary>
        public ObjectId HigherPipeId
        {
            get
            {
                if (PipeCrossing == null) return ObjectId.Null;
                return (PipeCrossing.HigherPipe as Pipe).ObjectId;
            }
        }

        public ObjectId LowerPipeId
        {
            get
            {
                if (PipeCrossing == null) return ObjectId.Null;
                return (PipeCrossing.LowerPipe as Pipe).ObjectId;
            }
        }

        /// <summary>
        /// Returns the rounded elevation from HigherPipeElevation as text. AllCaps upper-cases it,
        /// which only changes non-numeric text such as NaN. When ShowUnitsHighLowElev is set, the
        /// drawing units suffix is appended.
        /// </summary>
        public string HigherPipeElevationString
        {
            get
            {
                if (PipeCrossing == null) return "";
                string elevation = HigherPipeElevation.ToString();
                if (CrossingPipeLabelSettings != null)
                {
                    if (CrossingPipeLabelSettings.AllCaps == true) elevation = elevation.ToUpper();
                    if (CrossingPipeLabelSettings.ShowUnitsHighLowElev == true) elevation += GenC3DFunctions.GetDwgUnitsSuffix();
                }
                return elevation;
            }
        }

        /// <summary>
        /// Without settings, the invert elevation is rounded to 2 places. Otherwise the HighPipe
        /// mode is used and rounded to the settings precision, so 101.2468 at precision 2 gives
        /// 101.25. NaN means the crossing could not be found.
        /// </summary>
        public double HigherPipeElevation
        {
            get
            {
                if (PipeCrossing == null) return double.NaN;
                if (CrossingPipeLabelSettings == null)
                {
                    return Math.Round(PipeCrossing.GetHigherPipeElevation(Settings.Enums.AlignMode.Invert), 2);
                }
                return Math.Round(PipeCrossing.GetHigherPipeElevation(CrossingPipeLabelSettings.HighPipe), CrossingPipeLabelSettings.Precision);
            }
        }

        /// <summary>
        /// Uses the part size name or the description depending on UsePartSizeName; without
        /// settings it uses the part size name. "mm" becomes "[mm]", so "300mm PVC" becomes
        /// "300[mm] PVC". Replace is case-sensitive, so "MM" is left unchanged.
        /// </summary>
        public string HigherPipeDescription
        {
            get
            {
                if (PipeCrossing == null) return "";
                Pipe pipe = (PipeCrossing.HigherPipe as Pipe);
                string higherPipeDescription = "";
                if (CrossingPipeLabelSettings != null)
                {
                    if (CrossingPipeLabelSettings.UsePartSizeName == true)
                    {
                        higherPipeDescription = pipe.PartSizeName.Replace("mm", "[mm]");
                    }
                    else
                    {
                        higherPipeDescription = pipe.Description.Replace("mm", "[mm]");
                    }
                }
                else
                {
                    higherPipeDescription = pipe.PartSizeName.Replace("mm", "[mm]");
                }
                return higherPipeDescription;
            }
        }

        public string HigherPipeName
        {
            get
            {
                if (PipeCrossing == null) return "";
                return PipeCrossing.HigherPipe.Name;
            }
        }

        /// <summary>
        /// Applies the same rules as HigherPipeDescription to the lower pipe.
        /// </summary>
        public string LowerPipeDescription
        {
            get
            {
                if (PipeCrossing == null) return "";
                Pipe pipe = (PipeCrossing.LowerPipe as Pipe);
                string higherPipeDescription = "";
                if (CrossingPipeLabelSettings != null)
                {
                    if (CrossingPipeLabelSettings.UsePartSizeName == true)
                    {
                        higherPipeDescription = pipe.PartSizeName.Replace("mm", "[mm]");
                    }
                    else
                    {
                        higherPipeDescription = pipe.Description.Replace("mm", "[mm]");
                    }
                }
                else
                {
                    higherPipeDescription = pipe.PartSizeName.Replace("mm", "[mm]");
                }
                return higherPipeDescription;
            }
        }

        public string LowerPipeName
        {
            get
            {
                if (PipeCrossing == null) return "";
                return PipeCrossing.LowerPipe.Name;
            }
        }

        /// <summary>
        /// Unlike the higher pipe string, this getter does not check for a crossing. Without one,
        /// LowerPipeElevation is NaN and the text is the string form of NaN.
        /// </summary>
        public string LowerPipeElevationString
        {
            get
            {
                string elevation = LowerPipeElevation.ToString();
                if (CrossingPipeLabelSettings != null)
                {
                    if (CrossingPipeLabelSettings.AllCaps == true) elevation = elevation.ToUpper();
                    if (CrossingPipeLabelSettings.ShowUnitsHighLowElev == true) elevation += GenC3DFunctions.GetDwgUnitsSuffix();
                }
                return elevation;
            }
        }

        /// <summary>
        /// Mirrors HigherPipeElevation: invert rounded to 2 places without settings, otherwise the
        /// LowPipe mode rounded to the settings precision.
        /// </summary>
        public double LowerPipeElevation
        {
            get
            {
                double elevation = double.NaN;
                if (PipeCrossing == null)
                {
                    return elevation;
                }
                if (CrossingPipeLabelSettings == null)
                {
                    elevation = PipeCrossing.GetLowerPipeElevation(Settings.Enums.AlignMode.Invert);
                    return Math.Round(elevation, 2);
                }
                elevation = PipeCrossing.GetLowerPipeElevation(CrossingPipeLabelSettings.LowPipe);
                return Math.Round(elevation, CrossingPipeLabelSettings.Precision);
            }
        }

        /// <summary>
        /// Persisted under "Number". Values of 0 or below count as unnumbered:
        /// CrossingNumberAsString returns empty for them and CompareTo does not order them.
        /// </summary>
        [DataSerialize("Number")]
        public int CrossingNumber
        {
            get
            {
                return _crossingNumber;
            }
            set
            {
                _crossingNumber = value;
                if (!_isLoading)
                {
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Returns empty for 0 or negative numbers. Otherwise the number is padded by
        /// Formatting.LeadingDigits using CounterLeadingZero, or 0 when that setting is null.
        /// </summary>
        public string CrossingNumberAsString
        {
            get
            {
                if (CrossingNumber > 0)
                {
                    return Formatting.LeadingDigits(CrossingNumber, CrossingPipeLabelSettings.CounterLeadingZero ?? 0);
                }
                return "";
            }
        }

        /// <summary>
        /// Returns NaN when the crossing cannot be found; otherwise it is the crossing's own
        /// separation value.
        /// </summary>
        public double SeparationDistance
        {
            get
            {
                double dist = double.NaN;
                if (PipeCrossing != null)
                {
                    dist = PipeCrossing.SeparationDistance;
                }
                return dist;
            }
        }

        /// <summary>
        /// Returns the none keyword when no alignment is set, so the xdata written by UpdateXData
        /// always has a value in this position.
        /// </summary>
        public string AlignmentHandle
        {
            get
            {
                if (!AlignmentId.IsNull)
                {
                    return GenAlignmentFunctions.GetAlignmentHandle(AlignmentId);
                }
                return Keywords.KeywordNone;
            }
        }

        /// <summary>
        /// Same rule as AlignmentHandle: the surface handle, or the none keyword when SurfaceId is
        /// null.
        /// </summary>
        public string SurfaceHandle
        {
            get
            {
                if (!SurfaceId.IsNull)
                {
                    return GenSurfaceFunctions.GetSurfaceHandle(SurfaceId);
                }
                return Keywords.KeywordNone;
            }
        }

        /// <summary>
        /// Returns NaN when the crossing or the alignment wrapper is missing.
        /// </summary>
        public double AlignmentStation
        {
            get
            {
                if ((PipeCrossing != null) && (Alignment != null))
                {
                    return Alignment.StationOffsetAtPoint(CrossingLocation).Item1;
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Builds the station line. It starts with the station keyword and the station in station
        /// format. Depending on the settings, it adds the offset size with drawing units and an R
        /// or L side. For example, with precision 2 an offset of -3.456 shows 3.46, the units text
        /// and " L". It is empty when station labelling is off, no alignment is set or the station
        /// is NaN.
        /// </summary>
        public string AlignmentStationOffsetString
        {
            get
            {
                string stationOffsetString = Keywords.KeywordStation + ": ";
                if (this.PipeCrossing == null) return "";
                if (CrossingPipeLabelSettings.LabelAlignmentStation == true)
                {
                    if (!AlignmentId.IsNull)
                    {
                        double station = 0;
                        double offset = 0;
                        string offsetSide = "";
                        GenAlignmentFunctions.GetAlignmentStationAtPoint(AlignmentId, PipeCrossing.CrossingLocation.AsPoint3d, ref station, ref offset);
                        if (double.IsNaN(station) == false)
                        {
                            if (CrossingPipeLabelSettings.LabelAlignmentOffset == true)
                            {
                                if (CrossingPipeLabelSettings.LabelAlignmentSide == true)
                                {
                                    // Only positive offsets are marked R. Zero and negative
                                    // offsets get L, and a NaN offset gets no side at all.
                                    if (offset > 0)
                                    {
                                        offsetSide = " R";
                                    }
                                    else
                                    {
                                        offsetSide = " L";
                                    }
                                    if (Double.IsNaN(offset)) offsetSide = "";
                                    stationOffsetString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision) + " " + (!double.IsNaN(offset) ? Formatting.CorrectPrecision((Math.Round((Math.Abs(offset)), CrossingPipeLabelSettings.Precision)), CrossingPipeLabelSettings.Precision) : "") + GenC3DFunctions.GetDwgUnitsLength() + offsetSide;
                                }
                                else
                                {
                                    stationOffsetString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision) + " " + (!double.IsNaN(offset) ? Formatting.CorrectPrecision((Math.Round((Math.Abs(offset)), CrossingPipeLabelSettings.Precision)), CrossingPipeLabelSettings.Precision) : "") + GenC3DFunctions.GetDwgUnitsLength();
                                }
                            }
                            else
                            {
                                stationOffsetString += Formatting.ConvertToStation(station, CrossingPipeLabelSettings.Precision);
                            }
                        }
                        else
                        {
                            stationOffsetString = "";
                        }
                    }
                    else
                    {
                        stationOffsetString = "";
                    }
                }
                else
                {
                    stationOffsetString = "";
                }
                return stationOffsetString;
            }
        }

        public double AlignmentOffset
        {
            get
            {
                if ((PipeCrossing != null) && (Alignment != null))
                {
                    return Alignment.StationOffsetAtPoint(CrossingLocation).Item2;
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Unlike the station line, a zero offset gives an empty side here. NaN or a missing
        /// alignment also give an empty string.
        /// </summary>
        public string AlignmentSide
        {
            get
            {
                if (!AlignmentId.IsNull)
                {
                    if (!double.IsNaN(AlignmentOffset))
                    {

                        if (AlignmentOffset > 0)
                        {
                            return "R";
                        }
                        else if (AlignmentOffset < 0)
                        {
                            return "L";
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Read through GenSurfaceFunctions with SurfaceId, not through the cached Surface wrapper;
        /// NaN when the crossing cannot be found.
        /// </summary>
        public double SurfaceElevation
        {
            get
            {
                if (PipeCrossing != null)
                {
                    return GenSurfaceFunctions.GetSurfaceElevationAtPoint(SurfaceId, PipeCrossing.CrossingLocation.AsPoint3d);
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Returns empty when surface labelling is off, no surface is set or the elevation is NaN.
        /// Otherwise it is the surface and elevation keywords followed by the elevation, rounded
        /// and formatted to the settings precision.
        /// </summary>
        public string SurfaceElevationString
        {
            get
            {
                string elevString = "";
                if (this.PipeCrossing == null) return "";
                if (CrossingPipeLabelSettings.LabelSurfaceElevation == true)
                {
                    if (!SurfaceId.IsNull)
                    {
                        if (!double.IsNaN(SurfaceElevation))
                        {
                            elevString = Keywords.KeywordSurface + " " + Keywords.KeywordElevation + ": ";
                            elevString += Formatting.CorrectPrecision(Math.Round(SurfaceElevation, CrossingPipeLabelSettings.Precision), CrossingPipeLabelSettings.Precision);
                        }
                    }
                    else
                    {
                        elevString = "";
                    }
                }
                return elevString;
            }
        }

        /// <summary>
        /// The three crossing flags are false when the crossing cannot be found, so the conflict
        /// and proximity styles are not chosen then.
        /// </summary>
        public bool PipesCross
        {
            get
            {
                if (PipeCrossing == null) return false;
                return PipeCrossing.PipesCross;
            }
        }

        public bool PipesConflict
        {
            get
            {
                if (PipeCrossing == null) return false;
                return PipeCrossing.PipesConflict;
            }
        }

        public bool PipesInProximity
        {
            get
            {
                if (PipeCrossing == null) return false;
                return PipeCrossing.PipesInProximity;
            }
        }

        /// <summary>
        /// _isLoading starts true, so setters run by constructors and loaders do not mark the label
        /// modified. Each constructor sets it to false at its end.
        /// </summary>
        private int _crossingNumber;
        private bool _isLoading = true;

        /// <summary>
        /// Hides the base Exists. Here a label exists when its multileader id is set and not
        /// erased.
        /// </summary>
        internal new bool Exists
        {
            get
            {
                return !ObjectId.IsNull && !ObjectId.IsErased;
            }
        }

        /// <summary>
        /// True when the crossing it belongs to has a location; the crossing is read without a null
        /// check.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                return (PipeCrossing.CrossingLocation != null);
            }
        }

        /// <summary>
        /// Keep defaults to true. UpdateMLeader uses it to separate a label whose pipes no longer
        /// cross but still exist from one that can be dropped. LabelErasedHandler removes an erased
        /// label from its crossing only when Keep is false.
        /// </summary>
        private bool _keep = true;
        public bool Keep
        {
            get
            {
                if (HigherPipeId.IsErased || LowerPipeId.IsErased) return false; //If the mleader still exists with no pipes attached nothing is keeping it from being deleted.
                return _keep;
            }
            set
            {
                _keep = value;
            }
        }

        /// <summary>
        /// Persisted under "PView". The value is the profile view's handle text, or the none
        /// keyword for a plan label.
        /// </summary>
        [DataSerialize("PView")]
        public string ProfileViewHandle
        {
            get
            {
                if (ProfileViewId != ObjectId.Null)
                {
                    return ProfileViewId.Handle.ToString();
                }
                return Keywords.KeywordNone;
            }
        }

        /// <summary>
        /// Set by property setters after loading and by OnModified, and cleared by ToXRecord.
        /// </summary>
        public bool IsModified { get; private set; } = false;

        #endregion

        /// <summary>
        /// Ids of the surface, alignment and profile view the label refers to; ObjectId.Null means
        /// none. Throughout this class, a null ProfileViewId is what marks a label as a plan label.
        /// </summary>
        public ObjectId AlignmentId { get; set; } = ObjectId.Null;
        public ObjectId SurfaceId { get; set; } = ObjectId.Null;
        public ObjectId ProfileViewId { get; set; } = ObjectId.Null;

        #endregion

        #region Constructors

        /// <summary>
        /// Only registers the resolvers: no crossing id, styles or leader are set here.
        /// </summary>
        private CrossingLabel() //Used by undo functions
        {
            RegisterDefaultHandlers();
            _isLoading = false;
        }

        /// <summary>
        /// Creates and draws a new label, and the order of steps matters. Settings and ids must be
        /// set before CreateMLeader, because Style depends on ProfileViewId and on the settings.
        /// _isLoading is still true during CreateMLeader, so its OnModified call does not reach the
        /// crossing. Afterwards the label is added to the crossing and subscribed to undo and redo
        /// events.
        /// </summary>
        public CrossingLabel(IPipeCrossing crossing, ICrossingLabelStyle style, Settings.SettingsCrossingPipeLabel labelSettings, Settings.SettingsGlobals globalSettings, ObjectId? surfId = null, ObjectId? alignId = null, ObjectId? PVId = null, ICrossingLabelStyle conflictStyle = null, ICrossingLabelStyle proximityStyle = null)
        {
            RegisterDefaultHandlers();
            // Passed settings go straight into the caches, so the style lookups and text
            // generation below use them. A null value falls back to the application settings on
            // first read.
            _pipeCrossingLabelSettings = labelSettings;
            _globalSettings = globalSettings;
            this.pipeCrossingId = crossing.ID;
            // With a profile view, the given style fills ProfileStyle; otherwise it fills
            // PlanStyle. The other slot stays null.
            if (PVId != null)
            {
                this.ProfileStyle = style;
            }
            else
            {
                this.PlanStyle = style;
            }
            base.Style = style;
            // Conflict and proximity styles that are not passed in are looked up by the style
            // names stored in the settings. If no style matches, the slot stays null.
            if (conflictStyle == null)
            {
                this.ConflictStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.Name == CrossingPipeLabelSettings.ConflictStyleName) as ICrossingLabelStyle;
            }
            else
            {
                this.ConflictStyle = conflictStyle;
            }
            if (proximityStyle == null)
            {
                this.ProximityStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.Name == CrossingPipeLabelSettings.ProximityStyleName) as ICrossingLabelStyle;
            }
            else
            {
                this.ProximityStyle = proximityStyle;
            }
            SurfaceId = (surfId != null ? (ObjectId)surfId : ObjectId.Null);
            AlignmentId = (alignId != null ? (ObjectId)alignId : ObjectId.Null);
            ProfileViewId = (PVId != null ? (ObjectId)PVId : ObjectId.Null);
            // The number comes from the passed settings, which are advanced in memory but not
            // saved here.
            CrossingNumber = GetNextCrossingLabelNumber(labelSettings);
            CreateMLeader();
            crossing.AddLabel(this);
            AddHandlers();
            _isLoading = false;
        }

        /// <summary>
        /// Rebuilds a label from an existing multileader and its xdata. The counter and the
        /// surface, alignment and profile view handles are read before RemoveXDATA clears the
        /// xdata, so the data moves into this object. A missing counter gets the next number from
        /// the application settings, which are then saved.
        /// </summary>
        public CrossingLabel(ObjectId mleaderId, IPipeCrossing crossing) : base(mleaderId)
        {
            RegisterDefaultHandlers();
            _cachedCrossing = crossing;
            this.pipeCrossingId = crossing.ID;
            string CounterHandle = PipeNetworkTools.GenPipeNetworkFunctions.XDATAGetAssociatedCounter(this.MLeaderId, Globals.AppData);
            if (CounterHandle != null)
            {
                CrossingNumber = Int32.Parse(CounterHandle);
            }
            else
            {
                CrossingNumber = GetNextCrossingLabelNumber();
            }
            this.SurfaceId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(PipeNetworkTools.GenPipeNetworkFunctions.XDATAGetAssociatedSurface(this.ObjectId, Globals.AppData));
            this.AlignmentId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(PipeNetworkTools.GenAlignmentFunctions.XDATAGetAssociatedAlignHandle(this.ObjectId, Globals.AppData.AppName));
            this.ProfileViewId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(PipeNetworkTools.GenPipeNetworkFunctions.XDATAGetAssociatedPVIEWHandle(this.ObjectId, Globals.AppData));
            // Handlers are attached only to a drawn leader. Failures here are ignored, so the
            // label is still constructed.
            try
            {
                if (this.IsDrawn)
                {
                    AddHandlers();
                }
            }
            catch (Exception)
            {
            }
            PipeNetworkTools.GenPipeNetworkFunctions.RemoveXDATA(mleaderId, Globals.AppData);
            _isLoading = false;
        }

        /// <summary>
        /// Loads a label from a result buffer of "key|hexvalue" strings. Each entry is parsed
        /// separately, and a failure skips only that entry. Handle keys (ID, Surface, Alignment,
        /// PView) are ignored for values of 0 or less. "Number" is parsed as a decimal integer
        /// rather than hex. For example, "Surface|2A" gives handle value 42.
        /// </summary>
        public CrossingLabel(ResultBuffer xdata)
        {
            var rb = xdata.GetEnumerator();
            while (rb.MoveNext())
            {
                TypedValue tv = rb.Current;
                string[] keyValue;
                try
                {
                    string resultBufferValue;
                    resultBufferValue = tv.Value as string;
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                    {
                        keyValue = resultBufferValue.Split('-');
                    }
                    if (resultBufferValue.Contains("|"))
                    {
                        string[] keyValuePair = resultBufferValue.Split('|');
                        long intValue = long.Parse(keyValuePair[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                        string keyValue0 = keyValuePair[0];
                        switch(keyValue0)
                        {
                            // For the ID entry, the counter is taken from the leader's xdata when
                            // present; otherwise a new number is drawn. If the handle does not
                            // resolve to an id, the rest of the entry is skipped.
                            case "ID":               
                                if (intValue <= 0) break;
                                Handle mleaderHandle = new Handle(intValue);
                                ObjectId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(mleaderHandle);
                                if (ObjectId == ObjectId.Null) break;
                                string CounterHandle = PipeNetworkTools.GenPipeNetworkFunctions.XDATAGetAssociatedCounter(this.MLeaderId, Globals.AppData);
                                if (CounterHandle != null)
                                {
                                    CrossingNumber = Int32.Parse(CounterHandle);
                                }
                                else
                                {
                                    CrossingNumber = GetNextCrossingLabelNumber();
                                }
                                break;
                            case "CrossingID":
                                pipeCrossingId = intValue;
                                break;
                            case "Surface":
                                if (intValue <= 0) break;
                                Handle surfaceHandle = new Handle(intValue);
                                SurfaceId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(surfaceHandle);
                                break;
                            case "Alignment":
                                if (intValue <= 0) break;
                                Handle alignmentHandle = new Handle(intValue);
                                AlignmentId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(alignmentHandle);
                                break;
                            case "PView":
                                if (intValue <= 0) break;
                                Handle profileViewHandle = new Handle(intValue);
                                ProfileViewId = PipeNetworkTools.GenACADFunctions.GetObjectIdFromHandle(profileViewHandle);
                                break;
                            // Entries are applied in buffer order, so a Number entry after the ID
                            // entry replaces the counter that the ID entry set.
                            case "Number":
                                CrossingNumber = Int32.Parse(keyValuePair[1]);
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {}
            }
            if (this.IsDrawn)
            {
                AddHandlers();
            }
            _isLoading = false;
        }

        /// <summary>
        /// Builds a label around an existing multileader from handles, as the Xrecord conversion
        /// below does. Handles become ids, the xdata is removed and handlers are attached, but no
        /// leader is drawn.
        /// </summary>
        public CrossingLabel(ObjectId mLeaderId, IPipeCrossing crossing, ICrossingLabelStyle style = null, Handle? surfId = null, Handle? alignId = null, Handle? PVId = null, int? counter = null) : base(mLeaderId)
        {
            RegisterDefaultHandlers();
            this.pipeCrossingId = crossing.ID;
            // As in the main constructor, the given style fills ProfileStyle when a profile view
            // handle is passed and PlanStyle otherwise.
            if (PVId != null)
                this.ProfileStyle = style;
            else
                this.PlanStyle = style;
            base.Style = style;
            SurfaceId = (surfId != null ? PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId((Handle)surfId) : ObjectId.Null);
            AlignmentId = (alignId != null ? PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId((Handle)alignId) : ObjectId.Null);
            ProfileViewId = (PVId != null ? PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId((Handle)PVId) : ObjectId.Null);
            // A counter that is passed in is used as is. Otherwise the next number comes from the
            // application settings, which are then saved.
            CrossingNumber = (counter != null ? (int)counter : GetNextCrossingLabelNumber());
            PipeNetworkTools.GenPipeNetworkFunctions.RemoveXDATA(mLeaderId, Globals.AppData);              //Remove Xdata, which exists in AutoCAD, not Civil3D
            AddHandlers();
            this._isLoading = false;
        }

        #endregion

        #region Conversion Operators

        /// <summary>
        /// Writes the label as "key=value" ASCII entries. ID and PView are written as decimal
        /// handle values, while Surface and Alignment use their handle text. Style entries hold
        /// style IDs. Optional entries are omitted when unset, and Number is written only when it
        /// is 0 or more.
        /// </summary>
        public static implicit operator Xrecord(CrossingLabel label)
        {
            Xrecord xrecord = new Xrecord();
            ResultBuffer xdata = new ResultBuffer();
            // The ID entry is always written. The other entries appear only when set, so a reader
            // must cope with any of them being absent.
            xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ID=" + label.ID.ToString()));
            if (label.PipeCrossing != null)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("Crossing=" + label.PipeCrossing.ID.ToString())));
            if (label.PlanStyle != null)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("PlanStyle=" + label.PlanStyle.ID.ToString())));
            if (label.ProfileStyle != null)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("ProfileStyle=" + label.ProfileStyle.ID.ToString())));
            if (label.ConflictStyle != null)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("ConflictStyle=" + label.ConflictStyle.ID.ToString())));
            if (label.ProximityStyle != null)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("ProximityStyle=" + label.ProximityStyle.ID.ToString())));
            if (!label.SurfaceId.IsNull)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("Surface=" + label.Surface.Handle.ToString())));
            if (!label.AlignmentId.IsNull)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("Alignment=" + label.Alignment.Handle.ToString())));
            if (!label.ProfileViewId.IsNull)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("PView=" + label.ProfileViewId.Handle.Value.ToString())));
            if (label.CrossingNumber >= 0)
                xdata.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, ("Number=" + label.CrossingNumber.ToString())));

            xrecord.Data = xdata;
            return xrecord;
        }

        /// <summary>
        /// Reads the entries written above by key prefix. Each Substring offset equals the prefix
        /// length including "=", for example 10 for "PlanStyle=". The keys Style, ProfileView and
        /// Counter are accepted as well. counter starts at -1 and is always passed on, so a record
        /// with neither Number nor Counter yields CrossingNumber -1.
        /// </summary>
        public static explicit operator CrossingLabel(Xrecord data)
        {
            CrossingLabel label = null;
            if (data != null)
            {
                ObjectId id = ObjectId.Null;
                PipeCrossing pipeCrossing = null;
                long crossingId = 0;
                int counter = -1;
                ICrossingLabelStyle planStyle = null;
                ICrossingLabelStyle profileStyle = null;
                ICrossingLabelStyle conflictStyle = null;
                ICrossingLabelStyle proximityStyle = null;

                ResultBuffer xdata = data.Data;
                Handle? surfId = null;
                Handle? alignId = null;
                Handle? PVId = null;
                foreach (TypedValue value in xdata)
                {
                    // Trim removes the characters I, D and = from both ends rather than cutting a
                    // fixed prefix. The remainder is parsed as a decimal handle value.
                    if (value.Value.ToString().StartsWith("ID"))
                    {
                        id = PipeNetworkToolsCore.Classes.AutoCAD.GetObjectId(new Handle(Int32.Parse(value.Value.ToString().Trim("ID=".ToCharArray()))));
                    }
                    if (value.Value.ToString().StartsWith("Crossing"))
                    {
                        crossingId = long.Parse(value.Value.ToString().Trim("Crossing=".ToCharArray()));
                        pipeCrossing = CysaVia.CysaVia.CrossingsCollection.Where(x => x.ID == crossingId).FirstOrDefault() as PipeCrossing;
                    }
                    if (value.Value.ToString().StartsWith("Style"))
                    {
                        planStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(value.Value.ToString().Substring(6))) as CrossingLabelStyle;
                    }
                    if (value.Value.ToString().StartsWith("PlanStyle"))
                    {
                        planStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(value.Value.ToString().Substring(10))) as CrossingLabelStyle;
                    }
                    if (value.Value.ToString().StartsWith("ProfileStyle"))
                    {
                        profileStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(value.Value.ToString().Substring(13))) as CrossingLabelStyle;
                    }
                    if (value.Value.ToString().StartsWith("ConflictStyle"))
                    {
                        conflictStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(value.Value.ToString().Substring(14))) as CrossingLabelStyle;
                    }
                    if (value.Value.ToString().StartsWith("ProximityStyle"))
                    {
                        proximityStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(value.Value.ToString().Substring(15))) as CrossingLabelStyle;
                    }
                    if (value.Value.ToString().StartsWith("Surface"))
                    {
                        surfId = new Handle(Int32.Parse(value.Value.ToString().Substring(8)));
                    }
                    if (value.Value.ToString().StartsWith("Alignment"))
                    {
                        alignId = new Handle(Int32.Parse(value.Value.ToString().Substring(10)));
                    }
                    if (value.Value.ToString().StartsWith("ProfileView"))
                    {
                        PVId = new Handle(Int32.Parse(value.Value.ToString().Substring(12)));
                    }
                    if (value.Value.ToString().StartsWith("PView"))
                    {
                        PVId = new Handle(Int32.Parse(value.Value.ToString().Substring(6)));
                    }
                    if (value.Value.ToString().StartsWith("Counter"))
                    {
                        counter = Int32.Parse(value.Value.ToString().Substring(8));
                    }
                    if (value.Value.ToString().StartsWith("Number"))
                    {
                        counter = Int32.Parse(value.Value.ToString().Substring(7));
                    }
                }
                // The plan style takes precedence over the profile style for the constructor's
                // style argument. The constructor stores it as ProfileStyle when PVId is set.
                // Conflict and proximity styles are assigned after construction through the
                // initializer.
                label = new CrossingLabel(id, pipeCrossing, planStyle ?? profileStyle, surfId, alignId, PVId, counter)
                {
                    ConflictStyle = conflictStyle,
                    ProximityStyle = proximityStyle
                };
            }
            return label;
        }

        #endregion

        #region ModifiedEventHandler

        /// <summary>
        /// Notifies the owning crossing and the base only after loading and only when no other
        /// event is being handled. The _handlingEvent flag blocks re-entry if the crossing's
        /// notification leads back here. IsModified is set after both notifications.
        /// </summary>
        protected override void OnModified(EventArgs e)
        {
            if (!_isLoading && !_handlingEvent)
            {
                _handlingEvent = true;
                PipeCrossing crossing = this.PipeCrossing as PipeCrossing;
                if (crossing != null)
                {
                    crossing.OnModified();
                }
                base.OnModified(e);
                IsModified = true;
                _handlingEvent = false;
            }
        }
        #endregion

        #region Label Convert
        /// <summary>
        /// Tries to turn plain text already on the multileader into a new label style whose content
        /// uses property codes, then assigns that style. Lines are recognised by keywords (station,
        /// surface elevation) or by matching pipe names. Numbers in them are replaced by property
        /// codes whose precision is taken from the digits shown. It runs only when
        /// AttemptConvertToStyle is on and no conversion is already in progress.
        /// </summary>
        public void ConvertContentToStyle(IPipeCrossing crossing)
        {
            if (!ObjectId.IsNull)
            {
                if (CrossingPipeLabelSettings != null && CrossingPipeLabelSettings.AttemptConvertToStyle && !_isConvertingLabel)
                {
                    _isConvertingLabel = true;
                    ICrossingLabelStyle newStyle = new CrossingLabelStyle();
                    try
                    {
                        MLeader mleader = new MLeader(ObjectId);

                        //Set some Label stuff.
                        newStyle.LabelRotation = mleader.Rotation;
                        // Rotation, multileader style name and layer are copied from the existing
                        // leader, so the new style reproduces its look. The style type is set to
                        // Plan.
                        newStyle.AcadObjectStyleName = mleader.StyleName;
                        newStyle.StyleType = StyleType.Plan;
                        newStyle.LabelLayerName = mleader.Layer.Name;

                        //Setup New Style Name
                        int styleNameApp = 1;
                        // Picks a name by appending a count, which rises each time an existing
                        // style name contains the current candidate. For example, with styles
                        // carrying counts 1 and 2 in that order, the candidate goes from 1 to 2 to
                        // 3.
                        string newStyleName = MessageStrings.MessageStyleConverted + " " + styleNameApp.ToString();
                        foreach (ICrossingLabelStyle style in StylesCollections.CrossingLabelStylesCollection)
                        {
                            if (style.Name.Contains(newStyleName))
                            {
                                styleNameApp++;
                            }
                            newStyleName = MessageStrings.MessageStyleConverted + " " + styleNameApp.ToString();
                        }
                        newStyle.Name = newStyleName;
                        newStyle.LabelContent = "";

                        //Gather strings for index choosing
                        string[] labelContents = mleader.Content.Split(Environment.NewLine.ToCharArray());
                        // IsUpperCase returns true, false or null. The case codes below treat null
                        // as mixed case.
                        bool? upperCase = Formatting.IsUpperCase(mleader.Content);
                        string numberString = "";
                        string alignStation = "";
                        string hpElevString = "";
                        string lpElevString = "";
                        string separationString = "";
                        string surfString = "";
                        foreach (string line in labelContents)
                        {
                            // Matches ignore case, and when several lines match, the later line
                            // replaces the earlier one.
                            if (line.Contains(Keywords.KeywordStation + ": ", StringComparison.OrdinalIgnoreCase))
                            {
                                alignStation = line;
                            }
                            if (line.Contains(Keywords.KeywordSurface + " " + Keywords.KeywordElevation + ": ", StringComparison.OrdinalIgnoreCase))
                            {
                                surfString = line;
                            }
                            // A line is taken as a pipe line when it contains that pipe's part
                            // size name or (non-empty) description, ignoring case. If both pipes
                            // share a part size, the same line can be chosen for both.
                            if (line.Contains(crossing.HigherPipe.PartSizeName, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(crossing.HigherPipe.Description) && line.Contains(crossing.HigherPipe.Description, StringComparison.OrdinalIgnoreCase)))
                            {
                                hpElevString = line;
                            }
                            if (line.Contains(crossing.LowerPipe.PartSizeName, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(crossing.LowerPipe.Description) && line.Contains(crossing.LowerPipe.Description, StringComparison.OrdinalIgnoreCase)))
                            {
                                lpElevString = line;
                            }
                        }
                        // Check if last line is separation distance or unknown (0 being first and -1 being last).
                        if (labelContents[0] != alignStation && labelContents[0] != surfString && labelContents[0] != hpElevString)
                        {
                            // The first line counts as the number line unless it is the station,
                            // surface or higher pipe line.
                            numberString = labelContents[0];
                        }
                        // The last line counts as separation unless it is the lower pipe line.
                        if (labelContents[labelContents.Length - 1] != lpElevString)
                        {
                            separationString = labelContents[labelContents.Length - 1];
                        }

                        #region Number
                        if (!string.IsNullOrEmpty(numberString))
                        {
                            try
                            {
                                // Example: numberString "CROSSING #007" with CrossingNumber 7. idx
                                // is 12 and max stays 4, then becomes 3. The three characters from
                                // index 9, "#00", hold two zeros, so newMax is 2. Codes starting
                                // with PR get PR2 and other P codes get P0. The text from index
                                // 10, "007", is replaced by the property code, giving "CROSSING #"
                                // followed by that code.
                                if (CrossingNumber > 0)
                                {
                                    //Number Length Dynamic
                                    int idx = numberString.LastIndexOf(CrossingNumber.ToString());
                                    int max = 4;
                                    // When the number sits within the first four characters, the
                                    // window shrinks so that it starts at index 0.
                                    if (idx <= max) max = idx;
                                    string value = numberString.Substring(idx - max, max); // data contains the current "4 digit" value
                                    max = max - CrossingNumber.ToString().Length;
                                    int newMax = 0;
                                    for (int i = 0; i < max; i++)
                                    {
                                        if (numberString.Substring((idx - max) + i, 1) == "0") newMax++;
                                    }
                                    TelleRex.Objects.Labels.Property numberProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.CrossingNumber, CrossingNumber);
                                    string[] propertyCodes = numberProperty.RawCodes;
                                    string updateValue = "";
                                    for (int i = 0; i < propertyCodes.Count(); i++)
                                    {
                                        if (propertyCodes[i].StartsWith("PR"))
                                        {
                                            updateValue += "PR" + newMax.ToString() + "|";
                                        }
                                        else if (propertyCodes[i].StartsWith("P"))
                                        {
                                            updateValue += "P0" + "|";
                                        }
                                        else
                                        {
                                            updateValue += propertyCodes[i] + "|";
                                        }
                                    }
                                    updateValue = updateValue.TrimEnd('|');
                                    numberProperty.UpdateValues(updateValue);

                                    numberString = numberString.Replace(numberString.Substring(idx - newMax), numberProperty.Code);
                                }
                            }
                            catch (Exception)
                            {
                                
                            }
                        }
                        #endregion
                        #region Alignment
                        if (!string.IsNullOrEmpty(alignStation))
                        {
                            try
                            {
                                TelleRex.Objects.Labels.Property stationProperty = null;
                                TelleRex.Objects.Labels.Property offsetProperty = null;
                                TelleRex.Objects.Labels.Property alignmentDirection = null;
                                // Removes the station keyword prefix and splits the rest on
                                // spaces. Each item is classified as a station (it contains +), an
                                // offset (numeric after dropping a trailing unit or side
                                // character) or the side.
                                string[] items = alignStation.Remove(0, (Keywords.KeywordStation + ": ").Length).Split(' ');
                                
                                foreach (string item in items)
                                {
                                    string value = item;
                                    if (value.Contains("+"))
                                    {
                                        //Alignment Station
                                        value = value.Replace("+", "");
                                        // Example: "1+234.56" becomes "1234.56" and parses as
                                        // 1234.56. The two digits after the point give precision 2
                                        // (7 - 4 - 1).
                                        double stationValue = double.Parse(value);
                                        stationProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.AlignmentStation, stationValue);
                                        //Precision
                                        int precisionInt = 0; // I am assuming that the location is going to be in whatever the precision is set to.

                                        if (value.Contains("."))
                                        {
                                            precisionInt = value.Length - value.IndexOf(".") - 1;
                                        }

                                        string[] propertyCodes = stationProperty.RawCodes;
                                        string updateValue = "";
                                        foreach (string propertyCode in propertyCodes)
                                        {
                                            // Only two-character codes that start with P count as
                                            // the precision code and are replaced; longer codes
                                            // pass through unchanged.
                                            if (propertyCode.StartsWith("P") && propertyCode.Length == 2)
                                            {
                                                updateValue += "P" + precisionInt.ToString() + "|";
                                            }
                                            else
                                            {
                                                updateValue += propertyCode + "|";
                                            }
                                        }
                                        updateValue = updateValue.TrimEnd('|');
                                        stationProperty.UpdateValues(updateValue);                                         
                                    }
                                    else
                                    {
                                        // A trailing non-digit, such as a unit letter, is
                                        // stripped. TrimEnd removes every trailing copy of that
                                        // character, so "3.46m" becomes "3.46".
                                        if (GenMath.IsNumeric(value.Substring(value.Length - 1)) == false)
                                        {
                                            value = value.TrimEnd(value.Substring(value.Length - 1).ToCharArray());
                                        }
                                        if (GenMath.IsNumeric(value))
                                        {
                                            //Alignment Offset
                                            double offsetValue = double.Parse(value);
                                            offsetProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.AlignmentOffset, offsetValue);
                                            //Precision
                                            int precisionInt = 0; // I am assuming that the location is going to be in whatever the precision is set to.

                                            if (value.Contains("."))
                                            {
                                                precisionInt = value.Length - value.IndexOf(".") - 1;
                                            }

                                            string[] propertyCodes = offsetProperty.RawCodes;
                                            string updateValue = "";
                                            foreach (string propertyCode in propertyCodes)
                                            {
                                                if (propertyCode.StartsWith("P") && propertyCode.Length == 2)
                                                {
                                                    updateValue += "P" + precisionInt.ToString() + "|";
                                                }
                                                else
                                                {
                                                    updateValue += propertyCode + "|";
                                                }
                                            }
                                            updateValue = updateValue.TrimEnd('|');
                                            offsetProperty.UpdateValues(updateValue);
                                        }
                                        else
                                        {
                                            //Alignment Direction
                                            alignmentDirection = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.AlignedDirection);
                                            // The side property gets a case code from the detected
                                            // case: L for lower, U for upper and P for mixed.
                                            string[] propertyCodes = alignmentDirection.RawCodes;
                                            string updateValue = "";
                                            foreach (string propertyCode in propertyCodes)
                                            {
                                                if (propertyCode.StartsWith("C"))
                                                {
                                                    if (upperCase == false)
                                                    {
                                                        updateValue += "L";
                                                    }
                                                    else if (upperCase == true)
                                                    {
                                                        updateValue += "U";
                                                    }
                                                    else
                                                    {
                                                        updateValue += "P";
                                                    }
                                                }
                                                else
                                                {
                                                    updateValue += propertyCode + "|";
                                                }
                                            }
                                        }
                                    }
                                }
                                // The line is rebuilt only when a station was found. The keyword
                                // is cased to match the original text, and the offset and side
                                // codes follow when present.
                                if (stationProperty != null)
                                {
                                    if (upperCase == true)
                                    {
                                        alignStation = Keywords.KeywordStation.ToUpper();
                                    }
                                    else if (upperCase == false)
                                    {
                                        alignStation = Keywords.KeywordStation.ToLower();
                                    }
                                    else
                                    {
                                        alignStation = Keywords.KeywordStation;
                                    }
                                    alignStation = alignStation + ": " + stationProperty.Code;
                                    if (offsetProperty != null)
                                    {
                                        alignStation = alignStation + " " + offsetProperty.Code;
                                    }
                                    if (alignmentDirection != null)
                                    {
                                        alignStation = alignStation + " " + alignmentDirection.Code;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                        #region Surface Elevation
                        if (!string.IsNullOrEmpty(surfString))
                        {
                            try
                            {
                                TelleRex.Objects.Labels.Property surfaceElevationProperty = null;
                                // If the value contains the not-on-surface message, a property
                                // without a value is used. Otherwise the number is parsed, and its
                                // precision is taken from the digits after the point as for the
                                // station.
                                string value = surfString.Remove(0, (Keywords.KeywordSurface + " " + Keywords.KeywordElevation + ": ").Length);
                                if (value.Contains(MessageStrings.MessageCrossingLocationNotOnSurface, StringComparison.OrdinalIgnoreCase))
                                {
                                    surfaceElevationProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.SurfaceElevation);
                                }
                                else
                                {
                                    if (GenMath.IsNumeric(value.Substring(value.Length - 1)) == false)
                                    {
                                        value = value.TrimEnd(value.Substring(value.Length - 1).ToCharArray());
                                    }
                                    //Value
                                    double surfaceValue = double.Parse(value);
                                    surfaceElevationProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.SurfaceElevation, surfaceValue);
                                    //Precision
                                    int precisionInt = 0; // I am assuming that the location is going to be in whatever the precision is set to.
                                    double parsedValue = 0;
                                    if (double.TryParse(value, out parsedValue) && value.Contains("."))
                                    {
                                        precisionInt = value.Length - value.IndexOf(".") - 1;
                                    }

                                    string[] propertyCodes = surfaceElevationProperty.RawCodes;
                                    string updateValue = "";
                                    foreach (string propertyCode in propertyCodes)
                                    {
                                        if (propertyCode.StartsWith("P") && propertyCode.Length == 2)
                                        {
                                            updateValue += "P" + precisionInt.ToString() + "|";
                                        }
                                        else
                                        {
                                            updateValue += propertyCode + "|";
                                        }
                                    }
                                    updateValue = updateValue.TrimEnd('|');
                                    surfaceElevationProperty.UpdateValues(updateValue);
                                }
                                // The surface line is rebuilt from the keywords, cased like the
                                // original text, followed by the property code.
                                if (upperCase == true)
                                {
                                    surfString = Keywords.KeywordSurface.ToUpper() + " " + Keywords.KeywordElevation.ToUpper();
                                }
                                else if (upperCase == false)
                                {
                                    surfString = Keywords.KeywordSurface.ToLower() + " " + Keywords.KeywordElevation.ToLower();
                                }
                                else
                                {
                                    surfString = Keywords.KeywordSurface + " " + Keywords.KeywordElevation;
                                }
                                surfString = surfString + ": " + surfaceElevationProperty.Code;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                        #region HigherPipeElevation
                        if (!string.IsNullOrEmpty(hpElevString))
                        {
                            try
                            {
                                TelleRex.Objects.Labels.Property higherPipeElevationProperty = null; 
                                TelleRex.Objects.Labels.Property higherPipeNameProperty = null;
                                string hpName = (crossing.HigherPipe.PartSizeName);
                                // A line that starts with the part size name maps to the part size
                                // property; any other line maps to the description property. The
                                // name property's case code comes from the detected case.
                                if (hpElevString.StartsWith(crossing.HigherPipe.PartSizeName, StringComparison.OrdinalIgnoreCase))
                                {
                                    higherPipeNameProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.UpperPipePartSizeName);
                                }
                                else
                                {
                                    higherPipeNameProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.UpperPipeDescription);
                                    string hpDes = (((ICivilEntity)crossing.HigherPipe).Description);
                                }
                                string[] propertyCodes = higherPipeNameProperty.RawCodes;
                                string updateValue = "";
                                foreach (string propertyCode in propertyCodes)
                                {
                                    if (propertyCode.StartsWith("C"))
                                    {
                                        if (upperCase == false)
                                        {
                                            updateValue = "CL";
                                        }
                                        else if (upperCase == true)
                                        {
                                            updateValue = "CU";
                                        }
                                        else
                                        {
                                            updateValue = "CP";
                                        }
                                    }
                                    else
                                    {
                                        updateValue += propertyCode + "|";
                                    }
                                }
                                higherPipeNameProperty.UpdateValues(updateValue);

                                // The pipe line is expected to end with a mode abbreviation and a
                                // value, for example "300MM PVC INV 101.25". The last item is the
                                // elevation, and the one before it is compared with the global
                                // settings' abbreviations with trailing spaces trimmed.
                                string[] items = hpElevString.Split(' ');
                               
                                string value = items[items.Length - 1];
                                if (GenMath.IsNumeric(value.Substring(value.Length - 1)) == false)
                                {
                                    value = value.TrimEnd(value.Substring(value.Length - 1).ToCharArray());
                                }
                                double hpValue = double.Parse(value);
                                // A mode abbreviation that matches none of the settings (the
                                // invert's is not among them) is treated as an invert elevation.
                                LabelStylePropertyType top = LabelStylePropertyType.UpperPipeInvertElevation;
                                if (items[items.Length - 2] == GlobalSettings.AbbreviationCenterline.TrimEnd(' '))
                                {
                                    top = LabelStylePropertyType.UpperPipeCenterlineElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationCrown.TrimEnd(' '))
                                {
                                    top = LabelStylePropertyType.UpperPipeCrownElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationCrownWithWall.TrimEnd(' '))
                                {
                                    top = LabelStylePropertyType.UpperPipeTopElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationInvertWithWall.TrimEnd(' '))
                                {
                                    top = LabelStylePropertyType.HigherPipeBottomElevation;
                                }
                                higherPipeElevationProperty = new TelleRex.Objects.Labels.Property(top, hpValue);
                                // Precision is the number of digits after the point in the cleaned
                                // value, so "101.25" gives 2.
                                int precisionInt = 0; // I am assuming that the location is going to be in whatever the precision is set to.

                                if (value.Contains("."))
                                {
                                    precisionInt = value.Length - value.IndexOf(".") - 1;
                                }

                                string[] propertyElevationCodes = higherPipeElevationProperty.RawCodes;
                                updateValue = "";
                                foreach (string propertyCode in propertyElevationCodes)
                                {
                                    if (propertyCode.StartsWith("P") && propertyCode.Length == 2)
                                    {
                                        updateValue += "P" + precisionInt.ToString() + "|";
                                    }
                                    else
                                    {
                                        updateValue += propertyCode + "|";
                                    }
                                }
                                updateValue = updateValue.TrimEnd('|');
                                higherPipeElevationProperty.UpdateValues(updateValue);

                                // The line is rebuilt as the name code, the original abbreviation
                                // and the elevation code, separated by spaces.
                                hpElevString = higherPipeNameProperty.Code + " " + items[items.Length - 2] + " " + higherPipeElevationProperty.Code;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                        #region LowerPipeElevation

                        // Applies the same parsing and rebuilding rules as the higher pipe section
                        // to the lower pipe line.
                        if (!string.IsNullOrEmpty(lpElevString))
                        {
                            try
                            {
                                TelleRex.Objects.Labels.Property LowerPipeElevationProperty = null;
                                TelleRex.Objects.Labels.Property LowerPipeNameProperty = null;
                                string lpName = (crossing.LowerPipe.PartSizeName);
                                if (lpElevString.StartsWith(crossing.LowerPipe.PartSizeName, StringComparison.OrdinalIgnoreCase))
                                {
                                    LowerPipeNameProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.LowerPipePartSizeName);
                                }
                                else
                                {
                                    LowerPipeNameProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.LowerPipeDescription);
                                    string lpDes = (((ICivilEntity)crossing.LowerPipe).Description);
                                }
                                string[] propertyCodes = LowerPipeNameProperty.RawCodes;
                                string updateValue = "";
                                foreach (string propertyCode in propertyCodes)
                                {
                                    if (propertyCode.StartsWith("C"))
                                    {
                                        if (upperCase == false)
                                        {
                                            updateValue = "CL";
                                        }
                                        else if (upperCase == true)
                                        {
                                            updateValue = "CU";
                                        }
                                        else
                                        {
                                            updateValue = "CP";
                                        }
                                    }
                                    else
                                    {
                                        updateValue += propertyCode + "|";
                                    }
                                }
                                LowerPipeNameProperty.UpdateValues(updateValue);

                                string[] items = lpElevString.Split(' ');

                                string value = items[items.Length - 1];
                                if (GenMath.IsNumeric(value.Substring(value.Length - 1)) == false)
                                {
                                    value = value.TrimEnd(value.Substring(value.Length - 1).ToCharArray());
                                }
                                double lpValue = double.Parse(value);
                                // Uses the same fallback as the higher pipe: an abbreviation that
                                // matches none of the settings gives an invert elevation.
                                LabelStylePropertyType boto = LabelStylePropertyType.LowerPipeInvertElevation;
                                if (items[items.Length - 2] == GlobalSettings.AbbreviationCenterline.TrimEnd(' '))
                                {
                                    boto = LabelStylePropertyType.LowerPipeCenterlineElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationCrown.TrimEnd(' '))
                                {
                                    boto = LabelStylePropertyType.LowerPipeCrownElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationCrownWithWall.TrimEnd(' '))
                                {
                                    boto = LabelStylePropertyType.LowerPipeTopElevation;
                                }
                                else if (items[items.Length - 2] == GlobalSettings.AbbreviationInvertWithWall.TrimEnd(' '))
                                {
                                    boto = LabelStylePropertyType.LowerPipeBottomElevation;
                                }
                                LowerPipeElevationProperty = new TelleRex.Objects.Labels.Property(boto, lpValue);
                                int precisionInt = 0; // I am assuming that the location is going to be in whatever the precision is set to.

                                if (value.Contains("."))
                                {
                                    precisionInt = value.Length - value.IndexOf(".") - 1;
                                }

                                string[] propertyElevationCodes = LowerPipeElevationProperty.RawCodes;
                                updateValue = "";
                                foreach (string propertyCode in propertyElevationCodes)
                                {
                                    if (propertyCode.StartsWith("P") && propertyCode.Length == 2)
                                    {
                                        updateValue += "P" + precisionInt.ToString() + "|";
                                    }
                                    else
                                    {
                                        updateValue += propertyCode + "|";
                                    }
                                }
                                updateValue = updateValue.TrimEnd('|');
                                LowerPipeElevationProperty.UpdateValues(updateValue);

                                lpElevString = LowerPipeNameProperty.Code + " " + items[items.Length - 2] + " " + LowerPipeElevationProperty.Code;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                        #region Separation
                        if (!string.IsNullOrEmpty(separationString))
                        {
                            try
                            {
                                // The separation is recomputed from the crossing as the higher
                                // pipe's Inside elevation minus the lower pipe's Outside
                                // elevation, rather than parsed from the text.
                                double value = crossing.GetHigherPipeElevation(Settings.Enums.AlignMode.Inside) - crossing.GetLowerPipeElevation(Settings.Enums.AlignMode.Outside);
                                // A double quote marks feet-and-inches text. For example, 3.75
                                // gives 3 whole units and round(0.75 × 12) = 9 inches. The text
                                // before the first "3" is kept, and the line becomes that prefix,
                                // the feet code, "' - ", the inch code and a closing quote.
                                if (separationString.Contains('"'))
                                {
                                    int valueInt = (int)Math.Truncate(value);
                                    int valueIn = (int)Math.Round((value - valueInt) * 12);
                                    int valueIndex = separationString.IndexOf(valueInt.ToString());
                                    string preStringIndex = separationString.Substring(0, valueIndex);

                                    TelleRex.Objects.Labels.Property separationProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.SeparationDistance, valueInt);
                                    string[] propertyCodes = separationProperty.RawCodes;
                                    string updateValue = "";
                                    for (int i = 0; i < propertyCodes.Length; i++)
                                    {
                                        if (propertyCodes[i].Length == 2 & propertyCodes[i].StartsWith("P"))
                                        {
                                            propertyCodes[i] = "P0";
                                        }
                                        updateValue += propertyCodes[i] + "|";
                                    }
                                    updateValue = updateValue.TrimEnd('|');
                                    separationProperty.UpdateValues(updateValue);
                                    // The inch part uses the expression named
                                    // SeparationDecimalAsInches from the shared collection. It is
                                    // created and registered once if missing, so later conversions
                                    // reuse it.
                                    TelleRex.Objects.Labels.Expression inchExpression = CysaVia.CysaVia.ExpressionsCollection.FirstOrDefault(x => x.Name == "SeparationDecimalAsInches") as TelleRex.Objects.Labels.Expression;
                                    if (inchExpression == null)
                                    {
                                        inchExpression = new TelleRex.Objects.Labels.Expression("SeparationDecimalAsInches", "Provides the decimal value of the separation distance in inch format.");
                                        inchExpression.ExpressionString = "({Separation Distance} - FLOOR({Separation Distance}))*12";
                                        CysaVia.CysaVia.ExpressionsCollection.Add(inchExpression);
                                    }
                                    TelleRex.Objects.Labels.Property separationInchProperty = new TelleRex.Objects.Labels.Property(inchExpression, valueIn);
                                    propertyCodes = separationInchProperty.RawCodes;
                                    updateValue = "";
                                    for (int i = 0; i < propertyCodes.Length; i++)
                                    {
                                        if (propertyCodes[i].Length == 2 & propertyCodes[i].StartsWith("P"))
                                        {
                                            propertyCodes[i] = "P0";
                                        }
                                        if (propertyCodes[i].Contains("Uft") || propertyCodes[i].Contains("Um"))
                                        {
                                            //In Inches the units are wrong as they can be feet and inches so this corrects it to just inches.
                                            propertyCodes[i] = "Uin";
                                        }
                                        updateValue += propertyCodes[i] + "|";
                                    }
                                    updateValue = updateValue.TrimEnd('|');
                                    separationInchProperty.UpdateValues(updateValue);

                                    separationString = preStringIndex + separationProperty.Code + "' - " + separationInchProperty.Code + "\"";
                                }
                                else
                                {
                                    // In decimal mode, the precision is the number of digits after
                                    // the point in the value's own string form. Every word before
                                    // the last is kept as the prefix, and the line ends with the
                                    // property code and the drawing units suffix.
                                    TelleRex.Objects.Labels.Property separationProperty = new TelleRex.Objects.Labels.Property(LabelStylePropertyType.SeparationDistance, value);
                                    string[] chkDecimalPlaces = value.ToString().Split('.');
                                    double decimalDigits = 0;
                                    if (chkDecimalPlaces.Length > 1)
                                    {
                                        decimalDigits = chkDecimalPlaces[1].Length;
                                    }
                                    string updateValue = "";
                                    string[] propertyCodes = separationProperty.RawCodes;
                                    for (int i = 0; i < propertyCodes.Length; i++)
                                    {
                                        if (propertyCodes[i].Length == 2 & propertyCodes[i].StartsWith("P"))
                                        {
                                            propertyCodes[i] = "P" + decimalDigits.ToString();
                                        }
                                        updateValue += propertyCodes[i] + "|";
                                    }
                                    updateValue = updateValue.TrimEnd('|');
                                    separationProperty.UpdateValues(updateValue);

                                    string[] separationItems = separationString.Split(' ');
                                    string preString = "";
                                    for (int i = 0; i < separationItems.Length; i++)
                                    {
                                        if (i < separationItems.Length - 1)
                                        {
                                            preString += separationItems[i] + " ";
                                        }
                                    }

                                    separationString = preString + separationProperty.Code + GenC3DFunctions.GetDwgUnitsSuffix();
                                }
                            }
                            catch (Exception) 
                            {
                            }
                        }
                        #endregion
                        #region NewString
                        // The content is assembled in a fixed order: number, station, surface,
                        // higher pipe, lower pipe and separation, each on its own line. Lines that
                        // were not found are left out.
                        if (!string.IsNullOrEmpty(numberString))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + numberString + Environment.NewLine;
                        }
                        if (!string.IsNullOrEmpty(alignStation))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + alignStation + Environment.NewLine;
                        }
                        if (!string.IsNullOrEmpty(surfString))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + surfString + Environment.NewLine;
                        }
                        if (!string.IsNullOrEmpty(hpElevString))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + hpElevString + Environment.NewLine;
                        }
                        if (!string.IsNullOrEmpty(lpElevString))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + lpElevString + Environment.NewLine;
                        }
                        if (!string.IsNullOrEmpty(separationString))
                        {
                            newStyle.LabelContent = newStyle.LabelContent + separationString;
                        }
                        #endregion
                    }
                    catch (Exception)
                    {
                        //Failed to Divide Strings for Style adjustment.
                        return;
                    }
                    finally
                    {
                        //Checks to see if the new style already exists.
                        if (!string.IsNullOrEmpty(newStyle.Name))
                        {
                            bool hasStyle = false;
                            foreach (ICrossingLabelStyle style in StylesCollections.CrossingLabelStylesCollection)
                            {
                                // Styles are compared by LabelContent only. The first style with
                                // identical content replaces the new one, so repeated conversions
                                // of the same text share one style.
                                if (style.LabelContent == newStyle.LabelContent)
                                {
                                    hasStyle = true;
                                    newStyle = style;
                                    break;
                                }
                            }
                            if (hasStyle == false)
                            {
                                StylesCollections.CrossingLabelStylesCollection.Add(newStyle);
                            }
                        }
                        // This also runs when the catch above returns, so the label ends with the
                        // new or reused style and the static conversion flag is released.
                        Style = newStyle; //Sets the new style regardless.
                        _isConvertingLabel = false;
                    }
                }
            }
        }
        #endregion

        #region LabelEventHandlers
        /// <summary>
        /// Subscribes the undo and redo handlers on the multileader inside a committed transaction.
        /// Subscription is skipped while an event is being handled.
        /// </summary>
        private void AddHandlers()
        {
            if (!_handlingEvent)
            {
                PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionCommit(PipeNetworkToolsCore.Classes.AutoCAD.Active.Database, (Transaction tr) => {
                    Autodesk.AutoCAD.DatabaseServices.MLeader mleader = tr.GetObject(MLeaderId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.MLeader;
                    mleader.Reappended += new EventHandler(LabelRedoHandler);
                    mleader.Unappended += new EventHandler(LabelUndoHandler);
                });
            }
        }

        private void RemoveHandlers()
        {
        }

        /// <summary>
        /// Runs when the multileader is unappended. During an undo that leaves the leader drawn,
        /// the label is added back to its crossing's list and the crossing collection is updated.
        /// Undo recording is off meanwhile, so these changes are not recorded themselves.
        /// _handlingEvent blocks re-entry, and errors are ignored.
        /// </summary>
        public void LabelUndoHandler(object sender, EventArgs e)
        {
            if (!_handlingEvent)
            {
                _handlingEvent = true;
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                try
                {
                    if ((sender as Autodesk.AutoCAD.DatabaseServices.MLeader).IsUndoing && this.IsDrawn)
                    {
                        IPipeCrossing crossing = this.PipeCrossing;
                        crossing.CrossingLabels.Add(this);
                        CysaVia.CysaVia.CrossingsCollection.Update(crossing);
                        OnModified(EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                }
                doc.Database.DisableUndoRecording(false);
                _handlingEvent = false;
            }
        }

        /// <summary>
        /// Runs when the multileader is reappended outside an undo, while the label is not drawn
        /// and its id is not erased. It then re-registers the label with its crossing the same way
        /// the undo handler does.
        /// </summary>
        public void LabelRedoHandler(object sender, EventArgs e)
        {
            if (!_handlingEvent)
            {
                _handlingEvent = true;
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                try
                {
                    if (!(sender as Autodesk.AutoCAD.DatabaseServices.MLeader).IsUndoing && !this.IsDrawn && !this.ObjectId.IsErased)
                    {
                        this.PipeCrossing.CrossingLabels.Add(this);
                        CysaVia.CysaVia.CrossingsCollection.Update(this.PipeCrossing);
                        OnModified(EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                }
                doc.Database.DisableUndoRecording(false);
                _handlingEvent = false;
            }
        }

        /// <summary>
        /// Keeps the crossing's label list in step with erasure. On a normal erase of a leader that
        /// is no longer drawn, the label is removed unless Keep is set; if it is still drawn, it is
        /// added back when missing. During an undo, an un-erased leader that is not drawn is added
        /// back when missing. Undo recording is paused and re-entry blocked as in the other
        /// handlers.
        /// </summary>
        public void LabelErasedHandler(object sender, ObjectErasedEventArgs e)
        {
            if (!_handlingEvent)
            {
                _handlingEvent = true;
                PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.DisableUndoRecording(true);
                try
                {
                    PipeCrossing crossing = this.PipeCrossing as PipeCrossing;
                    Autodesk.AutoCAD.DatabaseServices.MLeader thisMLeader = sender as Autodesk.AutoCAD.DatabaseServices.MLeader;
                    if (!thisMLeader.IsUndoing) // if the label is being deleted
                    {
                        if (!this.IsDrawn) //if multileader no longer exists (being deleted)
                        {
                            if (crossing.CrossingLabels.Contains(this) && !this.Keep)
                            {
                                crossing.CrossingLabels.Remove(this);
                                CysaVia.CysaVia.CrossingsCollection.Update(crossing);
                            }
                        }
                        else
                        {
                            if (!crossing.CrossingLabels.Contains(this))
                            {
                                crossing.CrossingLabels.Add(this);
                                CysaVia.CysaVia.CrossingsCollection.Update(crossing);
                            }
                        }
                    }
                    else
                    {
                        if (!thisMLeader.IsErased && !this.IsDrawn)
                        {
                            if (!crossing.CrossingLabels.Contains(this))
                            {
                                crossing.CrossingLabels.Add(this);
                                CysaVia.CysaVia.CrossingsCollection.Update(crossing);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.DisableUndoRecording(false);
                _handlingEvent = false;
            }
        }

        #endregion

        #region IComparable
        /// <summary>
        /// Orders labels by crossing number when both are positive, so 3 sorts before 5. A label
        /// numbered 0 or below compares equal to every other label, and equal numbers also give 0.
        /// </summary>
        public int CompareTo(CrossingLabel other)
        {
            if (CrossingNumber > 0 & other.CrossingNumber > 0)
            {
                if (CrossingNumber < other.CrossingNumber)
                {
                    return -1;
                }
                else if (CrossingNumber > other.CrossingNumber)
                {
                    return 1;
                }
            }
            return 0;
        }
        #endregion
    }

    #endregion
}
