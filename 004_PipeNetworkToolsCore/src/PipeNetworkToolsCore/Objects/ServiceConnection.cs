/*
 * Links a main pipe to a service pipe and exposes elevations and slopes for that pair. Stored
 * values (connection adjustment, slope or an ignore marker) live as XDATA on the service pipe and
 * are read or written through GenPipeNetworkFunctions on each property access, while setters also
 * move the service pipe. Elevation getters open both pipes in a read-only transaction on the
 * active document, choose the service end nearer the main pipe and convert the result by the
 * elevation mode taken from the settings. ApplySettings must run before any setter or elevation
 * getter, since those read Settings and SettingsGlobals. Every member returns a default or does
 * nothing when either pipe id is null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;
using PipeNetworkTools;
using MELMEVEX_PipeNetworkResources.Localization;
using System;
using static PipeNetworkTools.GenC3DFunctions;
using static PipeNetworkTools.GenPipeNetworkFunctions;

namespace PipeNetworkToolsCore.Objects
{
    public class ServiceConnection : IComparable<ServiceConnection>
    {
        private FlexAppData _appData;

        /// <summary>
        /// Both ids are get-only and set only by the full constructor, so an object made with the
        /// empty constructor keeps null ids for its whole life.
        /// </summary>
        public ObjectId MainPipeId { get; } = ObjectId.Null;
        public ObjectId ServicePipeId { get; } = ObjectId.Null;
        /// <summary>
        /// The id is the sum of both handle values, e.g. handles 26 and 43 give 69; it is the same
        /// if the two pipes swap roles.
        /// </summary>
        public long ConnectionId
        {
            get
            {
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                    return MainPipeId.Handle.Value + ServicePipeId.Handle.Value;
                else
                    return 0;
            }
        }

        public double ConnectionAdjustment
        {

            get
            {
                double retVal = 0;
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    // A missing or non-numeric XDATA string leaves retVal at 0, since TryParse
                    // writes 0 on failure.
                    double.TryParse(GenPipeNetworkFunctions.XDATAGetAssociatedServiceConnAdj(ServicePipeId, _appData), out retVal);
                }
                return retVal;
            }
            set
            {
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    string mainpipeHandle = GetHandleFromId(this.MainPipeId);
                    // The service pipe is moved first, using the global align mode when the
                    // settings ask for it, and then the value is stored in XDATA with the main
                    // pipe's handle.
                    GenPipeNetworkFunctions.SetServiceConnectionElevation(MainPipeId, ServicePipeId, Settings.AlignModeUseGlobals ? SettingsGlobals.AlignPipesMode : Settings.ElevationMode, value);
                    GenPipeNetworkFunctions.AddServiceXdata(this.ServicePipeId, mainpipeHandle, value.ToString(), "", _appData);
                }
            }
        }

        /// <summary>
        /// The getter returns the stored slope from XDATA, not the pipe's geometry; an ignore
        /// marker or no data reads as 0, while ActualServiceSlope gives the measured slope.
        /// </summary>
        public double SetServiceSlope
        {
            get
            {
                double retVal = 0;
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    double.TryParse(GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(ServicePipeId, _appData), out retVal);
                }
                return retVal;
            }
            set
            {
                // IgnoreSlope reads XDATA on each call, so a pipe marked as ignored keeps its
                // slope and its stored value unchanged here.
                if (!IgnoreSlope)
                {
                    if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                    {
                        string mainpipeHandle = GetHandleFromId(this.MainPipeId);
                        GenPipeNetworkFunctions.AddPipeSlopeXdata(ServicePipeId, mainpipeHandle, value.ToString(), _appData);
                        // XDATA is written before the pipe is regraded, so the stored value is in
                        // place even if the regrade call throws.
                        GenPipeNetworkFunctions.SetServiceSlope(this.MainPipeId, this.ServicePipeId, value);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the stored slope string equals the ignore keyword; a number, "n/a" or any
        /// other text gives false.
        /// </summary>
        public bool IgnoreSlope
        {
            get
            {
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    string retVal = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(ServicePipeId, _appData);
                    if (!GenMath.IsNumeric(retVal))
                    {
                        if (retVal == "n/a")
                        {
                            // Reading this property records that the service pipe has no stored
                            // slope; this is a side effect of the getter.
                            this.LegacyNoData = true;
                        }
                        if (retVal == Keywords.KeywordIgnore)
                            return true;
                    }
                }
                return false;
            }
            set
            {
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    string mainpipeHandle = GetHandleFromId(this.MainPipeId);
                    if (value)
                    {
                        GenPipeNetworkFunctions.AddPipeSlopeXdata(ServicePipeId, mainpipeHandle, Keywords.KeywordIgnore, _appData);
                    }
                    else
                    {
                        // Clearing the flag removes the slope XDATA instead of writing a number,
                        // so any earlier stored slope is not restored.
                        GenPipeNetworkFunctions.RemovePipeSlopeXDATA(ServicePipeId, _appData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for a null id and when GetPipe throws, so callers cannot tell the two
        /// cases apart.
        /// </summary>
        public Autodesk.Civil.DatabaseServices.Pipe MainPipe
        {
            get
            {
                Autodesk.Civil.DatabaseServices.Pipe mainPipe;
                if (MainPipeId != ObjectId.Null)
                {
                    try
                    {
                        mainPipe = GenPipeNetworkFunctions.GetPipe(MainPipeId);
                    }
                    catch (Exception)
                    {
                        mainPipe = null;
                    }
                }
                else
                    return null;

                return mainPipe;
            }
        }

        public Autodesk.Civil.DatabaseServices.Pipe ServicePipe
        {
            get
            {
                Autodesk.Civil.DatabaseServices.Pipe servicePipe;
                if (ServicePipeId != ObjectId.Null)
                {
                    try
                    {
                        servicePipe = GenPipeNetworkFunctions.GetPipe(ServicePipeId);
                    }
                    catch (Exception)
                    {
                        servicePipe = null;
                    }
                }
                else
                    return null;

                return servicePipe;
            }
        }

        /// <summary>
        /// If the objects are not pipes the as casts give null, the next access throws, and the
        /// catch returns 0, as does any other failure.
        /// </summary>
        public double ServiceElevationAtMain
        {
            get
            {
                double retVal = 0;
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    try
                    {
                        Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                        Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                        using (Transaction trans = doc.TransactionManager.StartOpenCloseTransaction())
                        {
                            Autodesk.Civil.DatabaseServices.Pipe mainPipe = trans.GetObject(MainPipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            Autodesk.Civil.DatabaseServices.Pipe servicePipe = trans.GetObject(ServicePipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            double distStart = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.StartPoint);
                            double distEnd = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.EndPoint);
                            double elev = 0;
                            // On a tie the service pipe's end point is used.
                            if (distStart < distEnd)
                            {
                                elev = servicePipe.StartPoint.Z;
                            }
                            else
                                elev = servicePipe.EndPoint.Z;

                            retVal = GenPipeNetworkFunctions.ConvertPipeElevationByMode(servicePipe, elev, Settings.AlignModeUseGlobals ? SettingsGlobals.AlignPipesMode : Settings.ElevationMode);
                            // The transaction is only for reading, so it is aborted rather than
                            // committed.
                            trans.Abort();
                        }
                    }
                    catch (Exception)
                    { }
                }
                return retVal;
            }
        }

        /// <summary>
        /// The elevation is sampled on the main pipe at the XY of the service end nearer to it,
        /// then converted by the mode using the main pipe; failures return 0.
        /// </summary>
        public double MainPipeElevation
        {
            get
            {
                double retVal = 0;
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                {
                    try
                    {
                        Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                        Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                        using (Transaction trans = doc.TransactionManager.StartOpenCloseTransaction())
                        {
                            Autodesk.Civil.DatabaseServices.Pipe mainPipe = trans.GetObject(MainPipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            Autodesk.Civil.DatabaseServices.Pipe servicePipe = trans.GetObject(ServicePipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            double distStart = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.StartPoint);
                            double distEnd = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, servicePipe.EndPoint);
                            if (distStart < distEnd)
                            {
                                // we use the start point attach point to find the main pipe elevation.
                                retVal = GetElevOnMainAtPoint(mainPipe, new Point2d(servicePipe.StartPoint.X, servicePipe.StartPoint.Y));
                            }
                            else
                                retVal = GetElevOnMainAtPoint(mainPipe, new Point2d(servicePipe.EndPoint.X, servicePipe.EndPoint.Y));
                            retVal = GenPipeNetworkFunctions.ConvertPipeElevationByMode(mainPipe, retVal, Settings.AlignModeUseGlobals ? SettingsGlobals.AlignPipesMode : Settings.ElevationMode);
                            trans.Abort();
                        }
                    }
                    catch (Exception)
                    { }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Measured from the service pipe's current geometry through GetPipeSlope, unlike
        /// SetServiceSlope which reads XDATA.
        /// </summary>
        public double ActualServiceSlope
        {

            get
            {
                if (MainPipeId != ObjectId.Null & ServicePipeId != ObjectId.Null)
                    return GenPipeNetworkFunctions.GetPipeSlope(ServicePipeId);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Both are null until ApplySettings runs, and stay null if the collection returns another
        /// type, since the cast uses as.
        /// </summary>
        public Settings.SettingsServiceConnections Settings;
        public Settings.SettingsGlobals SettingsGlobals;
        /// <summary>
        /// Set only by the IgnoreSlope getter and never read in this class.
        /// </summary>
        private bool LegacyNoData = false;

        /// <summary>
        /// Leaves ids, app data and settings unset, so every property returns its default and
        /// setters do nothing.
        /// </summary>
        public ServiceConnection()
        { }

        /// <summary>
        /// Stores app data and ids before loading settings; ApplySettings can be called again later
        /// to swap settings.
        /// </summary>
        public ServiceConnection(ObjectId mainPipeId, ObjectId servicePipeId, Settings.SettingsCollection settingCollection, FlexAppData appData)
        {
            this._appData = appData;
            this.MainPipeId = mainPipeId;
            this.ServicePipeId = servicePipeId;
            this.ApplySettings(settingCollection);
        }

        public void ApplySettings(Settings.SettingsCollection settingCollection)
        {
            this.Settings = settingCollection.GetSettingsByType(typeof(Settings.SettingsServiceConnections)) as Settings.SettingsServiceConnections;
            this.SettingsGlobals = settingCollection.GetSettingsByType(typeof(Settings.SettingsGlobals)) as Settings.SettingsGlobals;
        }

        /// <summary>
        /// Explicit implementation, so it is only reached through
        /// IComparable&lt;ServiceConnection&gt;, e.g. by a default sort; pairs with the same handle
        /// sum or a null id compare as equal.
        /// </summary>
        int IComparable<ServiceConnection>.CompareTo(ServiceConnection other)
        {
            if (this.ConnectionId < other.ConnectionId) return -1;
            if (this.ConnectionId > other.ConnectionId) return 1;

            return 0;
        }
    }
}
