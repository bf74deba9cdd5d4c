/*
 * Two WinForms user controls hosted in palettes. The first shows a captioned list of the *.xml
 * file names found in a slope catalog folder, inside a section that can be shown or hidden. The
 * second shows a bold product title, its version and one clickable link per entry of VmAbout's
 * Links, each opening its URL through the shell. Both clear their controls at the start of each
 * Show call, so calling again refreshes rather than appends.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MELMEVEX_AppCoreResources.Core;

namespace PipeNetworkToolsCore.PaletteSets
{
    /// <summary>Content of the Pipe Network Tools palette (WinForms).</summary>
    internal class PaletteContentPipeNetworkTools : UserControl
    {
        private readonly GroupBox slopeAssignment = new GroupBox { Text = "Slope assignment", Dock = DockStyle.Top, Height = 220 };
        private readonly Label folder = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 34 };
        private readonly ListBox catalogs = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public PaletteContentPipeNetworkTools()
        {
            // The Fill list is added before the Top label because WinForms docks children from the
            // last added to the first. The label therefore takes its strip at the top, and the
            // list fills what remains.
            slopeAssignment.Controls.Add(catalogs);
            slopeAssignment.Controls.Add(folder);
            Controls.Add(slopeAssignment);
        }

        public bool SlopeAssignmentVisible
        {
            get => slopeAssignment.Visible;
            set => slopeAssignment.Visible = value;
        }

        /// <summary>Lists the slope catalog files (*.xml) of the folder.</summary>
        public void ShowCatalogs(string path)
        {
            // Cleared first so that a missing folder leaves an empty list instead of the previous
            // folder's files.
            catalogs.Items.Clear();
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                // A null path reads "(not set)". An empty one leaves nothing after the colon.
                folder.Text = "No slope catalog folder: " + (path ?? "(not set)");
                return;
            }
            folder.Text = "Slope catalogs in " + path;
            // Only the folder itself is searched, not subfolders, and the names are sorted by the
            // default string comparer before only the file names are shown.
            foreach (string file in Directory.GetFiles(path, "*.xml").OrderBy(f => f))
            {
                catalogs.Items.Add(Path.GetFileName(file));
            }
        }
    }

    /// <summary>Content of the support palette (WinForms): product, version and its links (those of the About box) that open in the browser.</summary>
    internal class PaletteContentSupport : UserControl
    {
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };

        public PaletteContentSupport()
        {
            Controls.Add(panel);
        }

        public void ShowSoftware(SoftwareDefinition software, string appName)
        {
            panel.Controls.Clear();
            // The title falls back from the software's LongTitle to appName to an empty string.
            // The bold font is derived from the control's own Font.
            panel.Controls.Add(new Label { Text = software?.LongTitle ?? appName ?? "", AutoSize = true, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
            // Without a software definition the palette shows the title only.
            if (software == null)
            {
                return;
            }
            panel.Controls.Add(new Label { Text = "Version " + software.CurrentVersion, AutoSize = true });
            // Each pair gives the caption as Key and the URL as Value.
            foreach (var pair in new VmAbout(software).Links)
            {
                AddLink(pair.Key, pair.Value);
            }
        }

        private void AddLink(string caption, string url)
        {
            var link = new LinkLabel { Text = caption, AutoSize = true, Tag = url };
            // UseShellExecute must be true for a URL to open in the default browser, because on
            // .NET Core and later Process.Start defaults it to false.
            link.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            panel.Controls.Add(link);
        }
    }
}
