/*
 * Wraps a Civil 3D contour surface-analysis range so it can be edited through the shared
 * interfaces and saved to, or rebuilt from, a pipe-delimited text record. One constructor wraps a
 * live range together with the id of its surface, and the other parses a record into a new range
 * with no surface id set. Each setter assigns to the wrapped range inside
 * AutoCAD.UsingTransactionCommit on the active database. ToString opens the linetype records to
 * get their names and writes eight fields in the order the parsing constructor reads them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using System;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisContourData : ISurfaceAnalysisContourData, ISurfaceAnalysisData
    {
        /// <summary>
        /// The Civil 3D range that every property reads and writes. Either constructor sets it.
        /// </summary>
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisContourData _data;
        /// <summary>
        /// Holds ObjectId.Null when the range is built from text, so ToString then takes its
        /// no-surface branch.
        /// </summary>
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.Contour; }

        public double MinimumElevation { get => _data.MinimumElevation; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MinimumElevation = value); }

        public double MaximumElevation { get => _data.MaximumElevation; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.MaximumElevation = value); }

        /// <summary>
        /// Replaces the whole ContourValues set. The as-cast turns a value of any other type into
        /// null.
        /// </summary>
        public object ColorValue { get => _data.ContourValue; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue = value as ContourValues); }

        public object MajorColor { get => _data.ContourValue.MajorColor; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MajorColor = value as Autodesk.AutoCAD.Colors.Color); }

        public object MinorColor { get => _data.ContourValue.MinorColor; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MinorColor = value as Autodesk.AutoCAD.Colors.Color); }

        /// <summary>
        /// Linetypes are exchanged by name. The getter resolves the stored id to its record's name,
        /// and the setter looks up the id for the given string.
        /// </summary>
        public object MajorLinetype { get => AutoCAD.Linetype(_data.ContourValue.MajorLineTypeId).Name; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MajorLineTypeId = AutoCAD.LineTypeId(value as string)); }

        public object MinorLinetype { get => AutoCAD.Linetype(_data.ContourValue.MinorLineTypeId).Name; set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MinorLineTypeId = AutoCAD.LineTypeId(value as string)); }

        /// <summary>
        /// Lineweights are converted by the AutoCAD.GetLineWeight overloads in each direction, and
        /// the setter expects a string.
        /// </summary>
        public object MajorLineWeight { get => AutoCAD.GetLineWeight(_data.ContourValue.MajorLineWeight); set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MajorLineWeight = AutoCAD.GetLineWeight(value as string)); }

        public object MinorLineWeight { get => AutoCAD.GetLineWeight(_data.ContourValue.MinorLineWeight); set => AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, t => _data.ContourValue.MinorLineWeight = AutoCAD.GetLineWeight(value as string)); }

        public SurfaceAnalysisContourData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisContourData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }

        public SurfaceAnalysisContourData(string importedData)
        {
            // Fields in order are minimum, maximum, major color, minor color, major linetype name,
            // minor linetype name, major lineweight and minor lineweight. Fewer than eight fields
            // makes the indexing from the third field onward throw IndexOutOfRangeException.
            var data = importedData.Split('|');

            // Open bounds are the defaults, so a bound that is not parsed leaves that side of the
            // range unlimited.
            double minElev = Double.NegativeInfinity;
            double maxElev = Double.PositiveInfinity;

            // A field that Double.Parse rejects, such as the Min token written by ToString, lands
            // in the catch. The surface lookup there needs a surface id, and none is set in this
            // constructor, so "Min|Max|..." reads back as negative to positive infinity.
            try { minElev = Double.Parse(data[0]); } catch (Exception) { if (!_surfaceId.IsNull) AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, t => { var surface = t.GetObject(_surfaceId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface; if (data[0] == "Min") minElev = surface.GetGeneralProperties().MinimumElevation; }); else minElev = Double.NegativeInfinity; }
            try { maxElev = Double.Parse(data[1]); } catch (Exception) { if (!_surfaceId.IsNull) AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, t => { var surface = t.GetObject(_surfaceId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface; if (data[1] == "Max") maxElev = surface.GetGeneralProperties().MaximumElevation; }); else maxElev = Double.PositiveInfinity; }

            // Fields 2 to 7 are resolved by the AutoCAD helpers in the order ContourValues takes
            // them: both colors, then both linetypes, then both lineweights.
            var valud = new ContourValues(AutoCAD.GetColor(data[2]), AutoCAD.GetColor(data[3]), AutoCAD.LineTypeId(data[4]), AutoCAD.LineTypeId(data[5]),
                                         AutoCAD.GetLineWeight(data[6]), AutoCAD.GetLineWeight(data[7]));

            _data = new Autodesk.Civil.DatabaseServices.SurfaceAnalysisContourData(minElev, maxElev, valud);
        }

        public override string ToString()
        {
            // The transaction is needed to open the surface and the linetype records. Everything
            // is opened ForRead and nothing is assigned.
            string retVal = "";

            AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, t =>
            {
                // With a surface, a bound at or beyond the surface's own extreme is written as Min
                // or Max. For example, a surface minimum of 100 with a range minimum of 95 gives
                // Min, while a range minimum of 120 gives 120.
                if (!_surfaceId.IsNull)
                {
                    var surface = t.GetObject(_surfaceId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;

                    if (surface.GetGeneralProperties().MinimumElevation >= _data.MinimumElevation) { retVal = "Min"; } else { retVal = _data.MinimumElevation.ToString(); }
                    retVal += "|";
                    if (surface.GetGeneralProperties().MaximumElevation <= _data.MaximumElevation) { retVal += "Max"; } else { retVal += _data.MaximumElevation.ToString(); }
                }
                else
                {
                    // Without a surface, only infinite bounds become Min and Max, which matches
                    // the values the parsing constructor falls back to. Numbers use the current
                    // culture, the same one Double.Parse reads them with.
                    if (_data.MinimumElevation == Double.NegativeInfinity) { retVal = "Min"; } else { retVal = _data.MinimumElevation.ToString(); }
                    retVal += "|";
                    if (_data.MaximumElevation == Double.PositiveInfinity) { retVal += "Max"; } else { retVal += _data.MaximumElevation.ToString(); }
                }

                retVal += "|";

                // The six style fields follow the two bounds in the same order the parsing
                // constructor indexes them.
                retVal += AutoCAD.GetColor(_data.ContourValue.MajorColor) + "|";
                retVal += AutoCAD.GetColor(_data.ContourValue.MinorColor) + "|";

                var mLtRec = t.GetObject(_data.ContourValue.MajorLineTypeId, OpenMode.ForRead) as LinetypeTableRecord;
                retVal += mLtRec.Name + "|";

                var nLtRec = t.GetObject(_data.ContourValue.MinorLineTypeId, OpenMode.ForRead) as LinetypeTableRecord;
                retVal += nLtRec.Name + "|";

                retVal += AutoCAD.GetLineWeight(_data.ContourValue.MajorLineWeight) + "|";
                retVal += AutoCAD.GetLineWeight(_data.ContourValue.MinorLineWeight);
            });

            return retVal;
        }
    }
}
