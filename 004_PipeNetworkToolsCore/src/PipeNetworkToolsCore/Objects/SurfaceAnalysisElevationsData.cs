/*
 * Wraps a Civil 3D elevation surface-analysis range, exposing its minimum and maximum elevations
 * and its color scheme, and converts it to and from a three-field pipe-delimited record. Setters
 * assign to the wrapped range inside AutoCAD.UsingTransactionCommit on the active database. The
 * text constructor builds a new range from parsed fields without a surface id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisElevationsData : ISurfaceAnalysisElevationData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisElevationData _data;
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.Elevations; }

        public double MinimumElevation { get => _data.MinimumElevation; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MinimumElevation = value); }

        public double MaximumElevation { get => _data.MaximumElevation; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MaximumElevation = value); }

        /// <summary>
        /// A value that is not an AutoCAD Color is assigned as null because of the as-cast.
        /// </summary>
        public object ColorScheme { get => _data.Scheme; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.Scheme = value as Autodesk.AutoCAD.Colors.Color); }

        public SurfaceAnalysisElevationsData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisElevationData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisElevationsData(string importedData)
        {
            // The record reads minimum|maximum|color, the order ToString produces. Unlike the
            // contour type, there is no Min or Max token here, so any non-numeric bound makes
            // Double.Parse throw.
            var data = importedData.Split('|');

            var minElev = Double.Parse(data[0]);
            var maxElev = Double.Parse(data[1]);
            var color = AutoCAD.GetColor(data[2]);

            _data = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisElevationData(minElev, maxElev, color);
        }

        public override string ToString()
        {
            // AutoCAD.GetColor turns the scheme back into the same text form the constructor
            // passes to its string overload.
            return _data.MinimumElevation.ToString() + "|" + _data.MaximumElevation.ToString() + "|" + AutoCAD.GetColor(_data.Scheme);
        }
    }
}
