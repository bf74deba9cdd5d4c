/*
 * Shows a VmObjectList as a prompt above a list box, both bound by name to the DataContext's
 * Prompt and ListItems. A double-click on a selected row asks the hosting Dlg_Container to accept
 * and close. The selection mode is copied from the view model when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PipeNetworkTools.UI.ViewModels;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>A prompt over a list of items (image and text) bound to a VmObjectList; double-click accepts.</summary>
    public class UC_ObjectListBox : UserControl
    {
        private readonly ListBox list = new ListBox { MinHeight = 200, MinWidth = 280 };

        public UC_ObjectListBox()
        {
            var prompt = new TextBlock { Margin = new Thickness(0, 0, 0, 6), TextWrapping = TextWrapping.Wrap };
            prompt.SetBinding(TextBlock.TextProperty, new Binding("Prompt"));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ListItems"));
            list.ItemTemplate = ViewParts.ImageTextTemplate();
            list.ItemContainerStyle = ViewParts.SelectedItemStyle();
            // Every row keeps its container, so the item container style applies to all items, not
            // only those scrolled into view.
            VirtualizingStackPanel.SetIsVirtualizing(list, false);
            list.MouseDoubleClick += (s, e) =>
            {
                // A double-click with nothing selected does nothing, and neither does one in a
                // window that is not a Dlg_Container.
                if (list.SelectedItem != null)
                {
                    (Window.GetWindow(this) as Dlg_Container)?.AcceptAndClose();
                }
            };
            // The caller may set the selection mode after building the dialog, so it is taken when shown.
            Loaded += (s, e) =>
            {
                // A null MultipleSelection, or an enum of another type, leaves the list box's own
                // selection mode.
                if (DataContext is VmObjectList vm && vm.MultipleSelection is SelectionMode mode)
                {
                    list.SelectionMode = mode;
                }
            };
            var panel = new DockPanel();
            DockPanel.SetDock(prompt, Dock.Top);
            panel.Children.Add(prompt);
            // Added last, the list fills the rest of the panel under the prompt.
            panel.Children.Add(list);
            Content = panel;
        }

        public UC_ObjectListBox(VmObjectList viewModel) : this()
        {
            DataContext = viewModel;
        }
    }
}
