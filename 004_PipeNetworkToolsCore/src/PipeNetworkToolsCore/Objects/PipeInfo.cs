/*
 * Holds the stored values for one pipe: its horizontal length, start and end elevations, the
 * structures at each end and two slopes. The constructor fills these from its arguments, attaches
 * the app data through the base class, then reads any slope override stored in the pipe's XDATA.
 * Instances sort by ascending Length2d through CompareTo.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using FlexLicense;
using PipeNetworkTools;
using static PipeNetworkTools.GenPipeNetworkFunctions;

namespace PipeNetworkToolsCore.Objects
{
    public class PipeInfo : PartInfo, IComparable<PipeInfo>
    {
        private double _length2d;
        private double _elevStart;
        private double _elevEnd;
        private ObjectId _structStart;
        private ObjectId _structEnd;
        /// <summary>
        /// NaN means no override was found in XDATA; AppliedSlope keeps the slope passed to the
        /// constructor.
        /// </summary>
        private double _overrideSlope;
        private double _appliedSlope;

        public double Length2d { get => _length2d; set => _length2d = value; }
        public double ElevStart { get => _elevStart; set => _elevStart = value; }
        public double ElevEnd { get => _elevEnd; set => _elevEnd = value; }
        public ObjectId StructStart { get => _structStart; set => _structStart = value; }
        public ObjectId StructEnd { get => _structEnd; set => _structEnd = value; }
        public double OverrideSlope { get => _overrideSlope; set => _overrideSlope = value; }
        public double AppliedSlope { get => _appliedSlope; set => _appliedSlope = value; }

        public PipeInfo(FlexAppData appData, ObjectId pipeId, Handle pipeHandle, string name, double pipeLength2d, double elevStart, double elevEnd, double slope, ObjectId structStart, ObjectId structEnd)
        {
            base.Id = pipeId;
            base.Handle = pipeHandle;
            base.Name = name;
            Length2d = pipeLength2d;
            ElevStart = elevStart;
            ElevEnd = elevEnd;
            StructStart = structStart;
            StructEnd = structEnd;
            AppliedSlope = slope;
            OverrideSlope = double.NaN;
            // SetAppData must come before ReadXData, because ReadXData passes _appData to the
            // XDATA lookup.
            base.SetAppData(appData);
            ReadXData();
        }

        /// <summary>
        /// The lookup string "n/a" means no stored value and leaves OverrideSlope unchanged; any
        /// other string is parsed with double.Parse using the current culture.
        /// </summary>
        public void ReadXData()
        {
            string retVal = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(Id, _appData);
            if (retVal != "n/a")
            {
                OverrideSlope = double.Parse(retVal);
            }
        }

        /// <summary>
        /// Both lengths must be positive to be ordered; for example 5 against 10 gives -1, but 0
        /// against 10 gives 0, so such pipes sort as equal.
        /// </summary>
        public int CompareTo(PipeInfo other)
        {
            // compare by length ascending order
            if (this.Length2d > 0 & other.Length2d > 0)
            {
                if (this.Length2d < other.Length2d) return -1;
                if (this.Length2d > other.Length2d) return 1;
            }
            return 0; // same element in case of error
        }

    }
}
