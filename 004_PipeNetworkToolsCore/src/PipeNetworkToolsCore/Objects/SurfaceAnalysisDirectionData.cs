/*
 * Wraps a Civil 3D direction surface-analysis range, exposing its minimum and maximum directions
 * and its color scheme, and converts it to and from a three-field pipe-delimited record. Each
 * setter assigns to the wrapped range inside AutoCAD.UsingTransactionCommit on the active
 * database. The text constructor builds a new range from the parsed fields without a surface id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisDirectionData : ISurfaceAnalysisDirectionData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisDirectionData _data;
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.Direction; }

        public double MinimumDirection { get => _data.MinimumDirection; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MinimumDirection = value); }

        public double MaximumDirection { get => _data.MaximumDirection; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MaximumDirection = value); }

        /// <summary>
        /// Any value that is not an AutoCAD Color becomes null through the as-cast.
        /// </summary>
        public object ColorScheme { get => _data.Scheme; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.Scheme = value as Autodesk.AutoCAD.Colors.Color); }

        public SurfaceAnalysisDirectionData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisDirectionData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisDirectionData(string importedData)
        {
            // The record layout is minimum|maximum|color, the order ToString writes. A non-numeric
            // direction makes Double.Parse throw FormatException, and fewer than three fields
            // throws IndexOutOfRangeException.
            var data = importedData.Split('|');

            var minDir = Double.Parse(data[0]);
            var maxDir = Double.Parse(data[1]);
            var color = AutoCAD.GetColor(data[2]);

            _data = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisDirectionData(minDir, maxDir, color);
        }

        public override string ToString()
        {
            // Both numbers are written in the current culture's format, the same one Double.Parse
            // expects when reading them back.
            return _data.MinimumDirection.ToString() + "|" + _data.MaximumDirection.ToString() + "|" + AutoCAD.GetColor(_data.Scheme);
        }
    }
}
