// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): typed values and result buffers
// (extended data, xrecord data, selection filters), with the DXF group codes the code names.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only a handful of group codes are named in this stub, while the host's DxfCode enum names
    /// far more. Any other code has to be written as an int.
    /// </summary>
    public enum DxfCode
    {
        Operator = -4,
        Start = 0,
        Text = 1,
        LayerName = 8,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataXCoordinate = 1010,
        ExtendedData3DPoint = 1010
    }

    internal enum TypeKind { Text, Point, Double, Short, Int, Long, Bool, Id, Handle }

    public struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        /// <summary>The value type a DXF group code carries (DXF group code ranges).</summary>
        internal static TypeKind KindOf(int c)
        {
            if ((c >= 10 && c <= 39) || (c >= 110 && c <= 139) || (c >= 210 && c <= 239) || (c >= 1010 && c <= 1039))
                return TypeKind.Point;
            if ((c >= 40 && c <= 59) || (c >= 140 && c <= 149) || (c >= 460 && c <= 469) || (c >= 1040 && c <= 1059))
                return TypeKind.Double;
            if ((c >= 60 && c <= 79) || (c >= 170 && c <= 179) || (c >= 270 && c <= 289) || (c >= 370 && c <= 389) || (c >= 400 && c <= 409) || c == 1070)
                return TypeKind.Short;
            if ((c >= 90 && c <= 99) || (c >= 420 && c <= 429) || (c >= 440 && c <= 449) || c == 1071)
                return TypeKind.Int;
            if ((c >= 160 && c <= 169) || (c >= 450 && c <= 459))
                return TypeKind.Long;
            if (c >= 290 && c <= 299)
                return TypeKind.Bool;
            if (c == -1 || c == -2 || (c >= 330 && c <= 369) || (c >= 390 && c <= 399))
                return TypeKind.Id;
            if (c == 5 || c == 105 || (c >= 320 && c <= 329) || c == 1005)
                return TypeKind.Handle;
            return TypeKind.Text;
        }

        public bool Equals(TypedValue other) => TypeCode == other.TypeCode && Equals(Value, other.Value);
        public override bool Equals(object obj) => obj is TypedValue tv && Equals(tv);
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public sealed class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer() { }

        public ResultBuffer(params TypedValue[] values)
        {
            _values.AddRange(values);
        }

        public void Add(TypedValue value) => _values.Add(value);
        public TypedValue[] AsArray() => _values.ToArray();
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);
        IEnumerator<TypedValue> IEnumerable<TypedValue>.GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();
        /// <summary>
        /// Dispose does nothing in this stub, whereas the host's ResultBuffer frees the native
        /// buffer it wraps.
        /// </summary>
        public void Dispose() { }
        public override string ToString() => string.Join("", _values);
    }

    public sealed class ResultBufferEnumerator : IEnumerator<TypedValue>
    {
        private readonly List<TypedValue> _values;
        private int _i = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            _values = values;
        }

        public TypedValue Current => _values[_i];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_i < _values.Count;
        public void Reset() => _i = -1;
        public void Dispose() { }
    }
}
