/*
 * Builds a settings editor in code: a tab control with one tab per section of the view model, each
 * tab holding a scrolling column of labeled rows, one per value. SelectSection runs before the
 * tabs are built, and the tab control's SelectedIndex is bound two-way to the view model, so the
 * view model decides which tab opens first and learns which tab the user picks. Each row takes its
 * value as DataContext, so the editor inside it binds to IsChecked or Text on that value rather
 * than on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PipeNetworkTools.UI.ViewModels;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>One tab per settings section, one editor per value; the tab of settingsType is opened.</summary>
    public class UcSettingsTabControl : UserControl
    {
        public UcSettingsTabControl(VmSettings viewModel, Type settingsType)
        {
            DataContext = viewModel;
            viewModel.SelectSection(settingsType);
            var tabs = new TabControl { MinWidth = 460, MinHeight = 320 };
            foreach (VmSettingsSection section in viewModel.Sections)
            {
                var rows = new StackPanel { Margin = new Thickness(6) };
                foreach (VmSettingsValue value in section.Values)
                {
                    rows.Children.Add(Editor(value));
                }
                tabs.Items.Add(new TabItem { Header = section.Header, Content = new ScrollViewer { Content = rows, MaxHeight = 560, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } });
            }
            // The binding has no source of its own. It resolves against the view model inherited
            // through DataContext once tabs becomes Content, and TwoWay writes the user's tab
            // choice back.
            tabs.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new Binding("SelectedIndex") { Mode = BindingMode.TwoWay });
            Content = tabs;
        }

        /// <summary>
        /// The editor is chosen by kind. IsYesNo is tested first, so a value flagged both yes/no
        /// and choice gets a check box. Choice values get a combo box over Choices, and anything
        /// else gets a text box.
        /// </summary>
        private static FrameworkElement Editor(VmSettingsValue value)
        {
            FrameworkElement editor;
            if (value.IsYesNo)
            {
                var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
                editor = check;
            }
            else if (value.IsChoice)
            {
                var combo = new ComboBox { ItemsSource = value.Choices, MinWidth = 160 };
                // The picked entry of Choices is written into Text. A Text that matches no entry
                // leaves the combo box with no selection.
                combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("Text") { Mode = BindingMode.TwoWay });
                editor = combo;
            }
            else
            {
                var box = new TextBox { MinWidth = 160 };
                // PropertyChanged pushes every keystroke to Text instead of waiting for the box to
                // lose focus.
                box.SetBinding(TextBox.TextProperty, new Binding("Text") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                editor = box;
            }
            DockPanel row = ViewParts.Labeled(value.Name, editor);
            // Set on the row, so both the editor bindings above resolve against this value and not
            // the view model further up.
            row.DataContext = value;
            return row;
        }
    }
}
