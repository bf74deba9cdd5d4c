/*
 * Represents one drawing database with its Civil 3D document. It exposes name lists, Civil objects
 * and plugin collections by delegating to the AutoCAD and Civil3D helper modules on each read. A
 * static flag makes the first constructed instance the owner of the document-manager
 * subscriptions. On each activation that instance attaches command handlers to the new document
 * and raises ActiveDrawingChanged, and on deactivation it detaches them. After an undo, those
 * handlers restore crossing labels that UserData records as removed back into their pipe
 * crossings.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using PipeNetworkToolsCore.Classes;
using Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Xdata.Basic;
using System.IO;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using MELMEVEX_Logger;
using System.Linq.Expressions;
using MELMEVEX_Resources.Interfaces.Styles;
using Entity = Autodesk.Civil.DatabaseServices.Entity;

namespace PipeNetworkToolsCore.Objects
{
    public class Drawing : IDrawing
    {
        private Database _database;
        private CivilDocument _civilDocument;

        public UserData UserData
        {
            get
            {
                // Each read builds a new, separate UserData, so nothing set on one result can be
                // seen through the next read.
                var userData = new UserData();

                return userData;
            }
        }
        public Database Database => _database;
        /// <summary>
        /// DBMOD is zero when the database has no unsaved changes, so IsSaved is true exactly then.
        /// Setting it writes 0 for true and 1 for false.
        /// </summary>
        public bool IsSaved { get=> Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DBMOD")) == 0;
            set => Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("DBMOD", value? 0 : 1);
        }

        public bool IsValid => Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument != null;
        /// <summary>
        /// Name and Path both come from Database.Filename. For folder\site.dwg, Name is "site" and
        /// Path is the full path of folder.
        /// </summary>
        public string Name => System.IO.Path.GetFileNameWithoutExtension(_database.Filename);
        public string Path => System.IO.Directory.GetParent(_database.Filename).FullName;
        public bool UnitIsFeet => Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet(_civilDocument);
        public List<string> LayerNames => AutoCAD.Layers.LayerNames(_database);
        public List<string> TextStyleNames => AutoCAD.Styles.TextStyleNames(_database);
        public List<string> MLeaderStyleNames => AutoCAD.Styles.MLeaderStyleNames(_database);
        public List<string> DimensionStyleNames => AutoCAD.Styles.DimensionStyleNames(_database);
        public List<string> TableStyleStrings => AutoCAD.Styles.TableStyleNames(_database);
        public List<string> TableStyleNames => AutoCAD.Styles.TableStyleNames(_database);
        public List<string> SurfaceStyleNames => Civil3D.Styles.SurfaceStyleNames(_civilDocument);
        public List<string> SurfaceNames => Civil3D.SurfaceNames(false, _civilDocument);
        public List<string> NonVolumeSurfaceNames => Civil3D.NonVolumeSurfaceNames(_civilDocument);
        public List<string> AlignmentNames => Civil3D.AlignmentNames(_civilDocument);
        public List<string> AlignmentStyles => Civil3D.Styles.AlignmentStyleNames(_civilDocument);
        public List<string> FeatureLineStyleNames => Civil3D.Styles.FeatureLineStyleNames(_civilDocument);
        public List<string> SitesNames => Civil3D.SiteNames(_civilDocument);
        public List<string> SurfaceLabelContourStyleNames => Civil3D.LabelStyles.SurfaceLabelStyleContourNames(_civilDocument);
        public List<string> SurfaceLabelSpotStyleNames => Civil3D.LabelStyles.SurfaceLabelStyleSpotNames(_civilDocument);
        public List<string> SurfaceLabelSpotMarkerStyleNames => Civil3D.Styles.MarkerStyleNames(_civilDocument);
        public List<string> SurfaceLabelSlopeStyleNames=> Civil3D.LabelStyles.SurfaceLabelStyleSlopeNames(_civilDocument);
        public List<string> ProfileStyleNames => Civil3D.Styles.ProfileStyleNames(_civilDocument);
        public List<string> SectionStyleNames => Civil3D.Styles.SectionStyleNames(_civilDocument);

        public List<IDrawing> ExternalReferences

        {
            get
            {
                List<IDrawing> retVal = new List<IDrawing>();

                // Every node of the host xref graph is walked, and each of its outgoing edges is
                // followed. A Drawing is added only where the referenced database is loaded. There
                // is no deduplication, so a drawing referenced from two parents appears twice.
                // Each new Drawing calls AddHandlers, which returns at once because the handlers
                // already exist.
                XrefGraph host = _database.GetHostDwgXrefGraph(false);

                if (host.NumNodes > 0)
                {
                    for (int i = 0; i < host.NumNodes; i++)
                    {
                        XrefGraphNode node = host.GetXrefNode(i);
                        for (int j = 0; j < node.NumOut; j++)
                        {
                            var xr = (XrefGraphNode)(node.Out(j) as XrefGraphNode);

                            if (xr.Database != null)
                            {
                                retVal.Add(new Drawing(xr.Database));
                            }
                        }
                    }
                }

                return retVal;
            }
        }

        public string GetCurrentLayer()
        {
            return Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CLAYER") as string;
        }
        public List<ISurface> Surfaces => Civil3D.Surfaces(false, _civilDocument);
        public List<IProfileView> ProfileViews => Civil3D.ProfileViews(_civilDocument);
        public List<IAlignment> Alignments => Civil3D.Alignments(_civilDocument);
        /// <summary>
        /// Gravity networks come first in the result, then pressure networks. includeXrefs is
        /// passed to both queries, and with both include flags false the list is empty.
        /// </summary>
        public List<IPipeNetwork> PipeNetworks(bool includePipeNetworks = true, bool includePressureNetworks = true, bool includeXrefs = false)
        {
            var retVal = new List<IPipeNetwork>();

            if (includePipeNetworks)
            {
                var gravityNetworks = Civil3D.PipeNetworks(includeXrefs);

                foreach (var gn in gravityNetworks)
                {
                    retVal.Add(gn);
                }
            }

            if (includePressureNetworks)
            {
                var pressureNetworks = Civil3D.PressureNetworks(includeXrefs);

                foreach (var gn in pressureNetworks)
                {
                    retVal.Add(gn);
                }
            }

            return retVal;
        }

        public IPolyline GetPolyline()
        {
            return null;
        }

        #region "Events"
        public event EventHandler ActiveDrawingChanged;

        public Drawing(Database database)
        {
            _database = database;
            _civilDocument = CivilDocument.GetCivilDocument(database);

            // Only the first instance adds the document-manager handlers (see AddHandlers).
            AddHandlers();
        } 
        /// <summary>
        /// A null document leaves the database and civil document unset and skips AddHandlers, so
        /// such an instance never takes over the subscriptions.
        /// </summary>
        public Drawing(Document document)
        {
            if (document != null)
            {
                _database = document.Database;
                _civilDocument = CivilDocument.GetCivilDocument(_database);

                AddHandlers();
            }
        }
        public Drawing()
        {
            _database = AutoCAD.Active.Database;
            _civilDocument = CivilDocument.GetCivilDocument(_database);

            AddHandlers();
        }

        /// <summary>
        /// The flag is static, so the check spans all instances. It is set once and never cleared,
        /// so the subscriptions stay with the first instance for the life of the process.
        /// </summary>
        private static bool _handlersAdded;

        private void AddHandlers()
        {
            // Beyond raising ActiveDrawingChanged, the handlers act on the document in the event and
            // on the global drawing, not on this instance, so one instance holds them; the others
            // stay free to be collected.
            if (_handlersAdded) return;
            _handlersAdded = true;
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated +=
                new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);

            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentToBeDeactivated +=
                new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeactivated);
        }

        /// <summary>
        /// This pairs with DocumentActivated. The handlers are detached from the outgoing document
        /// so that activating it again later does not attach them a second time.
        /// </summary>
        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            RemoveCommandHandlers(e.Document);
        }
        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e) 
        {
            AddCommandHandlers(e.Document);
            // OnDrawingChanged is called only from here, so ActiveDrawingChanged is raised only on
            // the instance that registered the document-manager handlers. Subscribers on other
            // Drawing instances never receive it.
            OnDrawingChanged(e);
        }

        public void AddCommandHandlers(Document doc)
        {
            if (doc != null)
            {
                doc.CommandWillStart += OnCommandWillStart;
                doc.CommandEnded += OnCommandEnded; ;
            }
        }
        public void RemoveCommandHandlers(Document doc)
        {
            if (doc != null)
            {
                doc.CommandWillStart -= OnCommandWillStart;
                doc.CommandEnded -= OnCommandEnded;
            }
        }

        private void OnCommandWillStart(object sender, CommandEventArgs e)
        {
        }

        /// <summary>
        /// This runs after every command in a document that has the handlers attached.
        /// </summary>
        private void OnCommandEnded(object sender, CommandEventArgs e)
        {
            // Lower-casing makes the match case-insensitive. "UNDO" and "U" both qualify, as does
            // any command name containing "undo".
            string command = e.GlobalCommandName.ToLower();

            if (command.Contains("undo") || command == "u")
            {
                var drawing = Globals.Drawing as Objects.Drawing;
                var removedCrossingLabelsReAdded = new List<ObjectId>();

                // A label is re-added only when its key object is not erased and its crossing does
                // not already list it. After Update, the second Contains check confirms the label
                // is still in the list before it is recorded as restored.
                foreach (var value in drawing.UserData.RemovedCrossingLabels)
                {
                    if (value.Key.IsErased == false)
                    {
                        var label = value.Value;

                        if (label.PipeCrossing.CrossingLabels.Contains(label) == false)
                        {
                            label.PipeCrossing.CrossingLabels.Add(label);
                            CysaVia.CysaVia.CrossingsCollection.Update(label.PipeCrossing);

                            if (label.PipeCrossing.CrossingLabels.Contains(label))
                            {
                                removedCrossingLabelsReAdded.Add(value.Key);
                            }
                        }
                    }
                }

                // Entries are removed after the loop because removing from the collection being
                // enumerated would break the foreach. Labels whose re-add did not hold stay
                // recorded for a later undo.
                foreach(var objectId in removedCrossingLabelsReAdded)
                {
                    drawing.UserData.RemovedCrossingLabels.Remove(objectId);
                }
            }
        }

        private void OnDrawingChanged(EventArgs e)
        {
            ActiveDrawingChanged?.Invoke(this, e);
        }
        #endregion

        public bool Equals(IDrawing other)
        {
            if (other == null) return false;
            var drawing = other as Drawing;
            // The match is by database file name only, so two separate Drawing instances over the
            // same file compare equal.
            return _database.Filename == drawing._database.Filename;
        }

        public bool Equals(IDrawing x, IDrawing y)
        {
            if (x == null || y == null) return false;
            var drawingX = x as Drawing;
            var drawingY = y as Drawing;
            return drawingX._database.Filename == drawingY._database.Filename;
        }

        public int GetHashCode(IDrawing obj)
        {
            return 241822014 + _database.GetHashCode();
        }

        public Dictionary<StyleType, List<IStyle>> Styles
        {
            get
            {
                // Each read returns the same four style categories, each mapped to a new empty
                // list.
                var retVal = new Dictionary<StyleType, List<IStyle>>();

                var featureLineStyles = new List<IStyle>();
                var surfaceLabelStyles = new List<IStyle>();
                var profileStyles = new List<IStyle>();
                var sectionStyles = new List<IStyle>();

                retVal.Add(StyleType.FeatureLine, featureLineStyles);
                retVal.Add(StyleType.SurfaceLabel, surfaceLabelStyles);
                retVal.Add(StyleType.Profile, profileStyles);
                retVal.Add(StyleType.Section, sectionStyles);

                return retVal;
            }
        }

        public ICollectionBase CrossingLabelStyles
        {
            get => CysaVia.StylesCollections.CrossingLabelStylesCollection;
        }
        public ICollectionBase PipeCrossings
        {
            get => CysaVia.CysaVia.CrossingsCollection;
        }
        public ICollectionBase ExpressionsCollection
        {
            get => CysaVia.CysaVia.ExpressionsCollection;
        }
        public Settings.SettingsCollection SettingsCollection
        {
            get
            {
                // The collection is built fresh on each read. Settings XML stored in the drawing
                // is read through Globals.AppData and applied when present; otherwise the
                // collection keeps its initial contents.
                var settings = new Settings.SettingsCollection();

                var xml = Settings.GenSettingsFunctions.ReadSettingsFromDrawing(Globals.AppData);

                if (xml != null) settings.ReadSettings(xml);

                return settings;
            }
        }
    }
}
