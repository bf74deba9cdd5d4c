/*
 * Builds the About window entirely in code from a VmAbout. It stacks the icon, title, version,
 * update and description texts, links, presenter and component versions from top to bottom above a
 * single OK button. Empty texts add no line, and each link calls back into the view model to open
 * its address.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MELMEVEX_AppCoreResources.Core;

namespace MELMEVEX_AppCoreResources.UI
{
    /// <summary>The About box of a product, built in code.</summary>
    public class Dlg_About : Window
    {
        public Dlg_About(VmAbout vm)
        {
            DataContext = vm;
            // Values are read from the view model once, here and below; nothing is bound, so later
            // changes to the view model do not show.
            Title = "About " + vm.Title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 480 };
            // The icon appears only when its file exists. GetFullPath turns a relative path into
            // the absolute one the Uri needs.
            if (!string.IsNullOrEmpty(vm.AppIconPath) && File.Exists(vm.AppIconPath))
            {
                panel.Children.Add(new Image { Source = new BitmapImage(new Uri(Path.GetFullPath(vm.AppIconPath))), Height = 64, HorizontalAlignment = HorizontalAlignment.Left });
            }
            panel.Children.Add(new TextBlock { Text = vm.Title, FontSize = 18, FontWeight = FontWeights.Bold });
            AddText(panel, vm.VersionText);
            AddText(panel, vm.UpdateText);
            AddText(panel, vm.Description);
            foreach (var link in vm.Links)
            {
                panel.Children.Add(LinkBlock(vm, link.Key, link.Value));
            }
            if (!string.IsNullOrEmpty(vm.PresenterName))
            {
                // A presenter without a link is shown as plain wrapped text; a presenter with one
                // becomes a link like those above.
                panel.Children.Add(string.IsNullOrEmpty(vm.PresenterLink) ? new TextBlock { Text = vm.PresenterName, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) }
                                                                           : LinkBlock(vm, vm.PresenterName, vm.PresenterLink));
            }
            foreach (string component in vm.ComponentVersions)
            {
                panel.Children.Add(new TextBlock { Text = component, FontSize = 10 });
            }
            // With IsDefault and IsCancel set, Enter clicks this button and Escape closes the
            // window, so one button serves both.
            var ok = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            // Setting DialogResult closes a window that was opened with ShowDialog.
            ok.Click += (s, e) => DialogResult = true;
            panel.Children.Add(ok);
            Content = panel;
        }

        private static void AddText(Panel panel, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            }
        }

        private static TextBlock LinkBlock(VmAbout vm, string caption, string url)
        {
            // The tooltip shows the full address behind the caption.
            var link = new Hyperlink(new Run(caption)) { ToolTip = url };
            link.Click += (s, e) => vm.OpenLink(url);
            var block = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            block.Inlines.Add(link);
            return block;
        }
    }
}
