/*
 * Models one crossing between two drawing entities held as ObjectIds: it classifies the pair by
 * runtime class and derives the crossing point, which pipe lies higher or lower by crown
 * elevation, the vertical separation and a proximity threshold from settings. EnsureCrossingCache
 * computes these derived values in one pass and memoizes them until InvalidateCrossingCache clears
 * them, so callers must invalidate after the pipes' geometry changes. Labels live in an observable
 * collection whose changes call OnModified. Persistence goes through an Xrecord of string entries
 * (ID, Pipe1, Pipe2 and a Crossings string of bracketed "(Key:Value)" groups), which the explicit
 * operator and the key/value list constructor parse back, resolving handles to ObjectIds and style
 * IDs against StylesCollections.CrossingLabelStylesCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Settings;
using Settings.Enums;
using PipeNetworkTools;
using CysaVia;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects.Labels;
using MELMEVEX_PipeNetworkResources.Modules;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// Equality is by ID alone, and a crossing with Null entity ids still constructs; its geometric
    /// getters then yield null or NaN.
    /// </summary>
    [Serializable]
    public class PipeCrossing : CollectibleBase, IPipeCrossing,
                                IEquatable<PipeCrossing>
    {

        /// <summary>
        /// Set true for the whole body of every constructor so that assigning CrossingLabels there
        /// does not call CrossingsCollection.Update on a half-built object; the setter also sets it
        /// around its own Update call to block a re-entrant one.
        /// </summary>
        private          bool                    _isUpdating;
        /// <summary>
        /// Entity ids stay ObjectId.Null under the parameterless constructor, and each geometric
        /// getter checks IsNull before querying pipes.
        /// </summary>
        private          ObjectId                _entId1;
        private          ObjectId                _entId2;
        private          CrossingType            _crossingType;
        /// <summary>
        /// The long ID is stored as a Handle; ID and Name both read it back from here.
        /// </summary>
        private          Handle                  _id;
        private          ObservableCollection<IPipeCrossingLabel>  _crossingLabels;
        
        /// <summary>
        /// Re-entrancy flag: true only while EnsureCrossingCache runs, so that method returns early
        /// if re-entered, and the two elevation methods read the cached pipes instead of
        /// recomputing.
        /// </summary>
        private bool _isPopulatingCache;
        /// <summary>
        /// Set in EnsureCrossingCache's finally block, so a fill that threw still counts as
        /// populated and is not retried until InvalidateCrossingCache runs.
        /// </summary>
        private bool _cachePopulated;
        /// <summary>
        /// In the nullable caches, null means "not computed yet" and NaN means "computed but
        /// unavailable"; the getters test HasValue, so a cached NaN is returned without
        /// recomputation.
        /// </summary>
        private double? _cachedSeparationDistance;
        private double? _cachedProximityDistance;
        private IPipe _cachedLowerPipe;
        private IPipe _cachedHigherPipe;
        private IPoint _cachedCrossingLocation;

        public CrossingType            CrossingType {
            get { return _crossingType; } }

        /// <summary>
        /// Has a private setter and is cleared by ToXRecord after the record is produced.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Stays true after a failed fill as well, because the flag only reflects that a fill
        /// attempt finished.
        /// </summary>
        public bool CacheIsValid => _cachePopulated;
        
        public override string Name {
            get {
                // Gives the decimal form of the ID, so two crossings with equal IDs share a Name.
                return ID.ToString();
            }
        }
 
        [DataSerialize("ID")]
        public override long   ID {
            get { return _id.Value;  }
            // Assigning the current value is a no-op; a new value, say 5, becomes Handle(5) and
            // raises OnModified.
            set {
                if (_id.Value != value) {
                    _id = new Handle(value);
                    OnModified();
                }
            }
        }

        [DataSerialize("CrossingLabels")]
        public ObservableCollection<IPipeCrossingLabel> CrossingLabels {
            get {
                // Created lazily so the getter never hands back null, even before any constructor
                // assignment.
                if(_crossingLabels == null)
                {
                    _crossingLabels = new ObservableCollection<IPipeCrossingLabel>();
                }
                return _crossingLabels;
            }
            set {
                // Reference comparison: assigning the same collection instance skips the update,
                // the subscription and OnModified.
                if (_crossingLabels != value) {
                     _crossingLabels = value;
                    // Outside a constructor, replacing the collection pushes this crossing to
                    // CysaVia.CysaVia.CrossingsCollection, with _isUpdating held true so the call
                    // cannot re-enter this branch.
                    if (!_isUpdating) {
                        _isUpdating = true;
                        CysaVia.CysaVia.CrossingsCollection.Update(this);
                        _isUpdating = false;
                    }

                    _crossingLabels.CollectionChanged +=
                        CrossingLabels_CollectionChanged;

                    OnModified();
                }
            }
        }

        [DataSerialize("Entity1")]
        public Handle                    Entity1 { get { return _entId1.Handle; } }
        [DataSerialize("Entity2")]
        public Handle            Entity2 { get { return _entId2.Handle; }}

        public IPoint         CrossingLocation {
            get {
                // Fills the shared cache first; only if that produced no point does the code below
                // try again and store what it finds.
                EnsureCrossingCache();
                if (_cachedCrossingLocation != null) {
                    return _cachedCrossingLocation;
                }
                if (!_entId1.IsNull && !_entId2.IsNull) {
                    // Both ids are wrapped as Pipe whatever CrossingType says, and only the first
                    // of the returned crossing points is kept.
                    var pts = PipeCrossingLabels.GetPipeCrossingPoints(new Pipe(_entId1), new Pipe(_entId2));
                    if (pts != null && pts.Count > 0) {
                        _cachedCrossingLocation = new Point(pts[0]);
                    }
                }
                return _cachedCrossingLocation;
            }
        }

        public IPipe HigherPipe {
            get { 
                // Normally answered from the cache, where the pipe with the greater crown at the
                // crossing point is stored as higher.
                EnsureCrossingCache();
                if (_cachedHigherPipe != null) {
                    return _cachedHigherPipe;
                }
                if (!_entId1.IsNull && !_entId2.IsNull) {
                    IPipe pipe1 = new Pipe(_entId1);
                    IPipe pipe2 = new Pipe(_entId2);
                    // Compares crown elevations at CrossingLocation; on a tie pipe2 is taken, e.g.
                    // crowns 10.2 and 10.2 give pipe2.
                    if (pipe1.GetElevationAtPoint(AlignMode.Crown, CrossingLocation) >
                        pipe2.GetElevationAtPoint(AlignMode.Crown, CrossingLocation)) {
                        _cachedHigherPipe = pipe1;
                    } else {
                        _cachedHigherPipe = pipe2;
                    }
                } else {
                    _cachedHigherPipe = null;
                }
                return _cachedHigherPipe;
            }
        }

        public IPipe LowerPipe {
            get {
                EnsureCrossingCache();
                if (_cachedLowerPipe != null) {
                    return _cachedLowerPipe;
                }
                if (!_entId1.IsNull && !_entId2.IsNull) {
                    IPipe pipe1 = new Pipe(_entId1);
                    IPipe pipe2 = new Pipe(_entId2);
                    // Strictly-less comparison, so on equal crowns this fallback also takes pipe2.
                    if (pipe1.GetElevationAtPoint(AlignMode.Crown, CrossingLocation) <
                        pipe2.GetElevationAtPoint(AlignMode.Crown, CrossingLocation)) {
                        _cachedLowerPipe = pipe1;
                    } else {
                        _cachedLowerPipe = pipe2;
                    }
                } else {
                    _cachedLowerPipe = null;
                }
                return _cachedLowerPipe;
            }
        }
       
        public IEntity        HigherEntity  {
            get {
                EnsureCrossingCache();
                return null;
            }
        }

        public IEntity        LowerEntity   {
            get {
                EnsureCrossingCache();
                return null;
            }
        }

        public double         SeparationDistance {
            get {
                // The value comes from the cache, where it is the higher pipe's invert minus the
                // lower pipe's obvert at the crossing point.
                EnsureCrossingCache();
                if (_cachedSeparationDistance.HasValue) {
                    return _cachedSeparationDistance.Value;
                }
                if (PipesCross && !_entId1.IsNull && !_entId2.IsNull) {
                    // InvertToInvert is more correct.
                    _cachedSeparationDistance =
                        (GetHigherPipeElevation(AlignMode.Invert) - GetLowerPipeElevation(AlignMode.Obvert));
                }
                _cachedSeparationDistance = double.NaN;
                return _cachedSeparationDistance.Value;
            }
        }
        public bool           PipesCross {
            get {
                // Reads CrossingLocation, so asking whether the pipes cross fills the crossing
                // cache.
                return CrossingLocation != null;
            }
        }
        public bool           PipesConflict {
            get {
                // A negative separation means the lower pipe's obvert is above the higher pipe's
                // invert; a NaN separation compares false, so pipes without a crossing point never
                // conflict.
                return SeparationDistance < 0;
            }
        }
        public bool           PipesInProximity {
            get {
                // Example: separation 0.3 against a proximity distance of 0.5 gives true; NaN on
                // either side gives false, and with a positive threshold any conflict also counts
                // as proximity.
                return SeparationDistance < ProximityDistance;
            }
        }

        public double         ProximityDistance {
            get {
                EnsureCrossingCache();
                if (_cachedProximityDistance.HasValue) {
                    return _cachedProximityDistance.Value;
                }
                // Seeded with NaN before the settings lookup, so missing settings still leave a
                // cached value and the lookup is not repeated.
                _cachedProximityDistance = double.NaN;
                // The threshold is ProximityCheckDistance from the SettingsCrossingPipeLabel entry
                // of the application settings.
                SettingsCollection settings = Globals.Application.GetSettings() as SettingsCollection;
                if (settings != null) {
                    var crossingSettings =
                        settings.GetSettingsByType(typeof(SettingsCrossingPipeLabel)) as SettingsCrossingPipeLabel;
                    if (crossingSettings != null) {
                        _cachedProximityDistance = crossingSettings.ProximityCheckDistance;
                    }
                }
                return _cachedProximityDistance.Value;
            }
        }

        /// <summary>
        /// Leaves both entity ids Null and skips DetermineCrossingType, so CrossingType keeps the
        /// enum's default value; the explicit Xrecord operator starts from this constructor.
        /// </summary>
        public PipeCrossing() : base()
        {
            _isUpdating = true;
            // Every constructor assigns this same base-class key.
            _collectiblesParentKey = "MelmevexCrossings";
            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged +=
                CrossingLabels_CollectionChanged;
            InvalidateCrossingCache();
            _isUpdating = false;
        }

        /// <summary>
        /// The ids are stored before DetermineCrossingType runs, because classification reads their
        /// ObjectClass.
        /// </summary>
        public PipeCrossing(ObjectId  entity1, ObjectId  entity2)
        {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";
            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged +=
                CrossingLabels_CollectionChanged;

            _entId1     = entity1;
            _entId2     = entity2;
            DetermineCrossingType();
            InvalidateCrossingCache();

            this._isUpdating = false;
        }

        /// <summary>
        /// Each IPipe must be a MelmevexEntity; any other implementation makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public PipeCrossing(IPipe     entity1, IPipe entity2) {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";
            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged +=
                CrossingLabels_CollectionChanged;

            _entId1   = ((MelmevexEntity)entity1).ObjectId;
            _entId2   = ((MelmevexEntity)entity2).ObjectId;
            DetermineCrossingType();
            InvalidateCrossingCache();

            this._isUpdating = false;
        }
        
        /// <summary>
        /// Accepts entries in any order, because the crossing type is only determined after the
        /// loop has read both pipe ids.
        /// </summary>
        public PipeCrossing(List<KeyValuePair<string ,object>> data)
        {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";
            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            foreach (var d in data)
            {
                if (d.Key == "ID")
                {
                    // ID is parsed as a decimal long; a non-numeric value throws and is not caught
                    // here.
                    this.ID = long.Parse(d.Value.ToString());
                }
                else if (d.Key == "CrossingLabels" || d.Key == "Crossings")
                {
                    // CrossingLabels=[(ID:514632508208261203)(PlanStyle:514582644505015092)(ProfileStyle:514582644505013667)];[(ID:514632508208261204)(PlanStyle:514582644505015092)(ProfileStyle:514582644505013667)]
                    var value = d.Value.ToString();
                    // An empty label string adds no labels.
                    if (value.Length > 0)
                    {
                        // Splitting on ';' yields one string per label group, matching the
                        // separator the Xrecord operator writes between groups.
                        var v = value.Split(';');
                        if (v.Length > 0)
                        {
                            foreach (var crossingString in v)
                            {
                                // Example: "[(ID:7)(PlanStyle:9)]" loses its brackets and final
                                // ')' to become "(ID:7)(PlanStyle:9", and splitting on ')' gives
                                // "(ID:7" and "(PlanStyle:9".
                                var crossingData = crossingString.TrimStart('[').TrimEnd(']').TrimEnd(')').Split(')');
                                ObjectId    labelId     = ObjectId.Null;
                                Handle?     surfaceId   = null;
                                Handle?     alignmentId = null;
                                Handle?     viewId      = null;
                                // -1 stands for "no number", the same sentinel below which the
                                // writer omits the Number entry.
                                int number = -1;

                                ICrossingLabelStyle _planStyle = null;
                                ICrossingLabelStyle _profStyle = null;
                                ICrossingLabelStyle _confStyle = null;
                                ICrossingLabelStyle _proxStyle = null;

                                foreach (var crossingEntity in crossingData)
                                {
                                    // Any exception in one piece, including the style-lookup
                                    // throws below, is caught by the empty catch, so only that
                                    // piece is dropped and its variables keep their defaults.
                                    try
                                    {
                                        string entity = crossingEntity.TrimStart('(');
                                        // Example: "(ID:7" becomes "ID:7" and splits into key "ID"
                                        // and value "7"; a piece without ':' fails the keyValue[1]
                                        // access and is dropped.
                                        string[] keyValue = entity.Split(':');
                                        // The style branches use the raw keyValue[1], while ID,
                                        // handle and Number branches use this trimmed copy.
                                        string value2 = keyValue[1];
                                        value2 = value2.TrimStart('(').TrimEnd(')');
                                        if (keyValue[0] == "ID")
                                        {
                                            labelId = Classes.AutoCAD.GetObjectId(new Handle(long.Parse(value2)));
                                        }
                                        else if (keyValue[0] == "Style")
                                        {
                                            // The "Style" key is matched first against style
                                            // Names; only when that fails is it read as a numeric
                                            // ID, and an ID match sets both plan and profile
                                            // style.
                                            ICollectible objIsCollectible = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.Name == keyValue[1]);
                                            CrossingLabelStyle style1 = objIsCollectible as CrossingLabelStyle;
                                            _planStyle = style1;
                                            if (style1 == null)
                                            {
                                                style1 = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(keyValue[1])) as CrossingLabelStyle;
                                                _planStyle = style1;
                                                _profStyle = style1;
                                                if (style1 == null)
                                                {
                                                    throw new System.Exception($"Error reading stored Crossing Label Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                                }
                                            }
                                        }
                                        else if (keyValue[0] == "PlanStyle")
                                        {
                                            ICollectible objIsCollectible = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(keyValue[1]));
                                            CrossingLabelStyle style1 = objIsCollectible as CrossingLabelStyle;
                                            _planStyle = style1;
                                            if (style1 == null)
                                            {
                                                throw new System.Exception($"Error reading stored Crossing Label Plan Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ProfileStyle")
                                        {
                                            ICollectible objIsCollectible = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(keyValue[1]));
                                            CrossingLabelStyle style1 = objIsCollectible as CrossingLabelStyle;
                                            _profStyle = style1;
                                            if (style1 == null)
                                            {
                                                throw new System.Exception($"Error reading stored Crossing Label Profile Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ConflictStyle")
                                        {
                                            ICollectible objIsCollectible = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(keyValue[1]));
                                            CrossingLabelStyle style1 = objIsCollectible as CrossingLabelStyle;
                                            _confStyle = style1;
                                            if (style1 == null)
                                            {
                                                throw new System.Exception($"Error reading stored Crossing Label Conflict Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ProximityStyle")
                                        {
                                            ICollectible objIsCollectible = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == long.Parse(keyValue[1]));
                                            CrossingLabelStyle style1 = objIsCollectible as CrossingLabelStyle;
                                            _proxStyle = style1;
                                            if (style1 == null)
                                            {
                                                throw new System.Exception($"Error reading stored Crossing Label Proximity Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "Alignment")
                                        {
                                            long val = long.Parse(value2);
                                            alignmentId = new Handle(val);
                                        }
                                        else if (keyValue[0] == "Surface")
                                        {
                                            long val = long.Parse(value2);
                                            surfaceId = new Handle(val);
                                        }
                                        else if (keyValue[0] == "PView")
                                        {
                                            long val = long.Parse(value2);
                                            viewId = new Handle(val);
                                        }
                                        else if (keyValue[0] == "Number")
                                        {
                                            // TryParse writes 0 into number on failure, so a
                                            // malformed Number yields 0 rather than -1.
                                            int.TryParse(value2, out number);
                                        }
                                    }
                                    catch (System.Exception) { }
                                }

                                // A label is built for every group, even one with no ID (labelId
                                // stays Null); the plan style falls back to the profile style.
                                IPipeCrossingLabel label = new CrossingLabel(labelId, this,
                                    _planStyle ?? _profStyle,
                                    surfaceId, alignmentId, viewId, number);
                                
                                label.ConflictStyle = _confStyle;
                                label.ProximityStyle = _proxStyle;
                                label.CrossingNumber = number;
                                CrossingLabels.Add(label);
                            }
                        }
                    }
                }
                else if (d.Key == "Pipe1")
                {
                    // Pipe handles are read as hexadecimal, unlike the decimal label and style IDs
                    // in the label string.
                    _entId1 = Classes.AutoCAD.GetObjectId(new Handle(Convert.ToInt64(d.Value.ToString(), 16)));
                }
                else if (d.Key == "Pipe2")
                {
                    _entId2 = Classes.AutoCAD.GetObjectId(new Handle(Convert.ToInt64(d.Value.ToString(), 16)));
                }
            }
            // Classification and cache reset run only after both pipe ids may have been read,
            // whatever the entry order.
            DetermineCrossingType();
            InvalidateCrossingCache();
            _isUpdating = false;
        }

        /// <summary>
        /// Any add, remove, replace or reset of the label collection raises OnModified.
        /// </summary>
        private void CrossingLabels_CollectionChanged(object sender, 
                                                      NotifyCollectionChangedEventArgs e)
        {
            OnModified();
        }

        public double GetHigherPipeElevation(AlignMode alignMode)
        {
            // During EnsureCrossingCache, once both pipes are cached, this branch evaluates the
            // requested mode on the cached higher pipe at the cached point without querying the
            // crossing again.
            if (_isPopulatingCache && _cachedHigherPipe != null && _cachedLowerPipe != null) {
                return _cachedHigherPipe.GetElevationAtPoint(alignMode, _cachedCrossingLocation);
            }
            IPoint crossingPoint = null;
            if (!_entId1.IsNull && !_entId2.IsNull) {
                // Outside a cache fill the crossing is recomputed from the ObjectIds and only the
                // first point is used.
                var pts = PipeCrossingLabels.GetPipeCrossingPoints(_entId1, _entId2);
                if (pts != null && pts.Count > 0) {
                    crossingPoint = new Point(pts[0]);
                }
            }
            if (crossingPoint != null && !_entId2.IsNull && !_entId1.IsNull) {
                IPipe pipe1 = new Pipe(_entId1);
                IPipe pipe2 = new Pipe(_entId2);
                // Larger crown wins, ties going to pipe2; the method then returns that pipe's
                // invert elevation, or NaN when there is no crossing point.
                if (pipe1.GetElevationAtPoint(AlignMode.Crown, crossingPoint) >
                    pipe2.GetElevationAtPoint(AlignMode.Crown, crossingPoint)) {
                    return pipe1.GetElevationAtPoint(AlignMode.Invert, crossingPoint);
                } else {
                    return pipe2.GetElevationAtPoint(AlignMode.Invert, crossingPoint);
                }
            }

            return double.NaN;
        }

        public double GetLowerPipeElevation(AlignMode alignMode)
        {
            // Same cache shortcut as the higher-pipe method, reading the cached lower pipe
            // instead.
            if (_isPopulatingCache && _cachedHigherPipe != null && _cachedLowerPipe != null) {
                return _cachedLowerPipe.GetElevationAtPoint(alignMode, _cachedCrossingLocation);
            }
            IPoint crossingPoint = null;
            if (!_entId1.IsNull && !_entId2.IsNull) {
                var pts = PipeCrossingLabels.GetPipeCrossingPoints(_entId1, _entId2);
                if (pts != null && pts.Count > 0) {
                    crossingPoint = new Point(pts[0]);
                }
            }
            if (crossingPoint != null && !_entId2.IsNull && !_entId1.IsNull) {
                IPipe pipe1 = new Pipe(_entId1);
                IPipe pipe2 = new Pipe(_entId2);
                // Smaller crown wins, ties going to pipe2; the result is that pipe's obvert
                // elevation, or NaN when there is no crossing point.
                if (pipe1.GetElevationAtPoint(AlignMode.Crown, crossingPoint) <
                    pipe2.GetElevationAtPoint(AlignMode.Crown, crossingPoint)) {
                    return pipe1.GetElevationAtPoint(AlignMode.Obvert, crossingPoint);
                } else {
                    return pipe2.GetElevationAtPoint(AlignMode.Obvert, crossingPoint);
                }
            }

            return double.NaN;
        }

        public IPipeCrossingLabel CreateLabel(object CrossingPipeLabelSettings)
        {
            IPipeCrossingLabel label = null;
            CrossingLabels.Add(label);

            OnModified();
            return label;
        }
        /// <summary>
        /// IndexOf finds the first occurrence, so adding a label already at index 0 returns 0 even
        /// though the new copy sits at the end.
        /// </summary>
        public int AddLabel(IPipeCrossingLabel newLabel)
        {
            CrossingLabels.Add(newLabel);

            OnModified();
            return CrossingLabels.IndexOf(newLabel);
        }
        /// <summary>
        /// Removes the first matching entry; OnModified is raised even when the label is not found.
        /// </summary>
        public void RemoveLabel(IPipeCrossingLabel  newLabel)
        {
            CrossingLabels.Remove(newLabel);

            OnModified();
        }
        /// <summary>
        /// An index outside the collection throws ArgumentOutOfRangeException before OnModified is
        /// reached.
        /// </summary>
        public void RemoveLabelAt(int           index)
        {
            CrossingLabels.RemoveAt(index);

            OnModified();
        }

        /// <summary>
        /// The table is symmetric for mixed pairs: Pipe with PressurePipe gives PipeAndPressurePipe
        /// in either order, and a recognised class paired with an unrecognised one puts the
        /// recognised kind first.
        /// </summary>
        private void DetermineCrossingType()
        {
            // Equal classes are handled first; two equal classes that are not Pipe, PressurePipe
            // or Polyline3d give UnknownAndUnknown.
            if (this._entId1.ObjectClass == this._entId2.ObjectClass)
            {
                if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    _crossingType = CrossingType.PipeAndPipe;
                    return;
                }
                if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    _crossingType = CrossingType.PressurePipeAndPressurePipe;
                    return;
                }
                if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    _crossingType = CrossingType.Polyline3dAndPolyline3d;
                    return;
                }
                this._crossingType = CrossingType.UnknownAndUnknown;
                return;
            }
            else if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
            {
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    _crossingType = CrossingType.PipeAndPipe;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    _crossingType = CrossingType.PipeAndPressurePipe;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    _crossingType = CrossingType.PipeAndPolyline3d;
                    return;
                }
                this._crossingType = CrossingType.PipeAndUnknown;
                return;
            }
            else if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
            {
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    _crossingType = CrossingType.PipeAndPressurePipe;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    _crossingType = CrossingType.PressurePipeAndPressurePipe;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    _crossingType = CrossingType.PressurePipeAndPolyline3d;
                    return;
                }
                this._crossingType = CrossingType.PressurePipeAndUnknown;
                return;
            }
            else if (this._entId1.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
            {
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    _crossingType = CrossingType.PipeAndPolyline3d;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    _crossingType = CrossingType.PressurePipeAndPolyline3d;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    _crossingType = CrossingType.Polyline3dAndPolyline3d;
                    return;
                }
                this._crossingType = CrossingType.Polyline3dAndUnknown;
                return;
            }
            else
            {
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    this._crossingType = CrossingType.PipeAndUnknown;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    this._crossingType = CrossingType.PressurePipeAndUnknown;
                    return;
                }
                if (this._entId2.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                {
                    this._crossingType = CrossingType.Polyline3dAndUnknown;
                    return;
                }
                this._crossingType = CrossingType.UnknownAndUnknown;
                return;
            }
        }

        public override object ToXRecord()
        {
            // Each label must be a CrossingLabel: any other implementation makes the 'as' cast
            // yield null and the call throw. Labels write their own records before this crossing's
            // record is built.
            foreach (var label in CrossingLabels)
            {
                (label as PipeNetworkToolsCore.Objects.Labels.CrossingLabel).ToXRecord();
            }
            this.IsModified = false;
            // IsModified is cleared first, then the implicit operator builds the record.
            return (Xrecord)this;
        }

        /// <summary>
        /// Resetting every cache field to null and the populated flag to false makes the next
        /// getter trigger a fresh EnsureCrossingCache fill.
        /// </summary>
        public override void InvalidateCrossingCache() {
            _cachePopulated = false;
            _cachedSeparationDistance = null;
            _cachedProximityDistance = null;
            _cachedLowerPipe = null;
            _cachedHigherPipe = null;
            _cachedCrossingLocation = null;
        }

        public override void EnsureCrossingCache() {
            // Returns at once when already filled or when re-entered through a getter during a
            // fill.
            if (_cachePopulated || _isPopulatingCache) {
                return;
            }

            _isPopulatingCache = true;

            try {
                // The location is computed first because the crown comparison below is evaluated
                // at it.
                _cachedCrossingLocation = null;
                if (!_entId1.IsNull && !_entId2.IsNull) {
                    var pts = PipeCrossingLabels.GetPipeCrossingPoints(new Pipe(_entId1), new Pipe(_entId2));
                    if (pts != null && pts.Count > 0) {
                        _cachedCrossingLocation = new Point(pts[0]);
                    }
                }

                _cachedHigherPipe = null;
                _cachedLowerPipe = null;
                // Ties put pipe2 as higher and pipe1 as lower, so the two cached pipes always
                // differ when both ids are set.
                if (!_entId1.IsNull && !_entId2.IsNull) {
                    IPipe pipe1 = new Pipe(_entId1);
                    IPipe pipe2 = new Pipe(_entId2);
                    double e1 = pipe1.GetElevationAtPoint(AlignMode.Crown, _cachedCrossingLocation);
                    double e2 = pipe2.GetElevationAtPoint(AlignMode.Crown, _cachedCrossingLocation);
                    if (e1 > e2) {
                        _cachedHigherPipe = pipe1;
                        _cachedLowerPipe = pipe2;
                    } else {
                        _cachedHigherPipe = pipe2;
                        _cachedLowerPipe = pipe1;
                    }
                }

                // Both pipes are cached by now, so the elevation methods take their cache
                // shortcut. Example: higher invert 101.50 minus lower obvert 100.80 gives a
                // separation of 0.70.
                if (_cachedCrossingLocation != null && _cachedHigherPipe != null && _cachedLowerPipe != null) {
                    // InvertToInvert is more correct.
                    _cachedSeparationDistance =
                        (GetHigherPipeElevation(AlignMode.Invert) - GetLowerPipeElevation(AlignMode.Obvert));
                } else {
                    _cachedSeparationDistance = double.NaN;
                }

                // With no settings entry the proximity field stays null here, and
                // ProximityDistance later fills it with NaN.
                SettingsCollection settings = Globals.Application.GetSettings() as SettingsCollection;
                if (settings != null) {
                    var crossingSettings =
                        settings.GetSettingsByType(typeof(SettingsCrossingPipeLabel)) as SettingsCrossingPipeLabel;
                    if (crossingSettings != null) {
                        _cachedProximityDistance = crossingSettings.ProximityCheckDistance;
                    }
                }
            } catch {
                _cachedCrossingLocation = null;
                _cachedSeparationDistance = double.NaN;
                _cachedProximityDistance = double.NaN;
                _cachedLowerPipe = null;
                _cachedHigherPipe = null;
            } finally {
                _cachePopulated = true;
                _isPopulatingCache = false;
            }
        }

        /// <summary>
        /// True when at least one crossing point is returned; a null pipe or a null point list
        /// gives false.
        /// </summary>
        public static bool DoPipesCross(IPipe         pipe1, IPipe pipe2) {
            bool pipesCross = false;
            if (pipe1 != null && pipe2 != null) {
                var pts = PipeCrossingLabels.GetPipeCrossingPoints(pipe1, pipe2);
                if (pts != null) {
                    pipesCross = pts.Count > 0;
                }
            }
            return pipesCross;
        }

        public static implicit operator Xrecord(PipeCrossing crossing)
        {
            // Each entry uses the extended-data string group code 1000: "ID=" with the decimal ID,
            // then "Pipe1=" and "Pipe2=" with the entity handles.
            Xrecord xRecord    = new Xrecord();
            ResultBuffer result = new ResultBuffer();

            result.Add(new TypedValue(1000, "ID=" + crossing.ID));
            result.Add(new TypedValue(1000, "Pipe1=" + crossing.Entity1));
            result.Add(new TypedValue(1000, "Pipe2=" + crossing.Entity2));

            if (crossing.CrossingLabels.Count > 0)
            {
                string crossingData = "Crossings=";
                // Each label must be a CrossingLabel, or the foreach cast throws
                // InvalidCastException.
                foreach (CrossingLabel label in crossing.CrossingLabels)
                {
                    // Optional parts are written only when present: styles when non-null, surface,
                    // alignment and view when their handle is positive, and Number when at least
                    // 0.
                    crossingData += $"[(ID:{label.ID})";

                    if (label.PlanStyle != null) { crossingData += $"(PlanStyle:{label.PlanStyle.ID})"; }
                    if (label.ProfileStyle != null) { crossingData += $"(ProfileStyle:{label.ProfileStyle.ID})"; }
                    if (label.ConflictStyle != null) { crossingData += $"(ConflictStyle:{label.ConflictStyle.ID})"; }
                    if (label.ProximityStyle != null) { crossingData += $"(ProximityStyle:{label.ProximityStyle.ID})"; }
                    if (label.Surface != null && label.Surface.Handle > 0) { crossingData += $"(Surface:{label.Surface.Handle})"; }
                    if (label.Alignment != null && label.Alignment.Handle > 0) { crossingData += $"(Alignment:{label.Alignment.Handle})"; }
                    if (label.ProfileView != null && label.ProfileView.Handle > 0) { crossingData += $"(PView:{label.ProfileView.Handle})"; }
                    if (label.CrossingNumber >= 0) { crossingData += $"(Number:{label.CrossingNumber})"; }
                    crossingData += "];";
                }
                // Groups end with "];", and the last ';' is trimmed, e.g.
                // "Crossings=[(ID:7)(PlanStyle:9)];[(ID:8)]".
                crossingData = crossingData.TrimEnd(';');
                result.Add(new TypedValue(1000, crossingData));
            }

            xRecord.Data = result;
            return xRecord;
        }

        public static explicit operator PipeCrossing(Xrecord data)
        {
            // A null Xrecord yields this empty crossing with a zero ID and Null entity ids.
            PipeCrossing crossing = new PipeCrossing();
            if (data != null)
            {
                Handle? p1Handle = null;
                Handle? p2Handle = null;

                foreach (var value in data.Data)
                {

                    if (value.Value.ToString().StartsWith("ID"))
                    {
                        // Trim strips the characters 'I', 'D' and '=' from both ends, which leaves
                        // the decimal digits of "ID=5" as "5".
                        crossing.ID = long.Parse(value.Value.ToString().Trim("ID=".ToCharArray()));
                    }
                    if (value.Value.ToString().StartsWith("Pipe1"))
                    {
                        // Substring(6) skips the six characters of "Pipe1=", and the rest is read
                        // as hexadecimal.
                        p1Handle = new Handle(Convert.ToInt64(value.Value.ToString().Substring(6), 16));
                    }
                    if (value.Value.ToString().StartsWith("Pipe2"))
                    {
                        p2Handle = new Handle(Convert.ToInt64(value.Value.ToString().Substring(6), 16));
                    }

                    // Once both handles are known the crossing is rebuilt from resolved ObjectIds
                    // with the ID carried over; this check runs on every later entry too,
                    // including the Crossings entry before its labels are parsed, so labels are
                    // kept only when that entry comes after both pipes, as the writer orders them.
                    if (p1Handle != null && p2Handle != null)
                    {
                        var newCrossingId = crossing.ID;
                        ObjectId ent1Id    = Classes.AutoCAD.GetObjectId(p1Handle.Value);
                        ObjectId ent2Id    = Classes.AutoCAD.GetObjectId(p2Handle.Value);

                        crossing           = new PipeCrossing(ent1Id, ent2Id);
                        crossing.ID        = newCrossingId;
                    }
                    if (value.Value.ToString().StartsWith("Crossings"))
                    {
                        // "[(ID:514633946807687516)(Style:514582644505013667)(Surface:246)(Alignment:394)(PView:600)];
                        // [(ID:514633948427265284)(Style:514582644505015092)(Surface:243)(Alignment:394)(PView:1028)]"
                        var charDataSets = value.Value.ToString().Split('[');
                        for (int i = 1; i < charDataSets.Length; i++)
                        {
                            // Example: "(ID:7)(PlanStyle:9)];" splits on '(' into "", "ID:7)" and
                            // "PlanStyle:9)];", and the trim below reduces these to "ID:7" and
                            // "PlanStyle:9".
                            var CrossingEntities = charDataSets[i].Split('(');

                            Handle? entityHandle = null;
                            Handle? surfaceHandle = null;
                            Handle? alignmentHandle = null;
                            Handle? viewHandle = null;

                            // Zero marks an absent style ID; the lookups below then find a style
                            // only if one has ID 0.
                            long planStyleId = 0;
                            long profStyleId = 0;
                            long confStyleId = 0;
                            long proxStyleId = 0;
                            int number = -1;

                            foreach (var crossingEntity in CrossingEntities)
                            {
                                // There is no try block here, so a malformed number makes Parse
                                // throw out of the whole conversion.
                                var value2 = crossingEntity.TrimStart('(').TrimEnd(';', ']', ')');
                                if (value2.StartsWith("ID:"))
                                {
                                    // Substring lengths match each prefix: "ID:" is 3 characters,
                                    // "PlanStyle:" 10, "ProfileStyle:" 13, and so on.
                                    entityHandle = new Handle(long.Parse(value2.Substring(3)));
                                }
                                if (value2.StartsWith("PlanStyle:"))
                                {
                                    planStyleId = long.Parse(value2.Substring(10));
                                }
                                if (value2.StartsWith("ProfileStyle:"))
                                {
                                    profStyleId = long.Parse(value2.Substring(13));
                                }
                                if (value2.StartsWith("ConflictStyle:"))
                                {
                                    confStyleId = long.Parse(value2.Substring(14));
                                }
                                if (value2.StartsWith("ProximityStyle:"))
                                {
                                    proxStyleId = long.Parse(value2.Substring(15));
                                }
                                if (value2.StartsWith("Surface:"))
                                {
                                    surfaceHandle = new Handle(long.Parse(value2.Substring(8)));
                                }
                                if (value2.StartsWith("Alignment:"))
                                {
                                    alignmentHandle = new Handle(long.Parse(value2.Substring(10)));
                                }
                                if (value2.StartsWith("PView:"))
                                {
                                    viewHandle = new Handle(long.Parse(value2.Substring(6)));
                                }
                                if (value2.StartsWith("Number:"))
                                {
                                    number = int.Parse(value2.Substring(7));
                                }
                            }

                            // Groups without an ID entry are skipped, unlike the list constructor,
                            // which builds a label for every group.
                            if (entityHandle != null)
                            {
                                ObjectId    labelId     = Classes.AutoCAD.GetObjectId(entityHandle.Value);
                                // The plan style falls back to the profile style when no plan
                                // style ID matches.
                                IPipeCrossingLabel label = new CrossingLabel(labelId, 
                                    crossing,
                                    (StylesCollections.CrossingLabelStylesCollection
                                        .FirstOrDefault(x => x.ID == planStyleId) as CrossingLabelStyle) ??
                                    (StylesCollections.CrossingLabelStylesCollection
                                        .FirstOrDefault(x => x.ID == profStyleId) as CrossingLabelStyle),
                                    surfaceHandle,
                                    alignmentHandle,
                                    viewHandle,
                                    number);
                                label.ConflictStyle = (StylesCollections.CrossingLabelStylesCollection
                                            .FirstOrDefault(x => x.ID == confStyleId) as CrossingLabelStyle);
                                label.ProximityStyle = (StylesCollections.CrossingLabelStylesCollection
                                            .FirstOrDefault(x => x.ID == proxStyleId) as CrossingLabelStyle);
                                crossing.CrossingLabels.Add(label);
                            }

                        }
                    }
                }
            }
            return crossing;
        }

        public bool Equals(PipeCrossing other)
        {
            if (other == null)
            {
                return false;
            }
            // Only the IDs are compared; two crossings over the same pipes with different IDs are
            // unequal.
            if (ID != other.ID)
            {
                return false;
            }

            return true;
        }
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }
            // Requires the exact runtime type, so an instance of a derived class never equals a
            // PipeCrossing through this overload.
            if (other.GetType() != typeof(PipeCrossing))
            {
                return false;
            }

            return Equals((PipeCrossing)other);
        }
    }
}
