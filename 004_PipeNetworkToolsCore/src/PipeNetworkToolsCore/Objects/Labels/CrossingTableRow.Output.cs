using System.Linq;

namespace PipeNetworkToolsCore.Objects.Labels;

public partial class CrossingTableRow
{
    /// <summary>
    /// One cell per column: the column's content string with its properties and expressions
    /// resolved for this row's crossing.
    /// </summary>
    private string[] GetFormattedData()
    {
        return ColumnStyles.Select(column => ProcessLabelContentString(column.Contents)).ToArray();
    }
}
