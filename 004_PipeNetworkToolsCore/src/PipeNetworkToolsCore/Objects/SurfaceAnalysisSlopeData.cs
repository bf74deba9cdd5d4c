/*
 * Wraps a Civil 3D slope surface-analysis range, exposing its minimum and maximum slopes and its
 * color scheme, and converts it to and from a three-field pipe-delimited record. Setters assign to
 * the wrapped range inside AutoCAD.UsingTransactionCommit on the active database. The text
 * constructor builds a new range from parsed fields without a surface id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisSlopeData : ISurfaceAnalysisSlopeData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeData _data;
        private ObjectId _surfaceId;
        private ISurface _surface;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.Slope; }

        public double MaximumSlope { get => _data.MaximumSlope; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MaximumSlope = value); }

        public double MinimumSlope { get => _data.MinimumSlope; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MinimumSlope = value); }

        /// <summary>
        /// A value of any type other than AutoCAD Color becomes null through the as-cast.
        /// </summary>
        public object ColorScheme { get => _data.Scheme; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.Scheme = value as Autodesk.AutoCAD.Colors.Color); }

        public SurfaceAnalysisSlopeData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisSlopeData(string importedData)
        {
            // The layout is minimum|maximum|color, as ToString writes it. Double.Parse throws on a
            // non-numeric slope, and a record with fewer than three fields throws
            // IndexOutOfRangeException.
            var data = importedData.Split('|');
            var minSlope = Double.Parse(data[0]);
            var maxSlope = Double.Parse(data[1]);
            var color = AutoCAD.GetColor(data[2]);

            _data = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisSlopeData(minSlope, maxSlope, color);
        }

        public override string ToString()
        {
            // Slopes use the current culture's number format, the same format the string
            // constructor parses with.
            return _data.MinimumSlope.ToString() + "|" + _data.MaximumSlope.ToString() + "|" + AutoCAD.GetColor(_data.Scheme);
        }
    }
}
