namespace MELMEVEX_Resources.Interfaces.Styles
{
    public interface ITableStyleColumn
    {
        string HeaderText { get; set; }
        /// <summary>0 lets the column grow to fit its texts.</summary>
        double ColumnWidth { get; set; }
    }
}
