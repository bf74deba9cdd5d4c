/*
 * Exposes a drawing's name and whether its units are feet.
 */
namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>An open drawing.</summary>
    public interface IDrawing
    {
        string Name { get; }
        bool UnitIsFeet { get; }
    }
}
