// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): drawables and transient graphics.
// Nothing is drawn here; the manager keeps the set of transients that are on "screen".
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Anything that can be drawn; database objects derive from it (and say what disposing does).</summary>
    public abstract class Drawable : IDisposable
    {
        public abstract void Dispose();
    }

    public enum TransientDrawingMode
    {
        Highlight = 2,
        DirectShortTerm = 3
    }

    public class TransientManager
    {
        private readonly List<Drawable> shown = new List<Drawable>();

        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null || shown.Contains(drawable))
            {
                return false;
            }
            shown.Add(drawable);
            return true;
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => drawable != null && shown.Remove(drawable);
    }
}
