namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface ITableStyleColumn
    {
        string HeaderText { get; set; }
        /// <summary>0 lets the column grow to fit its texts.</summary>
        double ColumnWidth { get; set; }
        /// <summary>The label content string each row of the column is formatted from.</summary>
        string Contents { get; set; }
    }
}
