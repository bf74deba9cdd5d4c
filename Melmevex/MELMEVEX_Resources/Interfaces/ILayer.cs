/*
 * Exposes a layer's name, which can be both read and set.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface ILayer
    {
        string Name { get; set; }
    }
}
