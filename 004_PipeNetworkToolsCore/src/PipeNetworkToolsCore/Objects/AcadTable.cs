/*
 * Wraps an AutoCAD table entity bound to an ObjectId, reading and writing its position, cell text,
 * style and size through short transactions opened with Classes.AutoCAD.UsingTransactionCommit on
 * the active database. Most getters open the table for read in their own transaction and return a
 * default (NaN point, empty string or zero) when no id is bound or the object is not a table. The
 * constructors either create a new table through Classes.AutoCAD.CreateTable or attach to an
 * existing id. The Content setter and UpdateTable resize the table, write its cells and widen
 * columns by measuring each string with a hidden temporary MText, which is appended, used and
 * erased within the same transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;


namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// AutoCAD Table Object
    /// </summary>
    public class AcadTable : DBObject, IAcadTable
    {
        #region Properties
        /// <inheritdoc/>
        public bool IsDrawn => ObjectId != ObjectId.Null && (!ObjectId.IsNull && !ObjectId.IsErased);
        /// <summary>
        /// Handle of the table
        /// </summary>
        public long Handle
        {
            get
            {
                // Returns 0 when no id is bound, otherwise the numeric value of the table's
                // database handle.
                if (ObjectId != ObjectId.Null) { return ObjectId.Handle.Value; }
                else { return 0; }
            }
        }
        /// <inheritdoc/>
        public IPoint Location
        {
            get
            {
                // NaN coordinates are returned when no id is bound or the object is not a table,
                // so a real table at the origin can be told apart from a missing one.
                var retVal = new Point(double.NaN, double.NaN, double.NaN) as IPoint;
                if(ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = new Point(table.Position.X, table.Position.Y, table.Position.Z);
                        }
                    });
                }
                return retVal;
            }
            set
            {
                // A null value or an unbound id makes the setter do nothing.
                if (value != null && ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            // The table is opened for read and upgraded only for the position
                            // write, then downgraded again. The incoming IPoint is cast to the
                            // concrete Point to obtain its Point3d.
                            table.UpgradeOpen();
                            var point = value as Point;
                            table.Position = point.AsPoint3d;
                            table.DowngradeOpen();
                        }
                    });
                }
            }
        }
        /// <inheritdoc/>
        public List<string[]> Content
        {
            get
            {
                // Rows form the outer loop and columns the inner loop, so every array has
                // table.Columns.Count entries: a 3-row, 2-column table yields 3 arrays of length
                // 2.
                var retVal = new List<string[]>();
                Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                    {
                        if (table != null)
                        {
                            for (int row = 0; row < table.Rows.Count; row++)
                            {
                                string[] columns = new string[table.Columns.Count];
                                for (int col = 0; col < table.Columns.Count; col++)
                                {
                                    columns[col] = table.Cells[row, col].TextString;
                                }
                                retVal.Add(columns);
                            }
                        }
                    }
                });
                return retVal;
            }
            set
            {
                // Nothing is written unless an id is bound.
                if (ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        // Model space is fetched for write so that the measuring MText can be
                        // appended to it.
                        var modelSpace = Classes.AutoCAD.ModelSpace(null, OpenMode.ForWrite);
                        if (tr.GetObject(ObjectId, OpenMode.ForWrite) is AcDb.Table table)
                        {
                            // In this first pass colCount counts the lines, i.e. the rows, and
                            // highestColumn tracks the longest line. Lines of length 2, 4 and 3
                            // give colCount 3 and highestColumn 4.
                            var highestColumn = 0;
                            var colCount = 0;
                            foreach (var line in value)
                            {
                                if (line.Length > highestColumn)
                                {
                                    highestColumn = line.Length;
                                }
                                colCount++;
                            }
                            // The table's own style is read so that each written cell can take the
                            // style's data-row text style.
                            var tableStyle = Classes.AutoCAD.GetDBObject(table.TableStyle, OpenMode.ForRead) as TableStyle;
                            // SetSize takes rows and then columns, so the example above gives 3
                            // rows by 4 columns. Cells past the end of a shorter line are left
                            // unwritten.
                            table.SetSize(colCount, highestColumn);
                            // Set up Test MText to hold contents and set various properties
                            var m = new AcDb.MText();
                            // The MText serves only as a hidden probe. Assigning a cell string to
                            // its Contents makes ActualWidth report the rendered width of that
                            // string.
                            m.SetDatabaseDefaults();
                            m.Location = Point3d.Origin;
                            m.Contents = "";
                            m.Visible = false;
                            // The probe is appended and registered with the transaction while
                            // measuring takes place, and it is erased again before the transaction
                            // commits.
                            modelSpace.AppendEntity(m);
                            tr.AddNewlyCreatedDBObject(m, true);
                            //Reset Colunt Count for inserting values
                            var rowCount = 0;
                            foreach (var line in value)
                            {
                                for (int x = 0; x < line.Length; x++)
                                {
                                    table.Cells[rowCount, x].TextString = line[x].ToString();
                                    // Get the size of text to autofit the text
                                    m.Contents = line[x];
                                    // Columns only ever grow here. Text 10 units wide in an 8-unit
                                    // column sets the width to 12 (10 × 1.2), while a 15-unit
                                    // column is left as it is. Strings that measure zero width are
                                    // skipped.
                                    if (m.ActualWidth > 0 && table.Columns[x].Width < m.ActualWidth)
                                    {
                                        table.Columns[x].Width = m.ActualWidth * 1.2;
                                    }
                                    // The probe is cleared so the next cell is measured on its own
                                    // text.
                                    m.Contents = "";
                                    //Set text style name
                                    table.Cells[rowCount, x].TextStyleId = tableStyle.TextStyle(RowType.DataRow);
                                }
                                rowCount++;
                            }
                            // Erasing the probe keeps it from staying in the drawing once the
                            // transaction commits.
                            m.Erase();
                            // The layout is regenerated after the size and column widths have
                            // changed, so the new dimensions take effect.
                            table.GenerateLayout();
                        }
                    });
                }
            }
        }
        /// <inheritdoc/>
        public string StyleName
        {
            get
            {
                // Returns an empty string when no id is bound.
                var retVal = "";
                if (ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr => 
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = table.TableStyleName;
                        }
                    });
                }
                return retVal;
            }
        }
        /// <inheritdoc/>
        public long StyleHandle
        {
            get
            {
                // Returns the handle value of the table style the table references, or 0 when no
                // id is bound.
                long retVal = 0;
                if (ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = table.TableStyle.Handle.Value;
                        }
                    });
                }
                return retVal;
            }
            // The setter discards the value.
            set { return; }
        }
        /// <inheritdoc/>
        public double Width
        {
            get
            {
                // Returns the table's overall width, or 0 when unbound. The setter below has no
                // effect.
                var retVal = 0d;
                if(ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr => 
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = table.Width;
                        }
                    });
                }
                return retVal;
            }
            set
            {
                return;
            }
        }
        /// <inheritdoc/>
        public double Height
        {
            get
            {
                // Returns the table's overall height, or 0 when unbound. The setter below has no
                // effect.
                var retVal = 0d;
                if (ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = table.Height;
                        }
                    });
                }
                return retVal;
            }
            set
            {
                return;
            }
        }
        /// <inheritdoc/>
        public double Rotation
        {
            get
            {
                // Returns the table's rotation, or 0 when unbound. The setter below has no effect.
                var retVal = 0d;
                if (ObjectId != ObjectId.Null)
                {
                    Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(ObjectId, OpenMode.ForRead) is AcDb.Table table)
                        {
                            retVal = table.Rotation;
                        }
                    });
                }
                return retVal;
            }
            set
            {
                return;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new table
        /// </summary>
        /// <param name="insertionPoint">Insertion point of the table</param>
        /// <param name="content">Content that is meant to go into the table as a List&lt;string[]&gt;</param>
        /// <param name="styleName">Name of the table Style</param>
        /// <param name="layerName">Layer Name</param>
        /// <param name="textHeight">Default Height of the text</param>
        /// <param name="useCurrentSpace">Defaults to ModelSpace if false, else it uses current space</param>
        public AcadTable(IPoint insertionPoint, List<string[]> content, string styleName = "Standard", string layerName = "0", double textHeight = 0, bool useCurrentSpace = false)
        {
            // The insertion point is cast to the concrete Point. A null or empty style name falls
            // back to "Standard". The table goes into CurrentPaperSpace when useCurrentSpace is
            // true and into model space otherwise.
            var point = insertionPoint as Point;
            if(string.IsNullOrEmpty(styleName)) { styleName = "Standard"; }
            // The style name is resolved to an id through Styles.TableStyleId, and the id of the
            // created table becomes this object's ObjectId.
            ObjectId = Classes.AutoCAD.CreateTable(point.AsPoint3d, content, Classes.AutoCAD.Styles.TableStyleId(styleName), 
                layerName, textHeight, useCurrentSpace ? Classes.AutoCAD.CurrentPaperSpace() : Classes.AutoCAD.ModelSpace());
        }
        /// <summary>
        /// Creates a new table
        /// </summary>
        /// <param name="insertionPoint">Insertion point of the table</param>
        /// <param name="content">Content that is meant to go into the table as a List&lt;string[]&gt;</param>
        /// <param name="tableStyle">The table style to Utilize</param>
        /// <param name="useCurrentSpace">Defaults to ModelSpace if false, else it uses current space</param>
        public AcadTable(IPoint insertionPoint, List<string[]> content, ITableStyle tableStyle, bool useCurrentSpace = false)
        {
            // Same creation path as above, except that the ITableStyle is passed straight to
            // CreateTable instead of being resolved by name.
            var point = insertionPoint as Point;
            ObjectId = Classes.AutoCAD.CreateTable(point.AsPoint3d, content, tableStyle,
                useCurrentSpace ? Classes.AutoCAD.CurrentPaperSpace() : Classes.AutoCAD.ModelSpace());
        }
        /// <summary>
        /// Constructor based on table ObjectId
        /// </summary>
        /// <param name="tableId">ObjectId of the table</param>
        public AcadTable(ObjectId tableId) : base(tableId)
        {
            // Binds to an existing table without creating one. The id is also passed to the base
            // constructor.
            ObjectId = tableId;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates the table content locally
        /// </summary>
        /// <param name="content">Content to add to the table in a string[]</param>
        /// <param name="tableStyle">The table Style</param>
        /// <returns>true if successful, false if not</returns>
        public bool UpdateTable(List<string[]> content, ITableStyle tableStyle)
        {
            // The method returns true once the table has been opened and the body has run to the
            // end. Exceptions thrown while writing the title, headers or data are caught and
            // printed, so a partial write still returns true.
            var retVal = false;
            if(ObjectId != ObjectId.Null)
            {
                Classes.AutoCAD.UsingTransactionCommit(Classes.AutoCAD.Active.Database, tr =>
                {
                    if (tr.GetObject(ObjectId, OpenMode.ForWrite) is AcDb.Table table)
                    {
                        if (table != null)
                        {
                            // Row 0 holds the title, row 1 the column headers and rows 2 onward
                            // the data, so 5 content lines give 7 rows. The column count comes
                            // from the style's column list, not from the content.
                            var columnCount = tableStyle.Columns.Count;
                            var rowCount = content.Count + 2;

                            // The table style is looked up by name and assigned only if it is
                            // found. Otherwise the table keeps its current style.
                            var id = Classes.AutoCAD.Styles.TableStyleId(tableStyle.AcadTableStyleName);
                            if(id != ObjectId.Null)
                            {
                                table.TableStyle = id;
                            }

                            // The style that is read is the looked-up one when it was found, and
                            // otherwise the style the table already references.
                            TableStyle style = null;
                            // Get the table style
                            if (!id.IsNull)
                            {
                                style = id.GetObject(OpenMode.ForRead) as TableStyle;
                            }
                            else
                            {
                                style = tr.GetObject(table.TableStyle, OpenMode.ForRead) as TableStyle;
                            }
                            // Set up Test MText to hold contents and set various properties
                            var m = new AcDb.MText();
                            m.SetDatabaseDefaults();
                            m.Location = Point3d.Origin;
                            m.Contents = "";
                            // The probe's text height is taken from the style's "Data" cell style,
                            // so measured widths match the data text.
                            m.TextHeight = style.TextHeight("Data");
                            m.Visible = false;
                            // Add test mtext to current space
                            var blockRecord = tr.GetObject(Classes.AutoCAD.Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                            blockRecord.AppendEntity(m);
                            tr.AddNewlyCreatedDBObject(m, true);

                            // Existing cell contents are cleared before the table is resized and
                            // rewritten.
                            table.Cells.DeleteContent();

                            // Set Size of table
                            table.SetSize(rowCount, columnCount);

                            // Write Table Header
                            try
                            {
                                // A failure in the title row is printed to the console and the
                                // remaining steps still run.
                                table.Cells[0, 0].TextString = tableStyle.TableHeader;
                                table.Rows[0].Style = "Title";
                            }
                            catch (Exception tex) 
                            {
                                Console.WriteLine(tex.Message);
                            }
                            // Write column headers
                            try
                            {
                                // Update header row style
                                try { table.Rows[1].Style = "Header"; } catch (Exception twx) { Console.WriteLine(twx.Message); }
                                // A header sets its column to 1.2 times the header text width only
                                // when the style column has no preset width (0). Because this
                                // check uses != rather than <, it can also narrow a column; a
                                // header 5 units wide gives a width of 6.
                                for (int x = 0; x < columnCount; x++)
                                {
                                    // Write column header
                                    table.Cells[1, x].TextString = tableStyle.Columns[x].HeaderText;
                                    // Get the size of text to autofit the text
                                    m.Contents = tableStyle.Columns[x].HeaderText;
                                    m.Height = style.TextHeight("Header");
                                    //Column width preset
                                    if (tableStyle.Columns[x].ColumnWidth == 0)
                                    {
                                        if (table.Columns[x].Width != m.ActualWidth * 1.2) { table.Columns[x].Width = m.ActualWidth * 1.2; }
                                    }
                                }
                            }
                            catch (Exception thx)
                            {
                                Console.WriteLine(thx.Message);
                            }
                            // Table row x takes its values from content[x - 2]. An exception at
                            // any cell jumps to the catch below, so the remaining cells and rows
                            // are left unwritten.
                            try
                            {
                                // Insert Table Content
                                for (int x = 2; x < rowCount; x++)
                                {
                                    // A failure to apply the "Data" row style is ignored.
                                    try
                                    { table.Rows[x].Style = "Data"; }
                                    catch (Exception) { }
                                    for (int y = 0; y < columnCount; y++)
                                    {
                                        // Unlock Cell Locking before writing text to preserve formatting
                                        table.Cells[x, y].State = CellStates.Undefined;
                                        table.Cells[x, y].TextString = content[x - 2][y].ToString();
                                        // Get the size of text to autofit the text
                                        m.Contents = content[x - 2][y];
                                        //Columnwidth preset
                                        if (tableStyle.Columns[y].ColumnWidth == 0)
                                        {
                                            // In the data rows, columns without a preset width
                                            // only grow, to 1.2 times the widest measured text.
                                            if (m.ActualWidth > 0 && table.Columns[y].Width < (m.ActualWidth * 1.2)) { table.Columns[y].Width = m.ActualWidth * 1.2; }
                                        }
                                        m.Contents = "";
                                        //Set text style name
                                        if (!id.IsNull)
                                        {
                                            // The data-row text style is applied only when the
                                            // named style was found.
                                            table.Cells[x, y].TextStyleId = style.TextStyle(Autodesk.AutoCAD.DatabaseServices.RowType.DataRow);
                                        }
                                        // reapply cell locking
                                        table.Cells[x, y].State = CellStates.Locked;
                                    }
                                }
                            }
                            catch (Exception tsx)
                            {
                                Console.WriteLine(tsx.Message);
                            }

                            // Erase test MText
                            m.Erase();

                            // Generate Table Layout
                            table.GenerateLayout();
                            // After the layout is generated, the table block is recomputed so that
                            // the new contents and widths are drawn.
                            table.RecomputeTableBlock(true);
                            retVal = true;
                        }
                    }
                });
            }
            return retVal;
        }
        #endregion
    }
}
