/*
 * Shows a VmPipeRuns as a grid of its runs whose elevation and slope columns write back to the
 * runs. The grid is built when the DataContext becomes a VmPipeRuns, because the column headers
 * come from that view model. Each run's row details always show a second grid of its branches.
 * ChildGridConverter builds that grid from the run's ChildRuns with the same RunGrid columns,
 * indented and with no headers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PipeNetworkTools.UI.ViewModels;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>
    /// The runs of a VmPipeRuns (its DataContext) in a grid whose low and high elevations and slope
    /// can be edited; a run's branches show beneath it in a grid of the same form.
    /// </summary>
    public class UcPipeRuns : UserControl
    {
        public UcPipeRuns()
        {
            // Rebuilt on each change of DataContext. Any other DataContext type leaves the current
            // content as it is.
            DataContextChanged += (s, e) =>
            {
                if (DataContext is VmPipeRuns vm)
                {
                    DataGrid grid = RunGrid(vm, new Binding("PipeRuns"));
                    var childGrid = new FrameworkElementFactory(typeof(ContentControl));
                    // The converter turns each run's ChildRuns into a nested grid, or into nothing
                    // when there are none.
                    childGrid.SetBinding(ContentControl.ContentProperty, new Binding("ChildRuns") { Converter = new ChildGridConverter(vm) });
                    grid.RowDetailsTemplate = new DataTemplate { VisualTree = childGrid };
                    // Details show on every row, not just the selected one, so all branches stay
                    // in view.
                    grid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                    Content = grid;
                }
            };
        }

        private static DataGrid RunGrid(VmPipeRuns vm, Binding source)
        {
            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, MinHeight = 120, MinWidth = 640, Margin = new Thickness(2) };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, source);
            grid.Columns.Add(Column("Run", "Text", true));
            grid.Columns.Add(Column("Start", "StartPartName", true));
            grid.Columns.Add(Column("End", "EndPartName", true));
            grid.Columns.Add(Column("Length", "Length", true));
            // The three editable columns take their headers from the view model.
            grid.Columns.Add(Column(vm.LowElevationHeader, "ApplyLowElev", false));
            grid.Columns.Add(Column(vm.HighElevationHeader, "ApplyHighElev", false));
            grid.Columns.Add(Column(vm.SlopeHeader, "ApplySlope", false));
            return grid;
        }

        private static DataGridTextColumn Column(string header, string path, bool readOnly)
        {
            // Read-only columns bind one way. Editable ones write back to the run when the cell's
            // edit box loses focus.
            var binding = new Binding(path) { Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            return new DataGridTextColumn { Header = header, Binding = binding, IsReadOnly = readOnly };
        }

        /// <summary>Turns a run's branch list into a grid of its own (none when it has no branches).</summary>
        private sealed class ChildGridConverter : IValueConverter
        {
            private readonly VmPipeRuns vm;

            public ChildGridConverter(VmPipeRuns vm)
            {
                this.vm = vm;
            }

            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Anything that is not a non-empty collection gives null, which leaves the row
                // details empty.
                if (value is System.Collections.ICollection runs && runs.Count > 0)
                {
                    // The binding has no path, so the collection itself is the item source.
                    DataGrid grid = RunGrid(vm, new Binding { Source = runs });
                    grid.Margin = new Thickness(24, 2, 2, 6);
                    // Indented by 24, and with headers hidden, because the branches reuse the
                    // parent grid's columns.
                    grid.HeadersVisibility = DataGridHeadersVisibility.None;
                    return grid;
                }
                return null;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The details are only displayed, so nothing is written back.
                return Binding.DoNothing;
            }
        }
    }
}
