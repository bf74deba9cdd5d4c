namespace MELMEVEX_Resources.Interfaces.Collections
{
    /// <summary>An object kept in a collection stored in the drawing.</summary>
    public interface ICollectible
    {
        string Name { get; set; }
        long ID { get; }
    }
}
