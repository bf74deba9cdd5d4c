// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): the host's main window and its
// dockable palette sets. A palette set here keeps its palettes (WinForms controls) and its visibility;
// showing or hiding it is written to standard output, as there is no host frame to dock it in.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; it has no native window here, so its handle is IntPtr.Zero.</summary>
    public sealed class HostWindow
    {
        internal HostWindow() { }

        public IntPtr Handle => IntPtr.Zero;
    }

    public sealed class Palette
    {
        internal Palette(string name, System.Windows.Forms.Control content)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; }
        internal System.Windows.Forms.Control Content { get; }
    }

    public class PaletteSet : IDisposable
    {
        private readonly List<Palette> _palettes = new List<Palette>();
        private bool _visible;

        public PaletteSet(string name, Guid toolId)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                Console.WriteLine("[palette set] " + Name + (value ? " shown" : " hidden"));
            }
        }

        public Palette Add(string name, System.Windows.Forms.Control control)
        {
            Palette p = new Palette(name, control);
            _palettes.Add(p);
            return p;
        }

        public void Dispose()
        {
            foreach (Palette p in _palettes)
                p.Content?.Dispose();
            _palettes.Clear();
        }
    }
}
