/*
 * Adds no members beyond those ICivilEntity declares; it is only a distinct type.
 */
namespace MELMEVEX_Resources.Interfaces
{
    public interface IStructure : ICivilEntity
    {
    }
}
