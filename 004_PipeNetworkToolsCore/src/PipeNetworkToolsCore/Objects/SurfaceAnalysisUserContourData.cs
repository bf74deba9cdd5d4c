/*
 * Wraps one Civil 3D user-defined contour, which is an elevation with its color, linetype and
 * lineweight, and converts it to and from a four-field pipe-delimited record. Setters assign to
 * the wrapped contour inside AutoCAD.UsingTransactionCommit on the active database. The text
 * constructor creates an empty contour object and fills each property from the parsed fields.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisUserContourData : ISurfaceAnalysisUserContourData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisUserDefinedContourData _ucd;
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.UserDefinedContour; }

        public double Elevation { get => _ucd.Elevation; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _ucd.Elevation = value); }

        public object Color { get => _ucd.Color; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _ucd.Color = value as Autodesk.AutoCAD.Colors.Color); }

        /// <summary>
        /// The setter unboxes the value, so anything other than an ObjectId throws
        /// InvalidCastException.
        /// </summary>
        public object LineTypeId { get => _ucd.LineTypeId; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _ucd.LineTypeId = (ObjectId)value); }

        /// <summary>
        /// Exposed as the integer value of the LineWeight enum. The setter casts an int straight
        /// back to the enum.
        /// </summary>
        public int LineWeight { get => (int)_ucd.LineWeight; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _ucd.LineWeight = (LineWeight)value); }

        public SurfaceAnalysisUserContourData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisUserDefinedContourData ucd, ObjectId surfaceId)
        {
            _ucd = ucd;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisUserContourData(string importedData)
        {
            // The layout is elevation|color|linetype name|lineweight, matching ToString. The
            // linetype is looked up by name to get its id.
            var data = importedData.Split('|');
            var elevation = Double.Parse(data[0]);
            var color = AutoCAD.GetColor(data[1]);
            var ltId = AutoCAD.LineTypeId(data[2]);
            var lw = AutoCAD.GetLineWeight(data[3]);

            _ucd = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisUserDefinedContourData();
            _ucd.Elevation = elevation;
            _ucd.Color = color;
            _ucd.LineWeight = lw;
            _ucd.LineTypeId = ltId;
        }

        public override string ToString()
        {
            // The elevation goes through the Elevation property, which reads the wrapped contour.
            var exData = Elevation.ToString() + "|" + AutoCAD.GetColor(_ucd.Color) + "|";
            // The linetype id is opened through AutoCAD.GetDBObject so that the record's name, not
            // the id, is written into the text.
            var ltRec = AutoCAD.GetDBObject(_ucd.LineTypeId, OpenMode.ForRead) as LinetypeTableRecord;
            exData += ltRec.Name + "|" + AutoCAD.GetLineWeight(_ucd.LineWeight);
            return exData;
        }
    }
}
