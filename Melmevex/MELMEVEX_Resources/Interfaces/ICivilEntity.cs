/*
 * Adds a settable name and description to an entity's handle.
 */
namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>A named civil object.</summary>
    public interface ICivilEntity : IEntity
    {
        string Name { get; set; }
        string Description { get; set; }
    }
}
