/*
 * A modal WPF window built in code around one user control. It docks a menu at the top, the OK and
 * Cancel buttons with a validation message at the bottom, and the control in the rest. The title
 * and the message are bound through the control's DataContext. So they follow whichever view model
 * the control ends up with, whether it is passed here or inherited. OK goes through
 * AcceptAndClose, and on Loaded PrepareChrome adds the About menu or the window icon when the view
 * model supports them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PipeNetworkTools.UI.ViewModels;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>
    /// Modal window hosting one user control and its view model, with OK and Cancel. OK runs the
    /// view model's Accept and closes with DialogResult true only when it succeeds.
    /// </summary>
    public class Dlg_Container : Window
    {
        /// <summary>
        /// Kept so AcceptAndClose and PrepareChrome can reach the control's view model.
        /// </summary>
        private readonly UserControl hosted;
        private readonly Menu menu = new Menu();

        public Dlg_Container(UserControl content, object viewModel = null)
        {
            hosted = content;
            // With no view model, the control's own DataContext, if any, is used unchanged.
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            ShowInTaskbar = false;
            MinWidth = 320;
            MinHeight = 200;
            // Bound through the control, not the window, so it also works when only the control
            // carries the DataContext.
            SetBinding(TitleProperty, new Binding("DataContext.Title") { Source = content });

            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            // OK does not close by itself; IsDefault also lets Enter run this path.
            ok.Click += (s, e) => AcceptAndClose();
            // IsCancel lets Escape close the dialog with no result, without running Accept.
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };
            var message = new TextBlock { Foreground = Brushes.DarkRed, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
            // Shows the text Accept leaves after a failure.
            message.SetBinding(TextBlock.TextProperty, new Binding("DataContext.ValidationMessage") { Source = content });
            var buttons = new DockPanel { Margin = new Thickness(4) };
            var right = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            right.Children.Add(ok);
            right.Children.Add(cancel);
            DockPanel.SetDock(right, Dock.Right);
            buttons.Children.Add(right);
            // Added last, so the message takes the space left of the buttons.
            buttons.Children.Add(message);

            var root = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(menu);
            root.Children.Add(buttons);
            content.Margin = new Thickness(8);
            // Added last to the root, so the control fills the area between the menu and the
            // buttons.
            root.Children.Add(content);
            Content = root;
            // Done on Loaded, so a DataContext set after construction is still seen.
            Loaded += (s, e) => PrepareChrome();
        }

        /// <summary>Runs the view model's Accept and closes the dialog with true when it succeeds.</summary>
        public void AcceptAndClose()
        {
            // A DataContext that is not a VmBase closes without any check.
            if (hosted.DataContext is VmBase vm && !vm.Accept())
            {
                return;
            }
            // On a window opened with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        private void PrepareChrome()
        {
            object vm = hosted.DataContext;
            // The menu shows only when an About item is added below.
            menu.Visibility = Visibility.Collapsed;
            if (vm is VmSettings settings && settings.MenuVisibility && settings.AppCommon?.software != null)
            {
                var about = new MenuItem { Header = "_About" };
                about.Click += (s, e) =>
                {
                    var dlg = new MELMEVEX_AppCoreResources.UI.Dlg_About(new MELMEVEX_AppCoreResources.Core.VmAbout(settings.AppCommon.software)) { Owner = this };
                    dlg.ShowDialog();
                };
                menu.Items.Add(about);
                menu.Visibility = Visibility.Visible;
            }
            if (vm is VmEntitySelector selector && !string.IsNullOrEmpty(selector.WindowIconPath))
            {
                try
                {
                    // The path may be relative or absolute.
                    Icon = BitmapFrame.Create(new Uri(selector.WindowIconPath, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    // A missing icon leaves the default window icon.
                }
            }
        }
    }
}
