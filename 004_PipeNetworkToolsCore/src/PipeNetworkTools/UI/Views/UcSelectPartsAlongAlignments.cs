/*
 * Lays out the alignment and network lists side by side above a group box with the band offsets
 * and the part-finding options. Each path passed to ViewParts is a property name of
 * VmSelectPartsAlongAlignments, so renaming one of those properties needs the same rename here.
 */
using System.Windows;
using System.Windows.Controls;

namespace PipeNetworkTools.UI.Views
{
    /// <summary>
    /// Alignments and pipe networks to choose from and the band along the alignments, bound to a
    /// VmSelectPartsAlongAlignments (its DataContext, usually inherited from the window).
    /// </summary>
    public class UcSelectPartsAlongAlignments : UserControl
    {
        public UcSelectPartsAlongAlignments()
        {
            var lists = new StackPanel { Orientation = Orientation.Horizontal };
            // The lists bind to Alignments and PipeNetworks, whose IsSelected flags Accept reads.
            lists.Children.Add(ViewParts.SelectList("Alignments", "Alignments"));
            lists.Children.Add(ViewParts.SelectList("Pipe networks", "PipeNetworks"));

            var band = new StackPanel { Margin = new Thickness(4) };
            // Offsets bind to doubles; Accept refuses any negative value.
            band.Children.Add(ViewParts.LabeledText("Offset left", "OffsetLeft"));
            band.Children.Add(ViewParts.LabeledText("Offset right", "OffsetRight"));
            band.Children.Add(ViewParts.LabeledText("Extension before start", "OffsetStart"));
            band.Children.Add(ViewParts.LabeledText("Extension after end", "OffsetEnd"));
            // Each check box binds to one flag that Accept copies into the settings.
            band.Children.Add(ViewParts.Check("Pipes with an end point in the band", "PipeLocateCoords"));
            band.Children.Add(ViewParts.Check("Only pipes with both end points in the band", "PipeLocateCoordsInsideConstraints"));
            band.Children.Add(ViewParts.Check("Pipes crossing the alignment", "PipeLocateCross"));
            band.Children.Add(ViewParts.Check("Structures in the band", "LocateStructures"));

            var panel = new StackPanel();
            panel.Children.Add(lists);
            panel.Children.Add(new GroupBox { Header = "Band along the alignments", Content = band });
            Content = panel;
        }
    }
}
