// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): base classes of the geometry entities.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Entity2d : IDisposable
    {
        public void Dispose() { }
    }

    public abstract class Entity3d : IDisposable
    {
        public void Dispose() { }
    }
}
