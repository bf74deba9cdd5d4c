using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using SlopeMode = Settings.Enums.SlopeMode;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>One part row of a run in the pipe-runs dialog: the part's handle text and name.</summary>
    public class PartInfoDisplay
    {
        public PartInfoDisplay(string handle, string name)
        {
            Handle = handle ?? "";
            Name = name ?? "";
        }

        public string Handle { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class StructureInfoDisplay : PartInfoDisplay
    {
        public StructureInfoDisplay(string handle, string name) : base(handle, name)
        {
        }
    }

    /// <summary>A pipe row of a run (the dialog lists runs, not their parts, so only the part's identity is kept).</summary>
    public class PipeInfoDisplay : PartInfoDisplay
    {
        public PipeInfoDisplay(string handle, string name, double length2d, double elevStart, double elevEnd, double slope,
            StructureInfoDisplay startStructure, StructureInfoDisplay endStructure) : base(handle, name)
        {
        }
    }

    /// <summary>
    /// One run of the pipe-runs dialog: its end parts, length, slope (in the slope mode) and low and
    /// high elevations, plus the values to apply, which start as the run's own and stay
    /// consistent when edited: a new slope moves the high elevation (the low end is held), a new
    /// elevation gives a new slope.
    /// </summary>
    public class PipeRunDisplay : ObservableObject
    {
        private double applyLowElev;
        private double applyHighElev;
        private double applySlope;

        public PipeRunDisplay(bool isChildRun, SlopeMode slopeMode, int precision, int leadingZeros, ObjectIdCollection partIds,
            List<PartInfoDisplay> parts, int number, double length, double slope, double lowElevation, double highElevation,
            string startPartName, string endPartName, int structureCount, bool isStartPartStructure, bool isEndPartStructure)
        {
            SlopeMode = slopeMode;
            Precision = precision;
            Number = number;
            Length = length;
            LowElevation = lowElevation;
            HighElevation = highElevation;
            StartPartName = startPartName;
            EndPartName = endPartName;
            applyLowElev = lowElevation;
            applyHighElev = highElevation;
            applySlope = slope;
        }

        public SlopeMode SlopeMode { get; }
        public int Precision { get; }

        /// <summary>The run's number, which is also the name of the run it came from.</summary>
        public int Number { get; }
        public string Text => Number.ToString();
        public double Length { get; }
        public double LowElevation { get; }
        public double HighElevation { get; }
        public string StartPartName { get; }
        public string EndPartName { get; }

        public List<PipeRunDisplay> ChildRuns { get; } = new List<PipeRunDisplay>();

        public bool DisplayChildRuns { get; set; }

        public double ApplyLowElev
        {
            get => applyLowElev;
            set
            {
                applyLowElev = value;
                UpdateSlopeFromElevations();
                OnPropertyChanged();
            }
        }

        public double ApplyHighElev
        {
            get => applyHighElev;
            set
            {
                applyHighElev = value;
                UpdateSlopeFromElevations();
                OnPropertyChanged();
            }
        }

        public double ApplySlope
        {
            get => applySlope;
            set
            {
                applySlope = value;
                if (Length > 0)
                {
                    applyHighElev = Math.Round(applyLowElev + Math.Abs(GenMath.ConvertSlopeToDecimal(value, SlopeMode)) * Length, Math.Max(0, Precision));
                    OnPropertyChanged(nameof(ApplyHighElev));
                }
                OnPropertyChanged();
            }
        }

        private void UpdateSlopeFromElevations()
        {
            if (Length > 0)
            {
                applySlope = Math.Round(GenMath.ConvertDecimalToSlope(Math.Abs(applyHighElev - applyLowElev) / Length, SlopeMode), Math.Max(0, Precision));
                OnPropertyChanged(nameof(ApplySlope));
            }
        }
    }
}
