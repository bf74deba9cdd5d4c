/*
 * Keeps three per-drawing lists in the current document's UserData hashtable: service connections,
 * connections removed from them, and service table ids. Each list is created and stored the first
 * time it is read. Add and Remove move a connection between the live and deleted lists and raise
 * ConnectionChangedEventHandler through OnConnectionsChanged, passing the live list as sender.
 * CreateServicesTable does not touch that stored state: it takes a list of connections and table
 * settings, builds an AutoCAD table in the current space and returns its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using FlexLicense;
using Settings;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings.Enums;
using static Settings.SettingsServicesTable;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.ComponentModel.Design;

namespace PipeNetworkToolsCore.Objects
{
    public static class ServiceConnections
    {
        /// <summary>
        /// UserData keys; the same Hashtable is shared by everything stored on a document, so these
        /// names must stay distinct from other entries.
        /// </summary>
        internal const string connectionsKey = "MelmevexConnections";
        internal const string deletedConnectionsKey = "MelmevexDelConnections";
        internal const string serviceTablesKey = "MelmevexServiceTables";
        /// <summary>
        /// Raised for Saved, Added and Removed changes; handlers receive the live Connections list
        /// as sender and the affected key in Command.
        /// </summary>
        public static event EventHandler<PipeNetworkEventArgs> ConnectionChangedEventHandler;
        /// <summary>
        /// Returns the stored list itself, not a copy, so callers that mutate it change the
        /// document's state directly; with no current document an unstored empty list comes back,
        /// and any exception yields null.
        /// </summary>
        public static List<ServiceConnection> Connections
        {
            get
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                    if (doc != null)
                    {
                        // Undo recording is switched off around the lookup so this bookkeeping
                        // stays out of the drawing's undo history, and switched back on before
                        // returning.
                        doc.Database.DisableUndoRecording(true);
                        Hashtable dt = doc.UserData;
                        // The as-cast gives null both when the key is missing and when it holds
                        // some other type; in the second case the fresh list below is returned
                        // without replacing the stored value.
                        object result = dt[connectionsKey] as List<ServiceConnection>;
                        if (result == null)
                        {
                            result = new List<ServiceConnection>();
                            if (!dt.ContainsKey(connectionsKey))
                            {
                                dt.Add(connectionsKey, result);
                            }
                        }
                        doc.Database.DisableUndoRecording(false);
                        return result as List<ServiceConnection>;

                    }
                    else
                    {
                        return new List<ServiceConnection>();
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            // Stores the given list under the key and raises a Saved change; exceptions are
            // swallowed, so a failed set reports nothing.
            set
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                    doc.Database.DisableUndoRecording(true);
                    var dt = doc.UserData;
                    // The Hashtable indexer returns null for a missing key, which routes a
                    // first-time store to Add.
                    if (dt[connectionsKey] == null)
                    {
                        dt.Add(connectionsKey, value);
                    }
                    else
                    {
                        dt[connectionsKey] = value;
                    }

                    OnConnectionsChanged(new PipeNetworkEventArgs { Command = connectionsKey, Change = EventMods.Saved });
                    doc.Database.DisableUndoRecording(false);
                }
                catch (Exception e)
                {
                }

            }
        }

        /// <summary>
        /// Same create-and-store pattern as Connections but without the null-document branch: an
        /// exception, including one from a missing document, returns null.
        /// </summary>
        public static List<ServiceConnection> DeletedConnections
        {
            get
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                    doc.Database.DisableUndoRecording(true);
                    var dt = doc.UserData;
                    object result = dt[deletedConnectionsKey] as List<ServiceConnection>;
                    if (result == null)
                    {
                        result = new List<ServiceConnection>();
                        if (!dt.ContainsKey(deletedConnectionsKey))
                        {
                            dt.Add(deletedConnectionsKey, result);
                        }
                    }
                    doc.Database.DisableUndoRecording(false);
                    return result as List<ServiceConnection>;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                    doc.Database.DisableUndoRecording(true);
                    var dt = doc.UserData;
                    if (dt[deletedConnectionsKey] == null)
                    {
                        dt.Add(deletedConnectionsKey, value);
                    }
                    else
                    {
                        dt[deletedConnectionsKey] = value;
                    }

                    OnConnectionsChanged(new PipeNetworkEventArgs { Command = deletedConnectionsKey, Change = EventMods.Saved });
                    doc.Database.DisableUndoRecording(false);
                }
                catch (Exception e)
                {
                }
            }
        }
        /// <summary>
        /// Adds a connection only if Contains, which uses ServiceConnection's equality, finds no
        /// match; a re-added connection is also taken off the deleted list, and Added fires only
        /// when something changed. Each Connections access re-reads UserData but returns the same
        /// stored list, so the Add below lands in document state.
        /// </summary>
        public static void Add(ServiceConnection labelToAdd)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                if (!Connections.Contains(labelToAdd))
                {
                    Connections.Add(labelToAdd);
                    if (DeletedConnections.Contains(labelToAdd))
                    {
                        DeletedConnections.Remove(labelToAdd);
                    }
                    OnConnectionsChanged(new PipeNetworkEventArgs { Command = connectionsKey, Change = EventMods.Added });
                }
                doc.Database.DisableUndoRecording(false);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Mirror of Add: a connection present in the live list is moved to the deleted list at
        /// most once, then Removed is raised; a connection not in the live list is ignored without
        /// an event.
        /// </summary>
        public static void Remove(ServiceConnection labelToRemove)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument;
                doc.Database.DisableUndoRecording(true);
                if (Connections.Contains(labelToRemove))
                {
                    Connections.Remove(labelToRemove);
                    if (!DeletedConnections.Contains(labelToRemove))
                    {
                        DeletedConnections.Add(labelToRemove);
                    }
                    OnConnectionsChanged(new PipeNetworkEventArgs { Command = connectionsKey, Change = EventMods.Removed });
                }
                doc.Database.DisableUndoRecording(false);
            }
            catch (Exception e)
            {
            }

        }
        public static void OnConnectionsChanged(PipeNetworkEventArgs e)
        {
            // Copying the delegate first means a handler unsubscribing between the null check and
            // the call cannot cause a null invocation.
            EventHandler<PipeNetworkEventArgs> handler = ConnectionChangedEventHandler;

            if (handler != null)
            {
                handler(Connections, e);
            }
        }

        /// <summary>
        /// Builds the table in one transaction. It chooses the columns from the settings and falls
        /// back to a default layer and table style when needed. It prompts for a position when none
        /// is given, then fills a title row, a header row and one data row per connection, widening
        /// columns to fit the measured text. Returns ObjectId.Null if the user cancels the point
        /// prompt.
        /// </summary>
        public static ObjectId CreateServicesTable(List<ServiceConnection> connectionList, Settings.SettingsServicesTable settings, FlexAppData appData, Point3d? insertionPoint = null)
        {
            ObjectId tableId = ObjectId.Null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // Keys are the configured column indices, so columns appear in ascending index order
            // whatever the order of the checks below; two enabled columns sharing an index make
            // SortedList.Add throw. Example: main name at 0 and service name at 2 puts main name
            // first.
            SortedList<int, string> columns = new SortedList<int, string>();
            if (settings.ShowServicePipeName)
            {
                columns.Add(settings.ShowServicePipeNameColumnIndex, settings.ShowServicePipeColumnHeader);
            }
            if (settings.ShowMainPipeName)
            {
                columns.Add(settings.ShowMainPipeNameColumnIndex, settings.ShowMainPipeColumnHeader);
            }
            if (settings.ShowMainElevation)
            {
                // Elevation and slope headers are formatted with their mode, and the data loop
                // rebuilds the same strings to recognise which column it is filling.
                columns.Add(settings.ShowMainPipeElevationColumnIndex, string.Format(settings.ShowMainPipeElevationColumnHeader, settings.MainPipeElevationMode));
            }
            if (settings.ShowServiceElevationAtMain)
            {
                columns.Add(settings.ShowServicePipeElevationColumnIndex, string.Format(settings.ShowServicePipeElevationColumnHeader, settings.ServicePipeElevationMode));
            }
            if (settings.ShowServiceAssignedSlope)
            {
                columns.Add(settings.ShowServiceAssignedSlopeColumnIndex, string.Format(settings.ShowAssignedServiceSlopeColumnHeader, settings.SlopeMode));
            }
            if (settings.ShowServiceActualSlope)
            {
                columns.Add(settings.ShowServiceActualSlopeColumnIndex, string.Format(settings.ShowActualServiceSlopeColumnHeader, settings.SlopeMode));
            }
            if (settings.ShowConnectionAdjustment)
            {
                columns.Add(settings.ShowElevationAdjustmentColumnIndex, settings.ShowElevationAdjustmentColumnHeader);
            }

            // With overScore at 1.0 and mm true, the title text height set below equals the
            // style's title-row height.
            double overScore = 1.0;
            bool allCaps = settings.AllCaps;
            bool mm = true;

            string tableLayer = settings.TableLayer;
            string tableStyleName = settings.TableStyle;

            // A missing layer or table style is reported on the command line and replaced by layer
            // 0 or the Standard style rather than stopping the command.
            if (PipeNetworkTools.GenACADFunctions.doesLayerExist(settings.TableLayer))
            {
                tableLayer = settings.TableLayer;

            }
            else
            {
                ed.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageCrossingLayerDoesntExist, settings.TableLayer));
                tableLayer = "0";
            }

            if (PipeNetworkTools.GenACADFunctions.doesTableStyleExist(settings.TableStyle))
            {
                tableStyleName = settings.TableStyle;
            }
            else
            {
                ed.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageCrossingTableStyleDoesntExist, settings.TableStyle));
                tableStyleName = "Standard";
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                ObjectId btrId = db.CurrentSpaceId;
                BlockTableRecord btr = (BlockTableRecord)btrId.GetObject(OpenMode.ForWrite);

                // Cancelling the prompt returns before Commit, so disposing the transaction
                // discards what was opened in it.
                if (!insertionPoint.HasValue)
                {
                    var pPtOpts = ed.GetPoint(Environment.NewLine + PromptStrings.PromptPickTableInsertionPoint + ": ");
                    if (pPtOpts.Status == PromptStatus.OK)
                    {
                        insertionPoint = pPtOpts.Value;
                    }
                    else
                    {
                        return tableId;
                    }
                }


                bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                Table table = new Table();
                table.SetDatabaseDefaults();

                TableStyle tStyle = (TableStyle)PipeNetworkTools.GenACADFunctions.GetTableStyleID(tableStyleName).GetObject(OpenMode.ForRead);
                if (tStyle.ObjectId.IsNull)
                {
                    table.TableStyle = db.Tablestyle;
                }
                else
                {
                    table.TableStyle = tStyle.ObjectId;
                }

                table.Position = insertionPoint.Value;
                table.TableStyle = tStyle.ObjectId;
                // Row 0 holds the title, row 1 the column headers and rows 2 onward the
                // connections, so three connections give five rows and connection k sits in row k
                // + 2.
                table.SetSize(connectionList.Count + 2, columns.Count);
                {
                    if (mm)
                    {
                        table.Cells[0, 0].TextHeight = tStyle.TextHeight(RowType.TitleRow) * overScore;
                    }
                    else
                    {
                        table.Cells[0, 0].TextHeight = tStyle.TextHeight(RowType.TitleRow);
                    }
                    //This is a header bar
                    table.Cells[0, 0].TextString = ApplyCaps(settings.TableHeading, allCaps);

                    table.Cells[0, 0].TextStyleId = tStyle.TextStyle(RowType.TitleRow);
                }

                // An invisible, empty MText is added only to measure text widths; it is erased
                // before commit.
                Autodesk.AutoCAD.DatabaseServices.MText nm = new Autodesk.AutoCAD.DatabaseServices.MText
                {
                    Location = new Point3d(0, 0, 0),
                    Contents = ""
                };
                nm.SetDatabaseDefaults();
                nm.Visible = false;
                btr.AppendEntity(nm);
                tr.AddNewlyCreatedDBObject(nm, true);
                Autodesk.AutoCAD.DatabaseServices.MText reference = nm;
                // Row 0 is never visited, so the title does not affect column widths.
                for (int row_i = 1; row_i <= connectionList.Count + 1; row_i++)
                {
                    // populate table
                    for (var col_i = 0; col_i <= columns.Count - 1; col_i++)
                    {
                        if (row_i == 1)
                        { //populate the column headers
                            table.Cells[row_i, col_i].TextString = ApplyCaps(columns.Values[col_i], allCaps);
                            table.Cells[row_i, col_i].TextStyleId = tStyle.TextStyle(RowType.DataRow);
                        }
                        else
                        { //populate the table
                            string headerText = columns.Values[col_i];
                            string labelString = "";
                            // The column is identified by comparing its header text with each
                            // configured header in case order; if two headers have the same text,
                            // the first matching case supplies the value.
                            switch (headerText)
                            {
                                case null:
                                    break;
                                case var _ when headerText == settings.ShowMainPipeColumnHeader:
                                    labelString = connectionList[row_i - 2].MainPipe.Name;
                                    break;
                                case var _ when headerText == settings.ShowServicePipeColumnHeader:
                                    labelString = connectionList[row_i - 2].ServicePipe.Name;
                                    break;
                                case var _ when headerText == string.Format(settings.ShowServicePipeElevationColumnHeader, settings.ServicePipeElevationMode):
                                    // Elevations and slopes go through CorrectPrecision with the
                                    // configured precision, while the connection adjustment is
                                    // written with its default ToString.
                                    labelString = PipeNetworkTools.Formatting.CorrectPrecision(connectionList[row_i - 2].ServiceElevationAtMain.ToString(), settings.ServicePipeElevationPrecision);
                                    break;
                                case var _ when headerText == string.Format(settings.ShowMainPipeElevationColumnHeader, settings.MainPipeElevationMode):
                                    labelString = PipeNetworkTools.Formatting.CorrectPrecision(connectionList[row_i - 2].MainPipeElevation.ToString(), settings.ServicePipeElevationPrecision);
                                    break;
                                case var _ when headerText == string.Format(settings.ShowAssignedServiceSlopeColumnHeader, settings.SlopeMode):
                                    // UnitDecimal prints the stored slope as is; any other mode
                                    // converts it with PercentRise before rounding.
                                    labelString = PipeNetworkTools.Formatting.CorrectPrecision(settings.SlopeMode == SlopeMode.UnitDecimal ? connectionList[row_i - 2].SetServiceSlope.ToString() : PipeNetworkTools.GenMath.ConvertDecimalToSlope(connectionList[row_i - 2].SetServiceSlope, SlopeMode.PercentRise).ToString(), settings.SlopePrecision);
                                    break;
                                case var _ when headerText == string.Format(settings.ShowActualServiceSlopeColumnHeader, settings.SlopeMode):
                                    labelString = PipeNetworkTools.Formatting.CorrectPrecision(settings.SlopeMode == SlopeMode.UnitDecimal ? connectionList[row_i - 2].ActualServiceSlope.ToString() : PipeNetworkTools.GenMath.ConvertDecimalToSlope(connectionList[row_i - 2].ActualServiceSlope, SlopeMode.PercentRise).ToString(), settings.SlopePrecision);
                                    break;
                                case var _ when headerText == settings.ShowElevationAdjustmentColumnHeader:
                                    labelString = connectionList[row_i - 2].ConnectionAdjustment.ToString();
                                    break;
                                default:
                                    // do nothing
                                    break;
                            }
                            // A cell whose header matched no case gets an empty string.
                            table.Cells[row_i, col_i].TextString = ApplyCaps(labelString, allCaps);

                            table.Cells[row_i, col_i].TextStyleId = tStyle.TextStyle(RowType.DataRow);
                        }

                        // Measures the cell's first content text, and empty text gives zero width
                        // and is skipped. Example: text 10 units wide in an 8-unit column sets the
                        // width to 12, leaving 20% spare.
                        reference.Contents = table.Cells[row_i, col_i].Contents[0].TextString;
                        if (reference.ActualWidth > 0 && table.Columns[col_i].Width < reference.ActualWidth)
                        {
                            table.Columns[col_i].Width = reference.ActualWidth * 1.2;
                            reference.Contents = "";
                        }
                    }

                }

                // The measuring MText is erased in the same transaction, so it is not left in the
                // drawing after commit.
                reference.Erase();
                table.Layer = tableLayer;
                table.GenerateLayout();
                btr.AppendEntity(table);
                tr.AddNewlyCreatedDBObject(table, true);
                tableId = table.Id;
                tr.Commit();
            }

            return tableId;
        }

        /// <summary>
        /// Upper-cases with the current culture when allCaps is set, in which case value must be
        /// non-null; otherwise value is returned unchanged, null included.
        /// </summary>
        public static string ApplyCaps(string value, bool allCaps)
        {
            string returnValue = value;
            if (allCaps)
            {
                returnValue = value.ToUpper();
            }

            return returnValue;
        }


        /// <summary>
        /// Table ids kept per document under their own key; unlike the connection lists, access is
        /// not wrapped in undo suppression or try/catch, so a missing document throws.
        /// </summary>
        public static List<ObjectId> ServiceTables
        {
            get
            {
                var dt = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument.UserData;
                object result = dt[serviceTablesKey] as List<ObjectId>;

                if (result == null)
                {
                    result = new List<ObjectId>();
                    dt.Add(serviceTablesKey, result);
                }
                return result as List<ObjectId>;
            }
            set
            {
                var dt = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument.UserData;
                if (dt[serviceTablesKey] == null)
                {
                    dt.Add(serviceTablesKey, value);
                }
                else
                {
                    dt[serviceTablesKey] = value;
                }
            }
        }
    }
}
