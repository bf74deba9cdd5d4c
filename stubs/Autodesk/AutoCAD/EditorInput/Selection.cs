// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): selection sets and selection filters.
// A filter is a list of typed values that all must hold, with -4 "<or"/"or>", "<and"/"and>", "<not"/"not>"
// groups; the codes honoured are 0 (entity type DXF names, see RXClass.DxfName; comma lists and * / ?
// wildcards), 8 (layer name, same patterns) and 1001 (the entity has xdata of that registered application).
// An entry without a value (a default TypedValue) is skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class SelectedObject
    {
        internal SelectedObject(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public sealed class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> _items;

        private SelectionSet(IEnumerable<ObjectId> ids)
        {
            _items = ids.Select(id => new SelectedObject(id)).ToList();
        }

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids ?? new ObjectId[0]);

        public int Count => _items.Count;

        public ObjectId[] GetObjectIds() => _items.Select(o => o.ObjectId).ToArray();

        public IEnumerator<SelectedObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SelectionFilter
    {
        private readonly TypedValue[] _values;

        public SelectionFilter(TypedValue[] value)
        {
            _values = value ?? new TypedValue[0];
        }

        internal bool Matches(Entity entity)
        {
            int i = 0;
            return Group(entity, ref i, "and", null);
        }

        // Evaluates entries from i up to the group's closing operator (or the end); op is "and", "or" or "not".
        private bool Group(Entity entity, ref int i, string op, string close)
        {
            List<bool> results = new List<bool>();
            while (i < _values.Length)
            {
                TypedValue tv = _values[i++];
                if (tv.Value == null)
                    continue;
                if (tv.TypeCode == (int)DxfCode.Operator)
                {
                    string s = tv.Value.ToString().Trim().ToLowerInvariant();
                    if (s == close)
                        break;
                    if (s.StartsWith("<"))
                    {
                        string inner = s.Substring(1);
                        results.Add(Group(entity, ref i, inner, inner + ">"));
                        continue;
                    }
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: filter operator " + s);
                }
                results.Add(Test(entity, tv));
            }
            switch (op)
            {
                case "or":
                    return results.Any(r => r);
                case "not":
                    return !results.All(r => r);
                case "and":
                    return results.All(r => r);
                default:
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput: filter operator <" + op);
            }
        }

        private static bool Test(Entity entity, TypedValue tv)
        {
            switch (tv.TypeCode)
            {
                case (int)DxfCode.Start:
                    return Like(RXObject.GetClass(entity.GetType()).DxfName, tv.Value.ToString());
                case (int)DxfCode.LayerName:
                    return Like(entity.Layer, tv.Value.ToString());
                case (int)DxfCode.ExtendedDataRegAppName:
                    return entity.GetXDataForApplication(tv.Value.ToString()) != null;
                default:
                    throw new NotSupportedException("selection filter group code " + tv.TypeCode + " is not supported by the stand-in");
            }
        }

        private static bool Like(string value, string patterns) =>
            patterns.Split(',').Any(p => Regex.IsMatch(value ?? "", "^" + Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
    }
}
