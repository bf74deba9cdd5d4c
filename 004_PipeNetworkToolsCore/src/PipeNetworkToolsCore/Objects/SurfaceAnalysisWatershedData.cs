/*
 * Wraps one Civil 3D watershed analysis area, held together with its surface id from construction.
 * It exposes the area's color, hatch pattern, description, segment linetype and lineweight,
 * drainage target, type and visibility. Every getter reads the wrapped record at call time.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    public class SurfaceAnalysisWatershedData : ISurfaceAnalysisWatershedData, ISurfaceAnalysisData
    {
        private Autodesk.Civil.DatabaseServices.SurfaceAnalysisWatershedData _data;
        private ObjectId _surfaceId;

        public SurfaceAnalysisType Type { get => SurfaceAnalysisType.WaterShed; }

        public object AreaColor { get => _data.AreaColor; set { } }

        public object AreaHatchPatternName { get => _data.AreaHatchPatternName; set { } }

        /// <summary>
        /// AreaId, DrainsInto and WatershedType have only getters, returning the record's values as
        /// object.
        /// </summary>
        public object AreaId { get => _data.AreaID; }

        public string Description { get => _data.Description; set { } }

        public object DrainsInto { get => _data.DrainsInto; }

        public object SegmentColor { get => _data.SegmentColor; set { } }

        public object SegmentLineTypeId { get => _data.SegmentLineTypeId; set { } }

        public object SegmentLineWeight { get => _data.SegmentLineWeight; set { } }

        public object WatershedType { get => _data.Type; }

        public bool Visible { get => _data.Visible; set { } }

        public SurfaceAnalysisWatershedData(Autodesk.Civil.DatabaseServices.SurfaceAnalysisWatershedData data, ObjectId surfaceId)
        {
            _data = data;
            _surfaceId = surfaceId;
        }
    }
}
