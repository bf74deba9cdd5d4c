/*
 * Exposes a pipe's inner and outer sizes, part size name, material, and its elevation at a point
 * for a given AlignMode.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface IPipe : ICivilEntity
    {
        double InnerHeight { get; }
        double InnerWidth { get; }
        double OuterHeight { get; }
        double OuterWidth { get; }
        string PartSizeName { get; }
        string Material { get; }
        double GetElevationAtPoint(Settings.Enums.AlignMode alignMode, IPoint point);
    }
}
