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

    public class PaletteSet : IDisposable
    {
        private readonly List<System.Windows.Forms.Control> _palettes = new List<System.Windows.Forms.Control>();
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

        /// <summary>Adds a palette (its name is the host's tab text; there are no tabs here).</summary>
        public void Add(string name, System.Windows.Forms.Control control) => _palettes.Add(control);

        public void Dispose()
        {
            foreach (System.Windows.Forms.Control c in _palettes)
                c?.Dispose();
            _palettes.Clear();
        }
    }
}
