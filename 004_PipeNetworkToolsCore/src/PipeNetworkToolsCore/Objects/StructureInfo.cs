/*
 * Holds a pipe network structure's drop and skip values: an override pair read from the
 * structure's XData at construction, and an applied pair that starts unset and is only stored
 * here.
 */
using PipeNetworkTools;
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;
using PipeNetworkToolsCore.Objects.Labels;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects
{
    public class StructureInfo : PartInfo
    {
        private double _overrideDrop;
        private bool _overrideSkip;
        private double _appliedDrop;
        private bool _appliedSkip;
        public double OverrideDrop
        {
            get { return _overrideDrop; }
            set { _overrideDrop = value; }
        }
        public bool OverrideSkip
        {
            get { return _overrideSkip; }
            set { _overrideSkip = value; }
        }
        public double AppliedDrop
        {
            get { return _appliedDrop; }
            set { _appliedDrop = value; }
        }
        public bool AppliedSkip
        {
            get { return _appliedSkip; }
            set { _appliedSkip = value; }
        }
        /// <summary>
        /// NaN marks a drop that has not been set; ReadXData runs last, after Id and the app data
        /// are assigned, because it looks up XData by that id.
        /// </summary>
        public StructureInfo(FlexLicense.FlexAppData appData, ObjectId id, Handle handle, string name)
        {
            SetAppData(appData);
            Id = id;
            Handle = handle;
            Name = name;
            OverrideDrop = double.NaN;
            OverrideSkip = false;
            AppliedDrop = double.NaN;
            AppliedSkip = false;
            ReadXData();
        }
        /// <summary>
        /// A null drop string leaves OverrideDrop as it was; a non-null one is parsed with
        /// Double.Parse under the current culture and throws if it is not a number.
        /// </summary>
        public void ReadXData()
        {
            OverrideSkip = PipeNetworkTools.GenPipeNetworkFunctions.CheckForSkipXData(Id, _appData);
            string tempString = PipeNetworkTools.GenPipeNetworkFunctions.XDATAGetStructureDrop(Id, _appData);
            if (tempString != null)
            {
                OverrideDrop = Double.Parse(tempString);
            }
        }
    }
}
