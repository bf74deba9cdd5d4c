/*
 * Shows a VmPartFilter's description rows as a grid with a Keep check box and the counts of pipes
 * and structures. Only Keep can be edited, and it writes to the row at once, so the view model
 * sees the ticks before OK runs Accept.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>The descriptions of a VmPartFilter (its DataContext) with check boxes and part counts.</summary>
    public class UcFilterPartSelection : UserControl
    {
        public UcFilterPartSelection()
        {
            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, MinHeight = 200, MinWidth = 420 };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Descriptions"));
            // PropertyChanged pushes a tick when it is clicked, not when the cell loses focus, so
            // pressing OK right away counts it.
            grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Keep", Binding = new Binding("IsChecked") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
            grid.Columns.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("Description"), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Pipes", Binding = new Binding("PipeCount"), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Structures", Binding = new Binding("StructureCount"), IsReadOnly = true });
            var prompt = new TextBlock { Text = "Keep the selected parts with these descriptions:", Margin = new Thickness(0, 0, 0, 6) };
            // The prompt docks at the top and the grid, added last, fills the rest.
            var panel = new DockPanel();
            DockPanel.SetDock(prompt, Dock.Top);
            panel.Children.Add(prompt);
            panel.Children.Add(grid);
            Content = panel;
        }
    }
}
