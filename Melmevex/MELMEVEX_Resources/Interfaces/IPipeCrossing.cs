/*
 * Describes a crossing through its location, its higher and lower pipes, their separation, and
 * flags for crossing, conflict and proximity. Each pipe's elevation is read for a given AlignMode.
 * Labels sit in an ObservableCollection, which raises change notifications; AddLabel takes a new
 * label and returns an int.
 */
using System.Collections.ObjectModel;
using MELMEVEX_Resources.Interfaces.Labels;

namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>The place where two pipes cross in plan, and the labels of it.</summary>
    public interface IPipeCrossing
    {
        long ID { get; }
        ObservableCollection<IPipeCrossingLabel> CrossingLabels { get; }
        IPoint CrossingLocation { get; }
        IPipe HigherPipe { get; }
        IPipe LowerPipe { get; }
        double SeparationDistance { get; }
        bool PipesCross { get; }
        bool PipesConflict { get; }
        bool PipesInProximity { get; }
        double GetHigherPipeElevation(Settings.Enums.AlignMode alignMode);
        double GetLowerPipeElevation(Settings.Enums.AlignMode alignMode);
        int AddLabel(IPipeCrossingLabel newLabel);
    }
}
