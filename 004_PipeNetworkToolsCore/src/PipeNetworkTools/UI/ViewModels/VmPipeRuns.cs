using System;
using System.Collections.Generic;
using System.Linq;
using FlexLicense;
using SlopeMode = Settings.Enums.SlopeMode;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// The runs found from a low point, each with its low and high elevations and slope to apply,
    /// editable in the pipe-runs dialog. The rows are the caller's own PipeRunDisplay objects, so
    /// the accepted values are read back from them.
    /// </summary>
    public class VmPipeRuns : VmBase
    {
        public VmPipeRuns(List<PipeRunDisplay> pipeRuns, FlexAppData appData, SlopeMode slopeMode, string slopeHeader,
            string highElevationHeader, string lowElevationHeader)
        {
            PipeRuns = pipeRuns ?? new List<PipeRunDisplay>();
            SlopeHeader = slopeHeader;
            HighElevationHeader = highElevationHeader;
            LowElevationHeader = lowElevationHeader;
            Title = appData?.AppName ?? "";
        }

        public List<PipeRunDisplay> PipeRuns { get; }

        public string SlopeHeader { get; }

        public string HighElevationHeader { get; }

        public string LowElevationHeader { get; }

        /// <summary>Every run of the dialog, each main run followed by its branches.</summary>
        public IEnumerable<PipeRunDisplay> PipeRunObjectIds => PipeRuns.SelectMany(r => new[] { r }.Concat(r.ChildRuns));

        public override bool Accept()
        {
            PipeRunDisplay bad = PipeRunObjectIds.FirstOrDefault(r => !IsNumber(r.ApplyLowElev) || !IsNumber(r.ApplyHighElev) || !IsNumber(r.ApplySlope));
            if (bad != null)
            {
                ValidationMessage = "Run " + bad.Text + " has no valid elevations or slope.";
                return false;
            }
            return base.Accept();
        }

        private static bool IsNumber(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
