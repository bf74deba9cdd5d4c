// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): point and integer lists (plain list semantics).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public class Point3dCollection : Collection<Point3d> { }

    public class Point3dRefCollection : Collection<Point3d> { }

    public class IntegerCollection : Collection<int> { }

    public class Point2dCollection : Collection<Point2d>
    {
        public new Point2dCollectionEnumerator GetEnumerator() => new Point2dCollectionEnumerator(Items.GetEnumerator());
    }

    public sealed class Point2dCollectionEnumerator : IEnumerator<Point2d>
    {
        private readonly IEnumerator<Point2d> inner;

        internal Point2dCollectionEnumerator(IEnumerator<Point2d> inner)
        {
            this.inner = inner;
        }

        public Point2d Current => inner.Current;
        object IEnumerator.Current => inner.Current;
        public bool MoveNext() => inner.MoveNext();
        public void Reset() => inner.Reset();
        public void Dispose() => inner.Dispose();
    }
}
