// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): prompt options, prompt results,
// keywords and the editor's event arguments. The prompts are answered by Editor (see Editor.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// The members here take the default values 0 to 4, while AutoCAD gives each status its own
    /// code (OK is 5100, for example), so a status cast to int or compared as a number differs from
    /// the host.
    /// </summary>
    public enum PromptStatus
    {
        None,
        OK,
        Cancel,
        Error,
        Keyword
    }

    public sealed class Keyword
    {
        internal Keyword(string globalName)
        {
            GlobalName = globalName;
        }

        /// <summary>Keywords are added by one name here (KeywordCollection.Add), which is also the local and display name.</summary>
        public string GlobalName { get; }
        public string LocalName => GlobalName;
        public string DisplayName => GlobalName;

        internal bool Names(string text) => string.Equals(text, GlobalName, StringComparison.OrdinalIgnoreCase);
    }

    public sealed class KeywordCollection : IEnumerable
    {
        private readonly List<Keyword> _keywords = new List<Keyword>();
        private Keyword _default;

        public int Count => _keywords.Count;

        public Keyword this[int index] => _keywords[index];

        public void Add(string globalName) => _keywords.Add(new Keyword(globalName));

        /// <summary>The keyword Enter gives; it must name one of the keywords (global, local or display name).</summary>
        public string Default
        {
            get => _default?.GlobalName ?? "";
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _default = null;
                    return;
                }
                _default = _keywords.FirstOrDefault(k => k.Names(value)) ?? throw new ArgumentException("Value does not fall within the expected range.");
            }
        }

        internal Keyword DefaultKeyword => _default;

        /// <summary>The keyword list as the prompt shows it, "[A/B/C]", followed by " &lt;Default&gt;" unless showNoDefault.</summary>
        public string GetDisplayString(bool showNoDefault)
        {
            if (_keywords.Count == 0)
                return "";
            string s = "[" + string.Join("/", _keywords.Select(k => k.DisplayName)) + "]";
            return showNoDefault || _default == null ? s : s + " <" + _default.DisplayName + ">";
        }

        /// <summary>The keyword the input names: a global, local or display name, or else the start of exactly one local name.</summary>
        internal Keyword Match(string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;
            Keyword k = _keywords.FirstOrDefault(x => x.Names(input));
            if (k != null)
                return k;
            List<Keyword> prefixed = _keywords.Where(x => x.LocalName.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            return prefixed.Count == 1 ? prefixed[0] : null;
        }

        public IEnumerator GetEnumerator() => _keywords.GetEnumerator();
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public bool AppendKeywordsToMessage { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        /// <summary>The prompt text as echoed: the message, the keywords when appended, and a default value.</summary>
        internal virtual string Text(string defaultText)
        {
            string s = Message ?? "";
            if (AppendKeywordsToMessage && Keywords.Count > 0)
                s += " " + Keywords.GetDisplayString(defaultText != null);
            if (defaultText != null)
                s += " <" + defaultText + ">";
            return s;
        }
    }

    public sealed class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message)
        {
            AppendKeywordsToMessage = true;
        }

        public bool AllowNone { get; set; }
    }

    public sealed class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
    }

    public sealed class PromptIntegerOptions : PromptOptions
    {
        private int _default;

        public PromptIntegerOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }

        public int DefaultValue
        {
            get => _default;
            set
            {
                _default = value;
                HasDefault = true;
            }
        }

        internal bool HasDefault { get; private set; }
    }

    public sealed class PromptDoubleOptions : PromptOptions
    {
        private double _default;

        public PromptDoubleOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }

        public double DefaultValue
        {
            get => _default;
            set
            {
                _default = value;
                HasDefault = true;
            }
        }

        internal bool HasDefault { get; private set; }
    }

    public sealed class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
    }

    public sealed class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Tuple<Type, bool>> AllowedClasses = new List<Tuple<Type, bool>>();

        public PromptEntityOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        internal string RejectMessage { get; private set; }

        /// <summary>
        /// AutoCAD throws when AddAllowedClass is called before SetRejectMessage; this stub makes
        /// no such check and accepts allowed classes without a reject message.
        /// </summary>
        public void SetRejectMessage(string message) => RejectMessage = message;

        /// <summary>Allows picking entities of this type (only this exact type when exactMatch, else subclasses too).</summary>
        public void AddAllowedClass(Type type, bool exactMatch) => AllowedClasses.Add(Tuple.Create(type, exactMatch));

        internal bool Allows(Entity entity) =>
            AllowedClasses.Count == 0 || AllowedClasses.Any(c => c.Item2 ? entity.GetType() == c.Item1 : c.Item1.IsInstanceOfType(entity));
    }

    public sealed class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        /// <summary>Raised when a keyword of Keywords is typed at the selection prompt.</summary>
        public event SelectionTextInputEventHandler KeywordInput;

        internal void RaiseKeywordInput(object sender, string input) => KeywordInput?.Invoke(sender, new SelectionTextInputEventArgs(input));
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult ?? "";
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }

        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public sealed class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value, string stringResult) : base(status, stringResult)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public sealed class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value, string stringResult) : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value, string stringResult) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public sealed class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId, string stringResult) : base(status, stringResult)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        /// <summary>The selection; null unless Status is OK.</summary>
        public SelectionSet Value { get; }
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);

    public class SelectionTextInputEventArgs : EventArgs
    {
        internal SelectionTextInputEventArgs(string input)
        {
            Input = input;
        }

        /// <summary>The keyword typed (its global name).</summary>
        public string Input { get; }
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public sealed class InputPointContext
    {
        internal InputPointContext(Point3d computedPoint)
        {
            ComputedPoint = computedPoint;
        }

        public Point3d ComputedPoint { get; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }

        /// <summary>The host shows the text as a tooltip at the cursor; here it is written to standard output.</summary>
        public void AppendToolTipText(string value) => Console.WriteLine("[tooltip] " + value);
    }
}
