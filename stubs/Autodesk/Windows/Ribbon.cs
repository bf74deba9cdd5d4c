// Stand-in for the host's ribbon API (the CAD host cannot run here): the ribbon control, its tabs,
// panels, panel sources and items, as plain objects. The host's ribbon is WPF; here only the members
// that carry WPF values (a button's orientation and images) name WPF types, and they keep those values
// in fields typed object, so that loading these classes needs no WPF under Mono.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The host's ribbon; null until the host has created it (see RibbonEventManager.RaiseInitializeRibbon).</summary>
        public static RibbonControl Ribbon { get; internal set; }
    }

    public class RibbonControl
    {
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
    }

    public class RibbonTabCollection : Collection<RibbonTab> { }

    public class RibbonPanelCollection : Collection<RibbonPanel> { }

    public class RibbonItemCollection : Collection<RibbonItem> { }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    /// <summary>The badge a ribbon item shows.</summary>
    public enum HighlightMode
    {
        None,
        New
    }

    public class RibbonItem
    {
        private object _image;
        private object _largeImage;

        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public HighlightMode Highlight { get; set; }
        /// <summary>A string or a RibbonToolTip.</summary>
        public object ToolTip { get; set; }

        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)_image;
            set => _image = value;
        }

        public System.Windows.Media.ImageSource LargeImage
        {
            get => (System.Windows.Media.ImageSource)_largeImage;
            set => _largeImage = value;
        }
    }

    public class RibbonButton : RibbonItem
    {
        private object _orientation;

        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }

        public System.Windows.Controls.Orientation Orientation
        {
            get => _orientation == null ? System.Windows.Controls.Orientation.Horizontal : (System.Windows.Controls.Orientation)_orientation;
            set => _orientation = value;
        }
    }

    public class RibbonToolTip
    {
        private object _expandedImage;

        public string Title { get; set; }
        public object Content { get; set; }
        public string Command { get; set; }
        public Uri HelpSource { get; set; }

        public System.Windows.Media.ImageSource ExpandedImage
        {
            get => (System.Windows.Media.ImageSource)_expandedImage;
            set => _expandedImage = value;
        }
    }
}
