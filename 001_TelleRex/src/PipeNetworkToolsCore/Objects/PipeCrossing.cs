/*
 * PipeCrossing records two crossing drawing entities by ObjectId, classifies the pair as a
 * CrossingType, keeps a list of crossing labels, and stores itself to and from an Xrecord of group
 * code 1000 strings. Geometry derived from the two entities (the crossing point, which pipe is
 * higher or lower, the separation and the proximity threshold) is computed by EnsureCrossingCache
 * and kept in the cache fields until InvalidateCrossingCache clears them. Each geometry getter
 * calls EnsureCrossingCache first and does its own computation only when the cached value is still
 * null. Constructors raise _isUpdating so the CrossingLabels setter does not call
 * CrossingsCollection.Update on a half-built object. ToXRecord resets IsModified, and two
 * crossings are equal when their IDs match.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Utilities;
using PipeNetworkToolsCore.Objects.Labels;
using CysaVia;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Settings;
using MELMEVEX_Resources.Interfaces.Styles;
using Settings;
using Settings.Enums;
using MELMEVEX_Styles;

namespace PipeNetworkToolsCore.Objects
{
    [Serializable]
    public class PipeCrossing : CollectibleBase, IPipeCrossing, IEquatable<PipeCrossing?>
    {
        #region Fields

        /// <summary>
        /// True only while EnsureCrossingCache is running. It blocks recursive population when a
        /// getter is reached from inside it, and it lets GetHigherPipeElevation and
        /// GetLowerPipeElevation read the pipes already cached.
        /// </summary>
        private bool _isPopulatingCache;
        /// <summary>
        /// Set in EnsureCrossingCache's finally block, so a population that threw still counts as
        /// done and is not retried until InvalidateCrossingCache runs.
        /// </summary>
        private bool _cachePopulated;
        /// <summary>
        /// Null means not computed yet. NaN means computed, but the pipes have no crossing or the
        /// computation failed.
        /// </summary>
        private double? _cachedSeparationDistance;
        private double? _cachedProximityDistance;
        private IPipe? _cachedLowerPipe;
        private IPipe? _cachedHigherPipe;
        private IPoint? _cachedCrossingLocation;

        /// <summary>
        /// While true, the CrossingLabels setter skips CrossingsCollection.Update. It also keeps
        /// that update from re-entering if it assigns the collection again.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Shared by all instances and read or written only under _idLock, so two threads never get
        /// the same ID.
        /// </summary>
        private static long _lastIssuedId;
        private static readonly object _idLock = new object();

        #endregion

        #region Properties

        #region Interface Properties


        /// <summary>
        /// Set only by DetermineCrossingType, from the database classes of the two entities.
        /// </summary>
        public CrossingType CrossingType
        {
            get { return _crossingType; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// ToXRecord sets this to false once the crossing has been written out.
        /// </summary>
        public bool IsModified { get; private set; } = false;

        /// <summary>
        /// Returns a bool indicating if the cache is valid. 
        /// There are times when the cache is invalidated or not present.
        /// Do not use if you need a valid crossing cache.
        /// </summary>
        public bool CacheIsValid
        {
            // Also true after a population that threw, so it reports that the cache was filled,
            // not that the values in it are usable.
            get { return _cachePopulated; }
        }

        #endregion

        #region Database Properties

        public override string Name
        {

            // The decimal text of ID. For example, ID 638000000000000005 gives the Name
            // "638000000000000005".
            get { return ID.ToString(); }
        }

        [DataSerialize("ID")]
        public override long ID
        {
            // The ID is held as an AutoCAD Handle. The getter returns its numeric Value.
            get { return _id.Value; }
            set
            {
                long oldId = _id.Value;
                // The handle is replaced and OnModified raised only when the value really changes,
                // so assigning the same ID marks nothing as modified.
                if (value != oldId)
                {
                    _id = new Handle(value);
                    OnModified();
                }
            }
        }

        #region CrossingLabels

        [DataSerialize("CrossingLabels")]
        public ObservableCollection<IPipeCrossingLabel> CrossingLabels
        {
            get
            {
                // Created lazily so the getter never returns null, even before any assignment.
                if (_crossingLabels == null)
                    _crossingLabels = new ObservableCollection<IPipeCrossingLabel>();

                return _crossingLabels;
            }
            set
            {
                // Reference comparison. Assigning the collection already held does nothing, not
                // even raise OnModified.
                if (_crossingLabels != value)
                {
                    _crossingLabels = value;
                    // Constructors keep _isUpdating true, so the labels collection they assign is
                    // not pushed to CrossingsCollection before the crossing is complete.
                    if (!_isUpdating)
                    {
                        _isUpdating = true;
                        CysaVia.CrossingsCollection.Update(this);
                        _isUpdating = false;
                    }

                    // The change handler is attached to the newly assigned collection, so later
                    // adds and removes in it raise OnModified.
                    _crossingLabels.CollectionChanged += CrossingLabels_CollectionChanged;
                    OnModified();
                }
            }
        }

        private ObservableCollection<IPipeCrossingLabel> _crossingLabels;

        #endregion

        #region Entity ID 1

        /// <summary>
        /// Handle of the first entity. The Xrecord conversion writes it under the key "Pipe1".
        /// </summary>
        [DataSerialize("Entity1")]
        public Handle Entity1 => _entId1.Handle;
        private ObjectId _entId1;


        #endregion

        #region Entity ID 2

        [DataSerialize("Entity2")]
        public Handle Entity2 => _entId2.Handle;
        private ObjectId _entId2;


        #endregion

        #region CrossingType

        private CrossingType _crossingType;

        #endregion

        #region ID

        private Handle _id;

        #endregion

        #endregion

        #endregion

        #region Read-Only Properties

        #region IPipeCrossing Members

        /// <summary>
        /// The first point returned by GetPipeCrossingPoints with tolerance 0.05. It is null when
        /// either entity id is null or the entities do not cross.
        /// </summary>
        public IPoint? CrossingLocation
        {
            get
            {
                EnsureCrossingCache();
                if (_cachedCrossingLocation != null) return _cachedCrossingLocation;

                if (!_entId1.IsNull && !_entId2.IsNull)
                {
                    // Reached only when the cache holds no location, for example while the cache
                    // is being populated.
                    var crossingPoints = PipeNetworkTools.PipeCrossingLabels.GetPipeCrossingPoints(
                        new Pipe(_entId1), new Pipe(_entId2), 0.05);
                    if (crossingPoints != null && crossingPoints.Count > 0)
                    {
                        _cachedCrossingLocation = new Point(crossingPoints[0]);
                    }
                }

                return _cachedCrossingLocation;
            }
        }

        /// <summary>
        /// Picks the pipe with the greater centerline elevation at the crossing location. For
        /// example, centerlines of 101.2 and 100.8 make the first pipe the higher one. When the two
        /// are equal, the second pipe is returned.
        /// </summary>
        public IPipe? HigherPipe
        {
            get
            {
                EnsureCrossingCache();
                if (_cachedHigherPipe != null) return _cachedHigherPipe;

                if (!_entId1.IsNull && !_entId2.IsNull)
                {
                    var netPipe1 = new Pipe(_entId1);
                    var netPipe2 = new Pipe(_entId2);

                    double pipe1Elev = netPipe1.GetElevationAtPoint(AlignMode.Centerline, CrossingLocation);
                    double pipe2Elev = netPipe2.GetElevationAtPoint(AlignMode.Centerline, CrossingLocation);

                    if (pipe1Elev > pipe2Elev)
                        _cachedHigherPipe = netPipe1;
                    else
                        _cachedHigherPipe = netPipe2;
                }
                else
                {
                    _cachedHigherPipe = null;
                }

                return _cachedHigherPipe;
            }
        }

        /// <summary>
        /// Picks the pipe with the smaller centerline elevation at CrossingLocation. This path runs
        /// only when EnsureCrossingCache left no lower pipe cached.
        /// </summary>
        public IPipe? LowerPipe
        {
            get
            {
                EnsureCrossingCache();
                if (_cachedLowerPipe != null) return _cachedLowerPipe;

                if (!_entId1.IsNull && !_entId2.IsNull)
                {
                    var netPipe1 = new Pipe(_entId1);
                    var netPipe2 = new Pipe(_entId2);

                    double pipe1Elev = netPipe1.GetElevationAtPoint(AlignMode.Centerline, CrossingLocation);
                    double pipe2Elev = netPipe2.GetElevationAtPoint(AlignMode.Centerline, CrossingLocation);

                    if (pipe1Elev < pipe2Elev)
                        _cachedLowerPipe = netPipe1;
                    else
                        _cachedLowerPipe = netPipe2;
                }
                else
                {
                    _cachedLowerPipe = null;
                }

                return _cachedLowerPipe;
            }
        }

        public IEntity HigherEntity
        {
            get
            {
                EnsureCrossingCache();
                return null;
            }
        }

        public IEntity LowerEntity
        {
            get
            {
                EnsureCrossingCache();
                return null;
            }
        }

        /// <summary>
        /// The higher pipe's Obvert elevation minus the lower pipe's Invert elevation at the
        /// crossing. For example, 102.0 − 99.5 = 2.5.
        /// </summary>
        public double SeparationDistance
        {
            get
            {
                EnsureCrossingCache();
                // EnsureCrossingCache normally leaves this value non-null, either the computed
                // difference or NaN, so most reads return here.
                if (_cachedSeparationDistance != null) return (double)_cachedSeparationDistance;
                if (PipesCross && !_entId1.IsNull && !_entId2.IsNull)
                {
                    _cachedSeparationDistance = GetHigherPipeElevation(AlignMode.Obvert) -
                                                GetLowerPipeElevation(AlignMode.Invert);
                }

                _cachedSeparationDistance = double.NaN;
                return (double)_cachedSeparationDistance;
            }
        }

        public bool PipesCross
        {
            // True exactly when a crossing location was found, which is also what makes
            // SeparationDistance a number rather than NaN.
            get {  return CrossingLocation != null; }
        }

        public bool PipesConflict
        {
            // NaN < 0 is false, so a pair with no separation value never reports a conflict.
            get { return SeparationDistance < 0; }
        }

        public bool PipesInProximity
        {
            // Compares against the proximity setting. For example, a separation of 0.4 against a
            // distance of 0.5 gives true. Any comparison involving NaN is false, so a missing
            // separation or missing settings gives false.
            get { return SeparationDistance < ProximityDistance; }
        }

        /// <summary>
        /// Read from the ProximityCheckDistance value of the SettingsCrossingPipeLabel settings. It
        /// is NaN when those settings cannot be found.
        /// </summary>
        public double ProximityDistance
        {
            get
            {
                EnsureCrossingCache();
                if (_cachedProximityDistance != null) return (double)_cachedProximityDistance;

                // NaN is stored before the lookup, so when no settings are found the cache still
                // holds a non-null value and the lookup is not repeated until the cache is
                // invalidated.
                _cachedProximityDistance = double.NaN;
                var generalSettings = Globals.Application.GetSettings(false) as SettingsCollection;
                if (generalSettings != null)
                {
                    var settings = generalSettings.GetSettingsByType(typeof(SettingsCrossingPipeLabel)) as SettingsCrossingPipeLabel;
                    if (settings != null)
                    {
                        _cachedProximityDistance = settings.ProximityCheckDistance;
                    }
                }
                return (double)_cachedProximityDistance;
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both entity ids at their default values and does not run DetermineCrossingType.
        /// The explicit Xrecord cast starts from this constructor.
        /// </summary>
        public PipeCrossing()
        {
            // Keeps the CrossingLabels setter from calling CrossingsCollection.Update while the
            // object is still being built.
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";

            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged += CrossingLabels_CollectionChanged;

            // The ID comes from clock ticks, and it is the only thing Equals compares. Each new
            // ID is kept above the last one issued, so crossings built within one tick differ.
            ID = NextId();

            // Starts the cache empty so the first geometry read populates it.
            InvalidateCrossingCache();
            _isUpdating = false;
        }

        /// <summary>
        /// DetermineCrossingType reads the ObjectClass of both ids, so it must run after both are
        /// assigned.
        /// </summary>
        public PipeCrossing(ObjectId entity1, ObjectId entity2)
        {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";

            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged += CrossingLabels_CollectionChanged;

            _entId1 = entity1;
            _entId2 = entity2;
            DetermineCrossingType();
            ID = NextId();

            InvalidateCrossingCache();
            _isUpdating = false;
        }

        public PipeCrossing(IPipe entity1, IPipe entity2)
        {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";

            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();
            CrossingLabels.CollectionChanged += CrossingLabels_CollectionChanged;

            // This cast assumes both arguments are MelmevexEntity instances; any other IPipe
            // implementation throws InvalidCastException.
            _entId1 = ((MelmevexEntity)entity1).ObjectId;
            _entId2 = ((MelmevexEntity)entity2).ObjectId;
            DetermineCrossingType();
            ID = NextId();

            InvalidateCrossingCache();
            _isUpdating = false;
        }

        /// <summary>
        /// Builds a crossing from stored key/value pairs. "ID" is decimal, "Pipe1" and "Pipe2" are
        /// hexadecimal handles, and "CrossingLabels" or "Crossings" holds the label text. Any other
        /// key is ignored.
        /// </summary>
        public PipeCrossing(List<KeyValuePair<string, object>> data)
        {
            _isUpdating = true;
            _collectiblesParentKey = "MelmevexCrossings";
            CrossingLabels = new ObservableCollection<IPipeCrossingLabel>();

            foreach (var loadItem in data)
            {
                if (loadItem.Key == "ID")
                    ID = long.Parse(loadItem.Value.ToString()!);

                else if (loadItem.Key == "CrossingLabels" || loadItem.Key == "Crossings")
                {
                    string crossingData = loadItem.Value.ToString()!;
                    if (crossingData.Length > 0)
                    {
                        // Labels are separated by ';', for example
                        // "[(ID:452)(PlanStyle:12)(Number:2)];[(ID:453)]", giving one label per
                        // segment.
                        string[] dataItems = crossingData.Split(';');
                        if (dataItems.Length > 0)
                        {
                            foreach (string dataItem in dataItems)
                            {
                                // For "[(ID:452)(PlanStyle:12)(Number:2)]" the trims give
                                // "(ID:452)(PlanStyle:12)(Number:2", and splitting on ')' gives
                                // "(ID:452", "(PlanStyle:12" and "(Number:2".
                                string[] chars = dataItem.TrimStart('[').TrimEnd(']').TrimEnd(')').Split(')');
                                ObjectId styleId = ObjectId.Null;
                                Handle? surfaceHandle = null;
                                Handle? alignHandle = null;
                                Handle? pviewHandle = null;
                                int number = -1;
                                ICrossingLabelStyle? pStyle = null;
                                ICrossingLabelStyle? profStyle = null;
                                ICrossingLabelStyle? confStyle = null;
                                ICrossingLabelStyle? proxStyle = null;

                                foreach (var c in chars)
                                {
                                    try
                                    {
                                        var cleanedKeyValuePair = c.TrimStart('(');
                                        string[] keyValue = cleanedKeyValuePair.Split(':');
                                        // A pair without ':' throws IndexOutOfRangeException here.
                                        // The catch below skips that pair and parsing continues
                                        // with the next.
                                        string dataKey = keyValue[1];
                                        dataKey = dataKey.TrimStart('(').TrimEnd(')');

                                        // The label's object handle, read as a decimal number.
                                        if (keyValue[0] == "ID")
                                            styleId = AutoCAD.GetObjectId(new Handle(long.Parse(dataKey)));

                                        else if (keyValue[0] == "Style")
                                        {
                                            // A "Style" value is first matched by style name, then
                                            // as a numeric style ID. A match by ID also fills
                                            // profStyle.
                                            pStyle = StylesCollections.
                                                               CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                                   x.Name == keyValue[1]) as CrossingLabelStyle;
                                            if (pStyle == null)
                                            {
                                                pStyle = StylesCollections.
                                                    CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                        x.ID == Int64.Parse(keyValue[1])) as CrossingLabelStyle;
                                                profStyle = pStyle;
                                                if (pStyle == null)
                                                {
                                                    // This exception is thrown inside the same try
                                                    // block, so the catch below absorbs it and the style
                                                    // is simply left null.
                                                    throw new Exception($"Error reading stored Crossing Label Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {CysaVia.StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                                }
                                            }
                                        }
                                        else if (keyValue[0] == "PlanStyle")
                                        {
                                            // "PlanStyle" overwrites any style already found
                                            // through a "Style" key for this label.
                                            pStyle = StylesCollections.
                                                CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                    x.ID == Int64.Parse(keyValue[1])) as CrossingLabelStyle;
                                            if (pStyle == null)
                                            {
                                                throw new Exception($"Error reading stored Crossing Label Plan Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {CysaVia.StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ProfileStyle")
                                        {
                                            profStyle = StylesCollections.
                                                CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                    x.ID == Int64.Parse(keyValue[1])) as CrossingLabelStyle;
                                            if (profStyle == null)
                                            {
                                                throw new Exception($"Error reading stored Crossing Label Profile Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {CysaVia.StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ConflictStyle")
                                        {
                                            confStyle = StylesCollections.
                                                CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                    x.ID == Int64.Parse(keyValue[1])) as CrossingLabelStyle;
                                            if (confStyle == null)
                                            {
                                                throw new Exception($"Error reading stored Crossing Label Conflict Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {CysaVia.StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "ProximityStyle")
                                        {
                                            proxStyle = StylesCollections.
                                                CrossingLabelStylesCollection.FirstOrDefault(x =>
                                                    x.ID == Int64.Parse(keyValue[1])) as CrossingLabelStyle;
                                            if (proxStyle == null)
                                            {
                                                throw new Exception($"Error reading stored Crossing Label Proximity Style '{keyValue[1]}' from StylesCollections.CrossingLabelStylesCollection, which contains {CysaVia.StylesCollections.CrossingLabelStylesCollection.Count} styles.");
                                            }
                                        }
                                        else if (keyValue[0] == "Alignment")
                                        {
                                            // A non-numeric handle throws FormatException, which
                                            // the catch absorbs, leaving the handle null.
                                            long alignHandleNumber = Int64.Parse(dataKey);
                                            alignHandle = new Handle(alignHandleNumber);
                                        }
                                        else if (keyValue[0] == "Surface")
                                        {
                                            long surfaceHandleNumber = Int64.Parse(dataKey);
                                            surfaceHandle = new Handle(surfaceHandleNumber);
                                        }
                                        else if (keyValue[0] == "PView")
                                        {
                                            long pViewHandleNumber = Int64.Parse(dataKey);
                                            pviewHandle = new Handle(pViewHandleNumber);
                                        }
                                        else if (keyValue[0] == "Number")
                                        {
                                            // On failure int.TryParse sets number to 0, so
                                            // "Number:abc" yields 0 rather than the default −1.
                                            int.TryParse(dataKey, out number);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // nothing for now
                                    }
                                }

                                // A label is created for every segment, even one whose pairs all
                                // failed. In that case styleId is ObjectId.Null and number stays
                                // −1. The plan style is preferred, and the profile style is used
                                // only when no plan style was found.
                                IPipeCrossingLabel layoutData = new CrossingLabel(styleId, this,
                                    pStyle ?? profStyle, surfaceHandle, alignHandle, pviewHandle, number)
                                {
                                    ConflictStyle = confStyle, ProximityStyle = proxStyle, CrossingNumber = number
                                };

                                CrossingLabels.Add(layoutData);
                            }
                        }
                    }
                }
                else if (loadItem.Key == "Pipe1")
                    _entId1 = AutoCAD.GetObjectId(new Handle(
                        Convert.ToInt64(loadItem.Value.ToString(), 16)));
                else if (loadItem.Key == "Pipe2")
                    _entId2 = AutoCAD.GetObjectId(new Handle(
                        Convert.ToInt64(loadItem.Value.ToString(), 16)));
            }

            // Runs after every pair has been read, because the Pipe keys can come in any order.
            // Ids that never appeared keep their default values.
            DetermineCrossingType();
            InvalidateCrossingCache();
            _isUpdating = false;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any add, remove, replace or reset in the labels collection marks the crossing as
        /// modified.
        /// </summary>
        private void CrossingLabels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnModified();
        }

        #endregion

        #region Methods

        #region Get methods

        /// <summary>
        /// While the cache is being populated, it answers from the cached higher pipe and location
        /// using the requested mode. Otherwise it finds the crossing point again, picks the pipe
        /// with the greater centerline elevation, and returns that pipe's Obvert elevation. It
        /// returns NaN when there is no crossing.
        /// </summary>
        public double GetHigherPipeElevation(AlignMode alignMode)
        {
            // EnsureCrossingCache relies on this branch when it computes the separation. It avoids
            // a second intersection search and uses exactly the pipes that were cached.
            if (_isPopulatingCache && _cachedHigherPipe != null && _cachedLowerPipe != null)
                return _cachedHigherPipe.GetElevationAtPoint(alignMode, _cachedCrossingLocation);

            IPoint? crossLoc = null;
            if (!_entId1.IsNull && !_entId2.IsNull)
            {
                var crossingPoints = PipeNetworkTools.PipeCrossingLabels.GetPipeCrossingPoints(_entId1, _entId2, 0.05);
                if (crossingPoints != null && crossingPoints.Count > 0)
                    crossLoc = new Point(crossingPoints[0]);
            }

            if (crossLoc != null && !_entId2.IsNull && !_entId1.IsNull)
            {
                var netPipe1 = new Pipe(_entId1);
                var netPipe2 = new Pipe(_entId2);

                double pipe1Elev = netPipe1.GetElevationAtPoint(AlignMode.Centerline, crossLoc);
                double pipe2Elev = netPipe2.GetElevationAtPoint(AlignMode.Centerline, crossLoc);

                // On equal centerline elevations the second pipe's obvert is returned.
                if (pipe1Elev > pipe2Elev)
                    return netPipe1.GetElevationAtPoint(AlignMode.Obvert, crossLoc);
                else
                    return netPipe2.GetElevationAtPoint(AlignMode.Obvert, crossLoc);
            }

            return double.NaN;
        }

        /// <summary>
        /// Mirror of GetHigherPipeElevation. Outside cache population it returns the Invert
        /// elevation of the pipe with the smaller centerline elevation, or NaN when the entities do
        /// not cross.
        /// </summary>
        public double GetLowerPipeElevation(AlignMode alignMode)
        {
            if (_isPopulatingCache && _cachedHigherPipe != null && _cachedLowerPipe != null) 
                return _cachedLowerPipe.GetElevationAtPoint(alignMode, _cachedCrossingLocation);

            IPoint? crossLoc = null;
            if (!_entId1.IsNull && !_entId2.IsNull)
            {
                var crossingPoints = PipeNetworkTools.PipeCrossingLabels.GetPipeCrossingPoints(_entId1, _entId2, 0.05);
                if (crossingPoints != null && crossingPoints.Count > 0)
                    crossLoc = new Point(crossingPoints[0]);
            }

            if (crossLoc != null && !_entId2.IsNull && !_entId1.IsNull)
            {
                var netPipe1 = new Pipe(_entId1);
                var netPipe2 = new Pipe(_entId2);

                double pipe1Elev = netPipe1.GetElevationAtPoint(AlignMode.Centerline, crossLoc);
                double pipe2Elev = netPipe2.GetElevationAtPoint(AlignMode.Centerline, crossLoc);

                // On equal centerline elevations the second pipe's invert is returned.
                if (pipe1Elev < pipe2Elev)
                    return netPipe1.GetElevationAtPoint(AlignMode.Invert, crossLoc);
                else
                    return netPipe2.GetElevationAtPoint(AlignMode.Invert, crossLoc);
            }

            return double.NaN;
        }

        #endregion

        #region Label Methods

        public IPipeCrossingLabel CreateLabel(object CrossingPipeLabelSettings)
        {
            IPipeCrossingLabel newLabel = null;

            CrossingLabels.Add(newLabel);
            OnModified();
            return newLabel;
        }

        /// <summary>
        /// Appends the label and returns IndexOf, the first occurrence. If the same label was
        /// already in the list, the earlier index is returned rather than Count − 1.
        /// </summary>
        public int AddLabel(IPipeCrossingLabel newLabel)
        {
            CrossingLabels.Add(newLabel);
            OnModified();
            return CrossingLabels.IndexOf(newLabel);
        }

        /// <summary>
        /// Removing a label that is not in the list leaves the list unchanged, but OnModified still
        /// runs.
        /// </summary>
        public void RemoveLabel(IPipeCrossingLabel newLabel)
        {
            CrossingLabels.Remove(newLabel);
            OnModified();
        }

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException before OnModified runs.
        /// </summary>
        public void RemoveLabelAt(int index)
        {
            CrossingLabels.RemoveAt(index);
            OnModified();
        }

        #endregion

        /// <summary>
        /// Uses the clock ticks unless they are not above the last ID issued, in which case it
        /// returns last + 1. For example, if the last ID is 638000000000000005 and the ticks read
        /// the same, 638000000000000006 is issued. If the clock moves backward, IDs keep rising by
        /// one.
        /// </summary>
        private static long NextId()
        {
            lock (_idLock)
            {
                long ticks = DateTime.Now.Ticks;
                _lastIssuedId = ticks > _lastIssuedId ? ticks : _lastIssuedId + 1;
                return _lastIssuedId;
            }
        }

        /// <summary>
        /// Maps the database classes of the two entities to a CrossingType. Gravity Pipe,
        /// PressurePipe and Polyline3d are the recognized classes. For example, a PressurePipe with
        /// a Polyline3d gives ExistPipeOnPrsPipe. A gravity Pipe with an unrecognized class gives
        /// GrvPipeOnExistPipe.
        /// </summary>
        private void DetermineCrossingType()
        {
            // When both entities have the same class, a recognized class maps to its matching pair
            // type. Two entities of any other identical class give Unknown.
            if (_entId1.ObjectClass == _entId2.ObjectClass)
            {
                // From the same side
                if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    // * Gravity pipes
                    _crossingType = CrossingType.GrvPipeOnGrvPipe;
                    return;
                }
                else if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    // * Pressure pipes
                    _crossingType = CrossingType.PrsPipeOnPrsPipe;
                    return;
                }
                else if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
                {
                    // * Survey pipes
                    _crossingType = CrossingType.ExistPipeOnExistPipe;
                    return;
                }

                _crossingType = CrossingType.Unknown;
                return;
            }

            if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
            {
                if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    // * Gravity pipes
                    _crossingType = CrossingType.GrvPipeOnGrvPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    // Gravity pipe over a pressure pipe
                    _crossingType = CrossingType.PrsPipeOnGrvPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
                {
                    // Gravity pipe over an existing pipe
                    _crossingType = CrossingType.ExistPipeOnGrvPipe;
                    return;
                }

                _crossingType = CrossingType.GrvPipeOnExistPipe;
                return;
            }

            if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
            {
                if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    // Pressure pipe over a gravity pipe
                    _crossingType = CrossingType.PrsPipeOnGrvPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    // * Pressure pipes
                    _crossingType = CrossingType.PrsPipeOnPrsPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
                {
                    // Pressure pipe over an existing pipe
                    _crossingType = CrossingType.ExistPipeOnPrsPipe;
                    return;
                }

                _crossingType = CrossingType.PrsPipeOnExistPipe;
                return;
            }

            if (_entId1.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
            {
                if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    // Existing pipe over a gravity pipe
                    _crossingType = CrossingType.ExistPipeOnGrvPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
                {
                    // Existing pipe over a pressure pipe
                    _crossingType = CrossingType.ExistPipeOnPrsPipe;
                    return;
                }
                else if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
                {
                    // * Survey pipes
                    _crossingType = CrossingType.ExistPipeOnExistPipe;
                    return;
                }

                _crossingType = CrossingType.ExistPipeOnUnknown;
                return;
            }

            // Ok, so the objLower is the enitty we know lest about.
            // There is some risk here, but lets check the others
            if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
            {
                _crossingType = CrossingType.GrvPipeOnExistPipe;
                return;
            }

            if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.PressurePipe)))
            {
                _crossingType = CrossingType.PrsPipeOnExistPipe;
                return;
            }

            if (_entId2.ObjectClass == RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)))
            {
                _crossingType = CrossingType.ExistPipeOnUnknown;
                return;
            }

            _crossingType = CrossingType.Unknown;
        }

        /// <summary>
        /// Each label must be a CrossingLabel, or the cast throws InvalidCastException before
        /// IsModified is cleared. The returned Xrecord comes from the implicit conversion below.
        /// </summary>
        public override object ToXRecord()
        {
            foreach (var label in CrossingLabels)
                ((CrossingLabel) label).ToXRecord();

            IsModified = false;
            return (Xrecord) this;
        }

        /// <summary>
        /// The geometry getters keep returning the old cached values until this runs. Clearing
        /// _cachePopulated makes the next getter call repopulate the cache.
        /// </summary>
        public override void InvalidateCrossingCache()
        {
            _cachePopulated = false;
            _cachedSeparationDistance = null;
            _cachedProximityDistance = null;
            _cachedLowerPipe = null;
            _cachedHigherPipe = null;
            _cachedCrossingLocation = null;
        }

        /// <summary>
        /// The steps run in a fixed order. The location is found first, the higher and lower pipes
        /// are chosen from it, and the separation is then computed through the elevation methods,
        /// which read those cached pipes because _isPopulatingCache is set. Returning early while
        /// the flag is set stops getters called during population from recursing.
        /// </summary>
        public override void EnsureCrossingCache()
        {
            if (_cachePopulated || _isPopulatingCache) return;
            _isPopulatingCache = true;

            try
            {
                _cachedCrossingLocation = null;
                if (!_entId1.IsNull && !_entId2.IsNull)
                {
                    var crossingPoints =
                        PipeNetworkTools.PipeCrossingLabels.GetPipeCrossingPoints(
                            new Pipe(_entId1), new Pipe(_entId2), 0.05);
                    if (crossingPoints != null && crossingPoints.Count > 0)
                        _cachedCrossingLocation = new Point(crossingPoints[0]);
                }

                _cachedHigherPipe = null;
                _cachedLowerPipe = null;

                if (!_entId1.IsNull && !_entId2.IsNull)
                {
                    var netPipe1 = new Pipe(_entId1);
                    var netPipe2 = new Pipe(_entId2);

                    double pipe1Elev = netPipe1.GetElevationAtPoint(AlignMode.Centerline, _cachedCrossingLocation);
                    double pipe2Elev = netPipe2.GetElevationAtPoint(AlignMode.Centerline, _cachedCrossingLocation);

                    // When the centerlines are equal, the second pipe becomes the higher one and
                    // the first the lower one, so the two cached pipes always differ.
                    if (pipe1Elev > pipe2Elev)
                    {
                        // pipe 1 is higher
                        _cachedHigherPipe = netPipe1;
                        _cachedLowerPipe = netPipe2;
                    }
                    else
                    {
                        _cachedHigherPipe = netPipe2;
                        _cachedLowerPipe = netPipe1;
                    }
                }

                // When no crossing point was found, the separation is cached as NaN, which makes
                // PipesConflict and PipesInProximity false.
                if (_cachedCrossingLocation != null && _cachedHigherPipe != null && _cachedLowerPipe != null)
                {
                    _cachedSeparationDistance = GetHigherPipeElevation(AlignMode.Obvert) -
                                                GetLowerPipeElevation(AlignMode.Invert);
                }
                else
                {
                    _cachedSeparationDistance = double.NaN;
                }

                // If the settings are missing, the proximity distance stays null here, and the
                // ProximityDistance getter then does its own lookup and stores NaN.
                var generalSettings = Globals.Application.GetSettings(false) as SettingsCollection;
                if (generalSettings != null)
                {
                    var settings =
                        generalSettings.GetSettingsByType(typeof(SettingsCrossingPipeLabel)) as
                            SettingsCrossingPipeLabel;
                    if (settings != null)
                    {
                        _cachedProximityDistance = settings.ProximityCheckDistance;
                    }
                }
            }
            catch
            {
                _cachedCrossingLocation = null;
                _cachedSeparationDistance = double.NaN;
                _cachedProximityDistance = double.NaN;
                _cachedLowerPipe = null;
                _cachedHigherPipe = null;
            }
            finally
            {
                _cachePopulated = true;
                _isPopulatingCache = false;
            }
        }

        #region Static Methods

        /// <summary>
        /// Returns false when either pipe is null or no point list comes back. It uses the same
        /// 0.05 tolerance as the instance geometry.
        /// </summary>
        public static bool DoPipesCross(IPipe pipe1, IPipe pipe2)
        {
            bool pipesCross = false;

            if (pipe1 != null && pipe2 != null)
            {
                var crossingPoints = PipeNetworkTools.PipeCrossingLabels.GetPipeCrossingPoints(pipe1, pipe2, 0.05);
                if (crossingPoints != null)
                    pipesCross = crossingPoints.Count > 0;
            }

            return pipesCross;
        }


        #endregion

        #endregion

        #region Casting

        /// <summary>
        /// Writes "ID=" with the decimal ID, then "Pipe1=" and "Pipe2=" with each handle's string
        /// form, which the reading side parses as hexadecimal. A "Crossings=" entry follows only
        /// when labels exist.
        /// </summary>
        public static implicit operator Xrecord(PipeCrossing crossing)
        {
            var data = new Xrecord();
            var resultBuffer = new ResultBuffer();
            resultBuffer.Add(new TypedValue(1000, "ID=" + crossing.ID));
            resultBuffer.Add(new TypedValue(1000, "Pipe1=" + crossing.Entity1));
            resultBuffer.Add(new TypedValue(1000, "Pipe2=" + crossing.Entity2));

            if (crossing.CrossingLabels.Count > 0)
            {
                // Builds text such as "Crossings=[(ID:452)(PlanStyle:12)(Number:2)];[(ID:453)]".
                // Each optional part is written only when present, and the trailing ';' is trimmed
                // after the loop.
                string labelsData = "Crossings=";
                // Each label is cast to CrossingLabel, so any other IPipeCrossingLabel
                // implementation throws InvalidCastException.
                foreach (CrossingLabel label in crossing.CrossingLabels)
                {
                    labelsData += $"[(ID:{label.ID})";
                    if (label.PlanStyle != null) labelsData += $"(PlanStyle:{label.PlanStyle.ID})";
                    if (label.ProfileStyle != null) labelsData += $"(ProfileStyle:{label.ProfileStyle.ID})";
                    if (label.ConflictStyle != null) labelsData += $"(ConflictStyle:{label.ConflictStyle.ID})";
                    if (label.ProximityStyle != null) labelsData+= $"(ProximityStyle:{label.ProximityStyle.ID})";
                    if (label.Surface != null && label.Surface.Handle > 0) labelsData+= $"(Surface:{label.Surface.Handle})";
                    if (label.Alignment != null && label.Alignment.Handle > 0) labelsData+= $"(Alignment:{label.Alignment.Handle})";
                    if (label.ProfileView != null && label.ProfileView.Handle > 0) labelsData+= $"(PView:{label.ProfileView.Handle})";
                    // A negative number is not written. Both readers then leave it at −1.
                    if (label.CrossingNumber >= 0) labelsData+= $"(Number:{label.CrossingNumber})";
                    labelsData += "];";
                }

                labelsData = labelsData.TrimEnd(';');
                resultBuffer.Add(new TypedValue(1000, labelsData));
            }

            data.Data = resultBuffer;
            return data;
        }

        /// <summary>
        /// Starts from an empty crossing. Once both pipe handles have been seen, it builds a new
        /// crossing from their ObjectIds and copies the ID across. Parse errors in this method are
        /// not caught, so a malformed value makes the whole cast throw.
        /// </summary>
        public static explicit operator PipeCrossing(Xrecord data)
        {
            var crossing = new PipeCrossing();
            if (data != null)
            {
                Handle? enth1 = null, entH2 = null;
                foreach (var value in data.Data)
                {
                    if (value.Value.ToString().StartsWith("ID"))
                        crossing.ID = long.Parse(value.Value.ToString().Trim("ID=".ToCharArray()));
                    if (value.Value.ToString().StartsWith("Pipe1"))
                        enth1 = new Handle(Convert.ToInt64(value.Value.ToString().Substring(6), 16));
                    if (value.Value.ToString().StartsWith("Pipe2"))
                        entH2 = new Handle(Convert.ToInt64(value.Value.ToString().Substring(6), 16));
                    // After both handles are known, this block runs for every later value too,
                    // rebuilding the crossing each time. Because it comes before the Crossings
                    // check within the same iteration, labels are added to the final instance.
                    if (enth1 != null && entH2 != null)
                    {
                        // Make the new crossing
                        long id = crossing.ID;
                        var entityId1 = AutoCAD.GetObjectId((Handle) enth1);
                        var entityId2 = AutoCAD.GetObjectId((Handle) entH2);
                        crossing = new PipeCrossing(entityId1, entityId2);
                        crossing.ID = id;
                    }

                    if (value.Value.ToString().StartsWith("Crossings"))
                    {
                        // Element 0 of the split is "Crossings=" with no label data, so the loop
                        // starts at 1.
                        string[] crossings = value.Value.ToString().Split('[');
                        for (int i = 1; i < crossings.Length; i++)
                        {
                            // For "(ID:452)(PlanStyle:12)(Number:2)];" the split gives "",
                            // "ID:452)", "PlanStyle:12)" and "Number:2)];". The trims below reduce
                            // these to "ID:452", "PlanStyle:12" and "Number:2".
                            string[] crossingData = crossings[i].Split('(');
                            Handle? styleId = null, surfaceHandle = null, alignHandle = null,
                                pviewHandle = null;
                            long planStyleId = 0;
                            long profStyleId = 0;
                            long confStyleId = 0;
                            long proxStyleId = 0;
                            int number = -1;

                            foreach (string data2 in crossingData)
                            {
                                string data3 = data2.TrimStart('(').TrimEnd(';').TrimEnd(']').TrimEnd(')');
                                // Label, surface, alignment and view handles are read as decimal
                                // 32-bit integers. Non-digits or larger values throw
                                // FormatException or OverflowException.
                                if (data3.StartsWith("ID:"))
                                    styleId = new Handle(Int32.Parse(data3.Substring(3)));

                                if (data3.StartsWith("PlanStyle:"))
                                    planStyleId = long.Parse(data3.Substring(10));

                                if (data3.StartsWith("ProfileStyle:"))
                                    profStyleId = long.Parse(data3.Substring(13));

                                if (data3.StartsWith("ConflictStyle:"))
                                    confStyleId = long.Parse(data3.Substring(14));

                                if (data3.StartsWith("ProximityStyle:"))
                                    proxStyleId = long.Parse(data3.Substring(15));

                                if (data3.StartsWith("Surface:"))
                                    surfaceHandle = new Handle(Int32.Parse(data3.Substring(8)));

                                if (data3.StartsWith("Alignment:"))
                                    alignHandle = new Handle(Int32.Parse(data3.Substring(10)));

                                if (data3.StartsWith("PView:"))
                                    pviewHandle = new Handle(Int32.Parse(data3.Substring(6)));

                                if (data3.StartsWith("Number:"))
                                    number = Int32.Parse(data3.Substring(7));
                            }

                            // A label segment without an ID entry is dropped.
                            if (styleId != null)
                            {
                                var objId = AutoCAD.GetObjectId((Handle)styleId);
                                var planStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == planStyleId) as CrossingLabelStyle;
                                var profStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == profStyleId) as CrossingLabelStyle;
                                var confStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == confStyleId) as CrossingLabelStyle;
                                // A style ID of 0 means none was stored, and it matches no style
                                // unless some style has ID 0.
                                var proxStyle = StylesCollections.CrossingLabelStylesCollection.FirstOrDefault(x => x.ID == proxStyleId) as CrossingLabelStyle;
                                // The label is built with this crossing and added to its
                                // CrossingLabels. A style ID of 0 matches no style unless a
                                // style has ID 0.
                                var label = new CrossingLabel(objId, crossing,
                                    planStyle ?? profStyle, surfaceHandle, alignHandle, pviewHandle, number);
                                label.ConflictStyle = confStyle;
                                label.ProximityStyle = proxStyle;
                                crossing.CrossingLabels.Add(label);
                            }
                        }
                    }
                }
            }

            return crossing;
        }

        #endregion

        #region Equality comparison

        /// <summary>
        /// Only the IDs are compared. The entities and labels play no part, and a null argument
        /// gives false.
        /// </summary>
        public bool Equals(PipeCrossing? other)
        {
            bool isEqual = false;
            if (other != null)
                isEqual = ID == other.ID;
            return isEqual;
        }

        public override bool Equals(object other)
        {
            if (other == null) return false;
            // The exact type must be PipeCrossing, so an instance of a derived type is never equal
            // to a PipeCrossing.
            if (other.GetType() != typeof(PipeCrossing))
                return false;

            return Equals((PipeCrossing?)other);
        }


        #endregion
    }
}
