/*
 * Ties a label to its crossing, a settable surface and alignment, and separate conflict and
 * proximity styles. It also carries a settable crossing number, a drawn flag, and a way to set its
 * layer by name.
 */
using MELMEVEX_Resources.Interfaces.Styles;

namespace MELMEVEX_Resources.Interfaces.Labels
{
    /// <summary>A label of a pipe crossing.</summary>
    public interface IPipeCrossingLabel : ILabelBase
    {
        long ID { get; }
        IPipeCrossing PipeCrossing { get; }
        ISurface Surface { get; set; }
        IAlignment Alignment { get; set; }
        ICrossingLabelStyle ConflictStyle { get; set; }
        ICrossingLabelStyle ProximityStyle { get; set; }
        int CrossingNumber { get; set; }
        bool IsDrawn { get; }
        void SetLayer(string layerName);
    }
}
