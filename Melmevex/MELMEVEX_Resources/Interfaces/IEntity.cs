namespace MELMEVEX_Resources.Interfaces
{
    /// <summary>An object of a drawing.</summary>
    public interface IEntity
    {
        long Handle { get; }
    }
}
