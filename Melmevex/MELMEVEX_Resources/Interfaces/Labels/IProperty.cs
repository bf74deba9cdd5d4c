namespace MELMEVEX_Resources.Interfaces.Labels
{
    /// <summary>A value a label shows, written in label text as its code.</summary>
    public interface IProperty
    {
        string Name { get; }
        string Code { get; }
        string Value { get; }
        void UpdateValues(string propertyCode);
    }
}
