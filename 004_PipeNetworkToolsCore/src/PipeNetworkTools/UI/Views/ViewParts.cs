/*
 * Shared pieces for views built in code instead of markup: an item template showing an image
 * beside a text, a list item style that mirrors selection onto the bound item, a titled
 * multi-select list that combines the two, and labeled rows holding a text box, check box or any
 * other editor. Every binding here uses a relative path, so it resolves against whatever
 * DataContext the caller's element or each list item carries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>Templates and small controls the code-built views share.</summary>
    public static class ViewParts
    {
        /// <summary>Image and text of a ListItem.</summary>
        internal static DataTemplate ImageTextTemplate()
        {
            // Each list item gets its own horizontal panel: the image first, then the text, both
            // bound to properties of that item.
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
            image.SetBinding(FrameworkElement.HeightProperty, new Binding("ImageHeight"));
            image.SetBinding(FrameworkElement.WidthProperty, new Binding("ImageWidth"));
            // A four-pixel gap to the right of the image separates it from the text.
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            text.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Description"));
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(image);
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }

        /// <summary>Keeps ListBoxItem.IsSelected and the item's IsSelected together.</summary>
        internal static Style SelectedItemStyle()
        {
            var style = new Style(typeof(ListBoxItem));
            // Two-way, so clicking a row sets the item's IsSelected, and setting the item's flag
            // in code selects the row.
            style.Setters.Add(new Setter(ListBoxItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            return style;
        }

        /// <summary>A titled multi-select list of ListItems.</summary>
        internal static GroupBox SelectList(string header, string path)
        {
            // Extended lets Ctrl and Shift add to the selection.
            var list = new ListBox { SelectionMode = SelectionMode.Extended, MinHeight = 160, MinWidth = 220, ItemTemplate = ImageTextTemplate(), ItemContainerStyle = SelectedItemStyle() };
            // Virtualization is off so that every item gets a container, and with it the
            // IsSelected binding, even while it is scrolled out of view. A virtualized list only
            // binds the items it has realized.
            VirtualizingStackPanel.SetIsVirtualizing(list, false);
            // The path is relative to the DataContext the returned group box ends up with.
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path));
            return new GroupBox { Header = header, Content = list, Margin = new Thickness(0, 0, 6, 6) };
        }

        /// <summary>A label beside a text box bound two-way to path.</summary>
        public static DockPanel LabeledText(string label, string path)
        {
            var box = new TextBox { MinWidth = 90 };
            // Writes back on each keystroke, not on lost focus.
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return Labeled(label, box);
        }

        internal static DockPanel Labeled(string label, FrameworkElement editor)
        {
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            // The minimum width of 160 keeps the editors of stacked rows starting at the same x as
            // long as labels fit.
            var text = new TextBlock { Text = label, MinWidth = 160, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(text, Dock.Left);
            row.Children.Add(text);
            // Added after the left-docked label, so with DockPanel's default LastChildFill the
            // editor takes all the width to the right of it.
            row.Children.Add(editor);
            return row;
        }

        /// <summary>A check box bound two-way to path.</summary>
        internal static CheckBox Check(string label, string path)
        {
            var box = new CheckBox { Content = label, Margin = new Thickness(0, 2, 0, 2) };
            box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            return box;
        }
    }
}
