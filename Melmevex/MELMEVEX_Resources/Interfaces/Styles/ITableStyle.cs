using System.Collections.Generic;

namespace MELMEVEX_Resources.Interfaces.Styles
{
    /// <summary>How a table is laid out: its table style, layer, title and columns.</summary>
    public interface ITableStyle : IStyle
    {
        string AcadTableStyleName { get; set; }
        string AcadTableLayerName { get; set; }
        string TableHeader { get; set; }
        int SortDataByColumnNumber { get; set; }
        IList<ITableStyleColumn> Columns { get; }
    }
}
