/*
 * Wraps a Civil 3D slope-arrow surface-analysis range, exposing its slope bounds and color scheme,
 * and converts it to and from a three-field pipe-delimited record. Setters assign to the wrapped
 * range inside AutoCAD.UsingTransactionCommit on the active database. The text constructor creates
 * a new range with no surface id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisSlopeArrowData : ISurfaceAnalysisSlopeArrowData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeArrowData _data;
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.SlopeArrow; }

        public double MaximumSlope { get => _data.MaximumSlope; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MaximumSlope = value); }

        public double MinimumSlope { get => _data.MinimumSlope; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MinimumSlope = value); }

        /// <summary>
        /// The as-cast makes any value that is not an AutoCAD Color arrive as null.
        /// </summary>
        public object ColorScheme { get => _data.Scheme; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.Scheme = value as Autodesk.AutoCAD.Colors.Color); }

        public SurfaceAnalysisSlopeArrowData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeArrowData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisSlopeArrowData(string importedData)
        {
            // The minimum comes first in the record even though the properties list the maximum
            // first. A bad number throws FormatException, and fewer than three fields throws
            // IndexOutOfRangeException.
            var data = importedData.Split('|');

            var minSlope = Double.Parse(data[0]);
            var maxSlope = Double.Parse(data[1]);
            var color = AutoCAD.GetColor(data[2]);

            _data = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeArrowData(minSlope, maxSlope, color);
        }

        public override string ToString()
        {
            // The fields are written minimum, maximum, color, the exact order the string
            // constructor parses.
            return _data.MinimumSlope.ToString() + "|" + _data.MaximumSlope.ToString() + "|" + AutoCAD.GetColor(_data.Scheme);
        }
    }
}
