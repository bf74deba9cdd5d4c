// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): the document's editor. Messages go to
// standard output. Prompts are answered from Editor.ScriptAnswers, a queue of answer lines that the host
// runner (stubs/AcadHost) or a test fills; each prompt echoes its text and the answer it takes.
//
// Answer syntax (one line per answer, surrounding blanks ignored):
//   keyword            a keyword of the prompt: its global, local or display name, or the start of exactly
//                      one keyword (case ignored); gives PromptStatus.Keyword (OK at GetKeywords)
//   12.5  /  -3        a number (invariant culture) for GetDouble / GetInteger
//   10,20  /  10,20,3  a point x,y[,z] for GetPoint
//   h:1A  /  h:1A@10,20[,z]   an entity pick by handle (hex) for GetEntity, optionally with the pick point
//                      (PointMonitor handlers see it; without one the centre of the entity's extents)
//   h:1A h:2B h:3C     a selection: one or more picks on one line, for GetSelection; a keyword of the
//                      selection options raises KeywordInput instead
//   any text           for GetString
//   (empty line)       Enter: the default value or default keyword, else PromptStatus.None where the
//                      prompt allows none (AllowNone), else the prompt asks again; at GetSelection,
//                      Enter with nothing selected gives PromptStatus.Error
//   *Cancel*           Escape: PromptStatus.Cancel
// An answer the prompt cannot take prints the host's complaint and the prompt asks again with the next
// answer. When the queue is empty a prompt answers *Cancel*.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        private ObjectId[] _implied = new ObjectId[0];
        private ViewTableRecord _view;

        internal Editor(Document document)
        {
            Document = document;
        }

        /// <summary>The answers the prompts take, in order (syntax: top of this file). Shared by all editors.</summary>
        public static Queue<string> ScriptAnswers { get; } = new Queue<string>();

        public Document Document { get; }

        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        /// <summary>Raised with the point of each pick or point answer (the host raises it as the cursor moves).</summary>
        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message, params object[] parameter) =>
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));

        #region Prompts

        // Echoes the prompt and takes the next answer: null for cancel (also when the queue is empty).
        private static string Next(string prompt)
        {
            Console.Write(prompt.EndsWith(" ") || prompt.Length == 0 ? prompt : prompt + " ");
            if (ScriptAnswers.Count == 0)
            {
                Console.WriteLine("*Cancel*");
                return null;
            }
            string answer = (ScriptAnswers.Dequeue() ?? "").Trim();
            Console.WriteLine(answer);
            return answer == "*Cancel*" ? null : answer;
        }

        private static void Complain(string text) => Console.WriteLine(text);

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string a = Next(options.Text(null));
                if (a == null)
                    return new PromptResult(PromptStatus.Cancel, null);
                if (a.Length == 0)
                {
                    if (options.Keywords.DefaultKeyword != null)
                        return new PromptResult(PromptStatus.OK, options.Keywords.DefaultKeyword.GlobalName);
                    if (options.AllowNone)
                        return new PromptResult(PromptStatus.None, null);
                    continue;
                }
                Keyword k = options.Keywords.Match(a);
                if (k != null)
                    return new PromptResult(PromptStatus.OK, k.GlobalName);
                Complain("Invalid option keyword.");
            }
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string a = Next(options.Text(null));
            if (a == null)
                return new PromptResult(PromptStatus.Cancel, null);
            Keyword k = options.Keywords.Match(a);
            return k != null ? new PromptResult(PromptStatus.Keyword, k.GlobalName) : new PromptResult(PromptStatus.OK, a);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string a = Next(options.Text(options.HasDefault ? options.DefaultValue.ToString(CultureInfo.InvariantCulture) : null));
                if (a == null)
                    return new PromptIntegerResult(PromptStatus.Cancel, 0, null);
                if (a.Length == 0)
                {
                    if (options.HasDefault)
                        return new PromptIntegerResult(PromptStatus.OK, options.DefaultValue, null);
                    if (options.AllowNone)
                        return new PromptIntegerResult(PromptStatus.None, 0, null);
                    continue;
                }
                if (int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                    return new PromptIntegerResult(PromptStatus.OK, v, null);
                Keyword k = options.Keywords.Match(a);
                if (k != null)
                    return new PromptIntegerResult(PromptStatus.Keyword, 0, k.GlobalName);
                Complain("Requires an integer value or option keyword.");
            }
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string a = Next(options.Text(options.HasDefault ? options.DefaultValue.ToString(CultureInfo.InvariantCulture) : null));
                if (a == null)
                    return new PromptDoubleResult(PromptStatus.Cancel, 0, null);
                if (a.Length == 0)
                {
                    if (options.HasDefault)
                        return new PromptDoubleResult(PromptStatus.OK, options.DefaultValue, null);
                    if (options.AllowNone)
                        return new PromptDoubleResult(PromptStatus.None, 0, null);
                    continue;
                }
                if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                    return new PromptDoubleResult(PromptStatus.OK, v, null);
                Keyword k = options.Keywords.Match(a);
                if (k != null)
                    return new PromptDoubleResult(PromptStatus.Keyword, 0, k.GlobalName);
                Complain("Requires numeric value or option keyword.");
            }
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string a = Next(options.Text(null));
                if (a == null)
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin, null);
                if (a.Length == 0)
                {
                    if (options.AllowNone)
                        return new PromptPointResult(PromptStatus.None, Point3d.Origin, null);
                    continue;
                }
                if (TryParsePoint(a, out Point3d p))
                {
                    RaisePointMonitor(p);
                    return new PromptPointResult(PromptStatus.OK, p, null);
                }
                Keyword k = options.Keywords.Match(a);
                if (k != null)
                    return new PromptPointResult(PromptStatus.Keyword, Point3d.Origin, k.GlobalName);
                Complain("Point or option keyword required.");
            }
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string a = Next(options.Text(null));
                if (a == null)
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, null);
                if (a.Length == 0)
                {
                    if (options.AllowNone)
                        return new PromptEntityResult(PromptStatus.None, ObjectId.Null, null);
                    continue;
                }
                if (!IsPick(a))
                {
                    Keyword k = options.Keywords.Match(a);
                    if (k != null)
                        return new PromptEntityResult(PromptStatus.Keyword, ObjectId.Null, k.GlobalName);
                    Complain("*Invalid selection*");
                    continue;
                }
                Entity ent = Pick(a, out Point3d pickPoint);
                if (ent == null)
                {
                    Complain("*Invalid selection*");
                    continue;
                }
                if (!options.Allows(ent))
                {
                    Complain(options.RejectMessage ?? "*Invalid selection*");
                    continue;
                }
                if (!options.AllowObjectOnLockedLayer && ent.IsOnLockedLayer())
                {
                    Complain("Entity is on a locked layer.");
                    continue;
                }
                RaisePointMonitor(pickPoint);
                return new PromptEntityResult(PromptStatus.OK, ent.ObjectId, null);
            }
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            while (true)
            {
                string a = Next(options.MessageForAdding ?? "Select objects:");
                if (a == null)
                    return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (a.Length == 0)
                    return new PromptSelectionResult(PromptStatus.Error, null);
                string[] tokens = a.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (!tokens.All(IsPick))
                {
                    Keyword k = options.Keywords.Match(a);
                    if (k != null)
                        options.RaiseKeywordInput(this, k.GlobalName);
                    else
                        Complain("*Invalid selection*");
                    continue;
                }
                List<ObjectId> ids = new List<ObjectId>();
                int found = 0;
                foreach (string t in tokens)
                {
                    Entity ent = Pick(t, out Point3d _);
                    if (ent == null)
                        continue;
                    found++;
                    if ((filter != null && !filter.Matches(ent)) || (options.RejectObjectsOnLockedLayers && ent.IsOnLockedLayer()))
                        continue;
                    if (options.AllowDuplicates || !ids.Contains(ent.ObjectId))
                        ids.Add(ent.ObjectId);
                }
                Complain(found + " found" + (found > ids.Count ? ", " + (found - ids.Count) + " not taken" : ""));
                return ids.Count == 0
                    ? new PromptSelectionResult(PromptStatus.Error, null)
                    : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids.ToArray()));
            }
        }

        #endregion

        #region Selection without prompting

        /// <summary>All entities of the drawing's layouts (model and paper space) that pass the filter.</summary>
        public PromptSelectionResult SelectAll() => SelectAll(null);

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            ObjectId[] ids = LayoutEntities().Where(e => filter == null || filter.Matches(e)).Select(e => e.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
        }

        /// <summary>The pickfirst selection: the objects selected before the command (SetImpliedSelection).</summary>
        public PromptSelectionResult SelectImplied()
        {
            ObjectId[] ids = _implied.Where(id => !id.IsErased).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) => _implied = selectedObjects ?? new ObjectId[0];

        /// <summary>The entity last added to the drawing's layouts.</summary>
        public PromptSelectionResult SelectLast()
        {
            Entity last = LayoutEntities().OrderBy(e => e.Handle.Value).LastOrDefault();
            return last == null ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(new[] { last.ObjectId }));
        }

        private IEnumerable<Entity> LayoutEntities()
        {
            Database db = Document.Database;
            foreach (ObjectId spaceId in new[] { db.ModelSpaceId, db.PaperSpaceId })
                if (spaceId.Target is BlockTableRecord space)
                    foreach (ObjectId id in space)
                        if (id.Target is Entity e && !e.IsErased)
                            yield return e;
        }

        #endregion

        #region View

        public void Regen() { }

        public ViewTableRecord GetCurrentView()
        {
            if (_view == null)
                _view = ExtentsView();
            return new ViewTableRecord { CenterPoint = _view.CenterPoint, Height = _view.Height, Width = _view.Width };
        }

        public void SetCurrentView(ViewTableRecord value) =>
            _view = new ViewTableRecord { CenterPoint = value.CenterPoint, Height = value.Height, Width = value.Width };

        // The first view of a drawing shows the extents of its entities (100 x 100 around the origin when it has none).
        private ViewTableRecord ExtentsView()
        {
            Extents3d? all = null;
            foreach (Entity e in LayoutEntities())
            {
                Extents3d? b = e.Bounds;
                if (b == null)
                    continue;
                if (all == null)
                    all = b;
                else
                {
                    Extents3d x = all.Value;
                    x.AddExtents(b.Value);
                    all = x;
                }
            }
            if (all == null)
                return new ViewTableRecord { CenterPoint = Point2d.Origin, Height = 100, Width = 100 };
            Point3d min = all.Value.MinPoint, max = all.Value.MaxPoint;
            return new ViewTableRecord
            {
                CenterPoint = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2),
                Height = Math.Max(max.Y - min.Y, 1e-6),
                Width = Math.Max(max.X - min.X, 1e-6)
            };
        }

        #endregion

        /// <summary>Runs a host command. The host's own commands (Civil 3D and AutoCAD commands) cannot run here.</summary>
        public void Command(params object[] parameter) =>
            throw new NotSupportedException("host command " + (parameter != null && parameter.Length > 0 ? parameter[0] : "") + " cannot run in the stand-in");

        #region Answer parsing

        private static bool IsPick(string token) => token.StartsWith("h:", StringComparison.OrdinalIgnoreCase);

        // The entity a pick "h:<hex>[@x,y[,z]]" names in this document (null if none or erased), and its pick point.
        private Entity Pick(string token, out Point3d pickPoint)
        {
            pickPoint = Point3d.Origin;
            string body = token.Substring(2);
            int at = body.IndexOf('@');
            string hex = at < 0 ? body : body.Substring(0, at);
            if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) ||
                !Document.Database.TryGetObjectId(new Handle(h), out ObjectId id) || !(id.Target is Entity ent) || ent.IsErased)
                return null;
            if (at >= 0)
            {
                if (!TryParsePoint(body.Substring(at + 1), out pickPoint))
                    return null;
            }
            else
            {
                Extents3d? b = ent.Bounds;
                if (b != null)
                    pickPoint = b.Value.MinPoint + (b.Value.MaxPoint - b.Value.MinPoint) / 2;
            }
            return ent;
        }

        private static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            double[] v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        private void RaisePointMonitor(Point3d point) => PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(point)));

        #endregion
    }
}
