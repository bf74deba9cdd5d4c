/*
 * Groups pipes and structures into one run and keeps the run's total horizontal length, elevation
 * range and the slope derived from them, plus nested child runs. Parts are added in order through
 * AddPart, which grows TotalLength2d by each pipe's Length2d. Setting either elevation recomputes
 * ApplySlope from the current total length. Every public setter raises PropertyChanged, so a bound
 * view sees each change.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;
using PipeNetworkTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using static PipeNetworkTools.GenPipeNetworkFunctions;

namespace PipeNetworkToolsCore.Objects
{
    public class PipeRun : IComparable<PipeRun>, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored by the constructor and SetAppData but not read by any code in this class.
        /// </summary>
        private FlexAppData _appData;

        private List<PartInfo> _parts;
        private List<PipeRun> _childRuns;

        private double _totalLength2d;
        private int _name;
        private double _lowElev;

        private double _highElev;
        private double _applySlope;
        private string _startPartName;
        private string _endPartName;
        private bool _isStartPartStructure;
        private bool _isEndPartStructure;
        public event PropertyChangedEventHandler PropertyChanged;

        private ObjectId _startPartId;
        private ObjectId _endPartId;

        public int Name
        {
            get => _name; set
            {
                _name = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Changing this does not recompute ApplySlope, so set the length (or add all parts) before
        /// setting LowElevation or HighElevation.
        /// </summary>
        public double TotalLength2d
        {
            get => _totalLength2d; set
            {
                _totalLength2d = value;
                OnPropertyChanged();
            }
        }
        public double LowElevation
        {
            get => _lowElev; set
            {
                _lowElev = value;
                // Slope is the absolute elevation difference over the current total length, e.g.
                // high 102, low 100, length 50 gives 0.04; a length of 0 gives Infinity, or NaN
                // when both elevations are equal. Going through the ApplySlope setter also raises
                // a change notice for ApplySlope.
                this.ApplySlope = Math.Abs(this.HighElevation - this.LowElevation) / this.TotalLength2d;
                OnPropertyChanged();
            }
        }
        public double HighElevation
        {
            get => _highElev; set
            {
                _highElev = value;
                this.ApplySlope = Math.Abs(this.HighElevation - this.LowElevation) / this.TotalLength2d;
                OnPropertyChanged();
            }
        }
        public double ApplySlope { get => _applySlope; set { _applySlope = value; OnPropertyChanged(); } }


        public string StartPartName { get => _startPartName; set { _startPartName = value; OnPropertyChanged(); } }

        public ObjectId StartPartId { get => _startPartId; set { _startPartId = value; OnPropertyChanged(); } }

        public bool IsStartPartStructure { get => _isStartPartStructure; set { _isStartPartStructure = value; OnPropertyChanged(); } }

        public string EndPartName { get => _endPartName; set { _endPartName = value; OnPropertyChanged(); } }
        public ObjectId EndPartId { get => _endPartId; set { _endPartId = value; OnPropertyChanged(); } }

        public bool IsEndPartStructure { get => _isEndPartStructure; set { _isEndPartStructure = value; OnPropertyChanged(); } }
        public List<PipeRun> ChildRuns { get => _childRuns; set { _childRuns = value; OnPropertyChanged(); } }

        /// <summary>
        /// The length argument seeds TotalLength2d; a run built with 0 and then given pipes of 12.5
        /// and 7.5 ends at 20. A name raised on a fresh object has no listeners yet.
        /// </summary>
        public PipeRun(FlexAppData appData, int name, double length)
        {
            this.SetAppData(appData);
            this.TotalLength2d = length;
            this._parts = new List<PartInfo>();
            this.ChildRuns = new List<PipeRun>();
            this.Name = name;
        }

        public void SetAppData(FlexAppData appData)
        {
            _appData = appData;
        }

        /// <summary>
        /// Only objects whose runtime type is exactly PipeInfo add length; a subclass of PipeInfo
        /// or a StructureInfo is stored but adds nothing.
        /// </summary>
        internal void AddPart(PartInfo part)
        {

            this._parts.Add(part);

            if (part.GetType() == typeof(PipeInfo))
            {
                PipeInfo pipeInfo = (PipeInfo)part;
                TotalLength2d += pipeInfo.Length2d;
            }

        }

        /// <summary>
        /// Returns the live list, so parts added through it bypass the TotalLength2d update in
        /// AddPart.
        /// </summary>
        internal List<PartInfo> GetParts()
        {
            return _parts;
        }

        /// <summary>
        /// Filters by exact runtime type, keeping insertion order; an empty run returns an empty
        /// list, not null.
        /// </summary>
        internal List<PipeInfo> GetPipes()
        {
            List<PipeInfo> retVal = new List<PipeInfo>();

            foreach (PartInfo partInfo in _parts)
            {
                if (partInfo.GetType() == typeof(PipeInfo))
                {
                    PipeInfo pipeInfo = (PipeInfo)partInfo;
                    retVal.Add(pipeInfo);
                }
            }
            return retVal;
        }

        internal List<StructureInfo> GetStructures()
        {
            List<StructureInfo> retVal = new List<StructureInfo>();

            foreach (PartInfo partInfo in _parts)
            {
                if (partInfo.GetType() == typeof(StructureInfo))
                {
                    StructureInfo structInfo = (StructureInfo)partInfo;
                    retVal.Add(structInfo);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Ordered by total length only when both are positive; any run with length 0 or less
        /// compares equal to every other run.
        /// </summary>
        public int CompareTo(PipeRun other)
        {
            // compare by length ascending order
            if (this.TotalLength2d > 0 & other.TotalLength2d > 0)
            {
                if (this.TotalLength2d < other.TotalLength2d) return -1;
                if (this.TotalLength2d > other.TotalLength2d) return 1;
            }
            return 0; // same element in case of error
        }

        #region INotifyPropertyChanged Members
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Lets outside code raise a notice for any property name, for values changed without going
        /// through a setter.
        /// </summary>
        public void TriggerChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members


    }
}
