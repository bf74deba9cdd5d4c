using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// The analysis of a Civil 3D surface, kept by the surface it was read from.
    /// </summary>
    public class SurfaceAnalysis : ISurfaceAnalysis
    {
        public ObjectId SurfaceId { get; }

        public SurfaceAnalysis(Autodesk.Civil.DatabaseServices.Surface surface)
        {
            SurfaceId = surface.ObjectId;
        }
    }
}
