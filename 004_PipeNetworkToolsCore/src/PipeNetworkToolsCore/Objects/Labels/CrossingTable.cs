/*
 * Builds and maintains a drawing table that lists pipe crossing labels, one row per label, and
 * stores the table's links as Xrecord data. A table is either drawn new from a style, a label list
 * and an insertion point, or wrapped around an existing table object and later redrawn through
 * UpdateTable. CreateTable and UpdateTable turn each label into a row through CrossingTableRow,
 * optionally sort the rows with the nested RowComparer, and hand them to AcadTable. The implicit
 * Xrecord conversion writes the table handle, style ID and label IDs as text, and the list-based
 * constructor reads the handle and label IDs back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using MELMEVEX_Resources.Interfaces;
using PipeNetworkToolsCore.Classes;
using CysaVia;
using TelleRex.Objects.Labels;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using Environment = System.Environment;
using Exception = System.Exception;
using Point = PipeNetworkToolsCore.Objects.Point;

namespace PipeNetworkToolsCore.Objects.Labels
{
    public class CrossingTable : CollectibleLabelBase, IPipeCrossingTable
    {
        #region "Fields"

        /// <summary>
        /// Holds the point passed to the drawing constructor; once the table has an ID, the
        /// property getter overwrites it with the table's actual position.
        /// </summary>
        private IPoint _insertionPoint;
        #endregion
        #region "Properties"
        public override string Name => ID.ToString();

        public ITableStyle TableStyle { get; set; }

        public IList<IPipeCrossingLabel> CrossingLabels { get; set; }

        public IPoint InsertionPoint
        {
            get
            {
                // With an ID above zero the position is read from the drawn table in a transaction
                // that is aborted, so reading never changes the drawing; otherwise the cached
                // point is returned unchanged.
                if (ID > 0)
                {
                    AutoCAD.UsingOpenCloseTransactionAbort(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is Table table)
                        {
                            _insertionPoint = new Point(table.Position);
                        }
                    });
                }

                return _insertionPoint;
            }
        }
        #endregion
        #region "Constructors"
        public CrossingTable()
        {
            CrossingLabels = new List<IPipeCrossingLabel>();
        }

        /// <summary>
        /// The style and labels must be set before CreateTable runs, because it reads
        /// TableStyle.Columns and iterates CrossingLabels straight away.
        /// </summary>
        public CrossingTable(ITableStyle tableStyle, IList<IPipeCrossingLabel> crossings, IPoint insertionPoint)
        {
            TableStyle = tableStyle;
            CrossingLabels = crossings;
            _insertionPoint = insertionPoint;

            CreateTable();
        }

        /// <summary>
        /// Wraps an already drawn table without drawing anything; the insertion point is then read
        /// from the table itself.
        /// </summary>
        public CrossingTable(ObjectId tableId, ITableStyle tableStyle, IList<IPipeCrossingLabel> crossings)
            : base(tableId)
        {
            TableStyle = tableStyle;
            CrossingLabels = crossings;
        }

        /// <summary>
        /// Create a new instance of the <see cref="CrossingTable"/> class.
        /// </summary>
        /// <param name="xdata">The TypedValue containing the crossing table Xdata from the AutoCAD drawing.</param>
        public CrossingTable(ResultBuffer xdata)
        {
        }

        /// <summary>
        /// Create a crossing table from its Xrecord data: "ID" holds the table's handle and
        /// "Crossings" the IDs of its crossing labels, as the Xrecord operator writes them.
        /// </summary>
        public CrossingTable(List<KeyValuePair<string, object>> data)
            : base(TableIdFromData(data))
        {
            // Starts with an empty list so that a missing or empty "Crossings" entry yields a
            // table with no labels rather than a null list.
            CrossingLabels = new List<IPipeCrossingLabel>();
            string crossings = data.FirstOrDefault(d => d.Key == "Crossings").Value?.ToString() ?? "";
            // The stored text looks like "[12,15]"; trimming the brackets and splitting on commas
            // gives "12" and "15", and empty pieces from "[]" are dropped.
            foreach (string id in crossings.Trim('[', ']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each ID is searched in the labels of every PipeCrossing in the shared crossings
                // collection; IDs with no matching label are skipped.
                var label = CysaVia.CysaVia.CrossingsCollection.OfType<PipeCrossing>().SelectMany(c => c.CrossingLabels).FirstOrDefault(l => l.ID.ToString() == id);
                if (label != null)
                    CrossingLabels.Add(label);
            }
        }

        private static ObjectId TableIdFromData(List<KeyValuePair<string, object>> data)
        {
            object handle = data.FirstOrDefault(d => d.Key == "ID").Value;
            // Without an "ID" entry the table gets a null ObjectId; otherwise the value is parsed
            // as a decimal long and resolved to a handle in the active database.
            return handle == null ? ObjectId.Null : AutoCAD.Active.Database.GetObjectId(false, new Handle(long.Parse(handle.ToString())), 0);
        }

        #endregion
        #region "Methods"

        protected override void PopulatePropertiesExpressions()
        {
            // Reuses the pipe crossing label property list as the table's available properties.
            Properties = LabelStylePropertyLists.PipeCrossingLabelProperties;

            if (Expressions == null)
            {
                Expressions = new List<IExpression>();
            }

            // Entries already in Expressions are kept, and every expression from the shared
            // collection is appended after them.
            foreach (IExpression expression in CysaVia.CysaVia.ExpressionsCollection)
            {
                Expressions.Add(expression);
            }
        }

        public void ConvertTableToStyle()
        {
        }

        /// <summary>
        /// Returns whether AcadTable reports the table as drawn, and records the new table's
        /// ObjectId even when drawing fails.
        /// </summary>
        public bool CreateTable()
        {
            var data = new List<string[]>();
            foreach (var label in CrossingLabels)
            {
                var rowData = new string[TableStyle.Columns.Count];

                // The preallocated array is replaced by the row's own Output, so the row width
                // comes from CrossingTableRow.
                var tableRow = new CrossingTableRow(label, TableStyle.Columns);
                rowData = tableRow.Output;
                data.Add(rowData);
            }

            var sortColumnNumber = TableStyle.SortDataByColumnNumber;

            // A sort column of 0 means no sorting, and a negative number sorts descending. Column
            // numbers are one-based, so the comparer indexes with the absolute value minus one.
            if (sortColumnNumber != 0)
            {
                data.Sort(new RowComparer(sortColumnNumber));
            }

            // InsertionPoint is read through the property, so if this object already has an ID the
            // existing table's position is used.
            var acadTable = new AcadTable(InsertionPoint, data, TableStyle, false);
            var success = acadTable.IsDrawn;
            ObjectId = acadTable.ObjectId;
            return success;
        }


        /// <summary>
        /// Rebuilds every row from the current labels and rewrites the table identified by
        /// ObjectId, which must already point at a drawn table.
        /// </summary>
        public bool UpdateTable()
        {
            var data = new List<string[]>();

            foreach (var label in CrossingLabels)
            {
                var rowData = new string[TableStyle.Columns.Count];

                var tableRow = new CrossingTableRow(label, TableStyle.Columns);
                rowData = tableRow.Output;
                data.Add(rowData);
            }

            // Any exception thrown while sorting is discarded and the update goes ahead with the
            // rows as they stand.
            try
            {
                var sortColumnNumber = TableStyle.SortDataByColumnNumber;
                if (sortColumnNumber != 0)
                {
                    data.Sort(new RowComparer(sortColumnNumber));
                }
            }

            catch (Exception)
            {
                ;
            }

            var table = new AcadTable(ObjectId);
            var success = ((IAcadTable)table).UpdateTable(data, TableStyle);

            return success;
        }


        /// <summary>
        /// Relies on the implicit conversion below, so it returns null when Handle is 0.
        /// </summary>
        public override object ToXRecord(object parentDictionary = null)
        {
            return (Xrecord)this;
        }
        /// <summary>
        /// The column number passed in is one-based and signed: its sign picks the direction and
        /// its absolute value the column.
        /// </summary>
        private class RowComparer : IComparer<string[]>
        {
            private int ColumnToSort;
            private bool Ascending;

            public RowComparer(int columnToSortBy)
            {
                // For example, -3 sorts by index 2 descending and 3 sorts by index 2 ascending.
                ColumnToSort = Math.Abs(columnToSortBy) - 1;
                Ascending = columnToSortBy >= 0;
            }

            public int Compare(string[] x, string[] y)
            {
                // A culture-aware, case-sensitive comparer, used only when either cell is not a
                // number.
                var strComparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, false);

                // Both cells must parse as doubles for a numeric comparison, so "9" sorts before
                // "10", whereas a string comparison would put "10" first.
                var isXNumeric = double.TryParse(x[ColumnToSort], out double xDouble);
                var isYNumeric = double.TryParse(y[ColumnToSort], out double yDouble);

                var retVal = 0;
                if (isXNumeric && isYNumeric)
                {
                    if (xDouble < yDouble)
                    {
                        retVal = -1;
                    }

                    if (xDouble == yDouble)
                    {
                        retVal = 0;
                    }

                    if (xDouble > yDouble)
                    {
                        retVal = 1;
                    }
                }
                else
                {
                    // Mixed cells such as "A" against "5" fall back to a string comparison of the
                    // raw text.
                    retVal = strComparer.Compare(x[ColumnToSort], y[ColumnToSort]);
                }

                // A descending sort negates the result, so a numeric 1 for 10 against 9 becomes
                // -1.
                return Ascending ? retVal : retVal * -1;
            }
        }

        /// <summary>
        /// Convert to XRecord.
        /// </summary>
        /// <param name="table">The <see cref="IPipeCrossingTable"/> to convert</param>
        /// <returns>An Xrecord</returns>
        public static implicit operator Xrecord(CrossingTable table)
        {
            Xrecord retVal = new Xrecord();

            // A table without a handle converts to null instead of an empty Xrecord.
            if (table.Handle == 0)
            {
                return null;
            }
            else
            {
                ResultBuffer rb = new ResultBuffer();
                // Every value goes into a 1000 (string) TypedValue as "key=value" text.
                rb.Add(new TypedValue(1000, "ID=" + table.Handle));
                rb.Add(new TypedValue(1000, "TableStyleID=" + table.TableStyle.ID));

                // Label IDs are joined with commas inside brackets, for example
                // "Crossings=[12,15]", which is the form the list-based constructor splits apart.
                string crossings = "Crossings=[";
                foreach (var crossing in table.CrossingLabels)
                {
                    crossings += crossing.ID + ",";
                }

                // Removes the trailing comma; with no labels no comma was added, so the result is
                // "Crossings=[]".
                if (crossings.EndsWith(","))
                    crossings = crossings.Remove(crossings.LastIndexOf(","));
                crossings += "]";
                rb.Add(new TypedValue(1000, crossings));

                retVal.Data = rb;
            }

            return retVal;
        }
        #endregion
    }
}
