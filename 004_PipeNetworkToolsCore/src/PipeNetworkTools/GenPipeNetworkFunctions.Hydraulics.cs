/*
 * Sets hydraulic and elevation values on Civil 3D pipes inside AutoCAD transactions, and moves
 * those values to and from CSV files. UpdateServices re-levels service pipes against the main pipe
 * recorded in their XData, then refreshes the structures at their ends in the same transaction.
 * CreateNetwork picks an unused counter value for a new network's name. The CSV writer and reader
 * use the same column names, so a file written by one can be read back by the other to set flow,
 * loss, return period, friction values and grade lines by pipe name. The Modify methods each set
 * one property on every Pipe in a selection and report how many changed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using PipeNetworkTools;
using PipeNetworkTools.UI;
using static PipeNetworkToolsCore.Classes.AutoCAD;
using TelleRex.ExtensionMethodse;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Settings;
using Exception = System.Exception;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions
    {
		/// <summary>
		/// Re-levels each service pipe in pipeColl that carries the service XData. The end nearer
		/// to its recorded main pipe is moved to adj plus the connection elevation worked out on
		/// the main, the stored slope is reapplied holding that end, and the XData is written back.
		/// Everything runs under one document lock and one transaction, which is committed after
		/// the structures are updated.
		/// </summary>
		public static void UpdateServices(ObjectIdCollection pipeColl, SettingsCollection settingsCollection, FlexLicense.FlexAppData appData)
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
			CivilDocument cDoc = CivilApplication.ActiveDocument;

			// Both settings objects are looked up by type and cast directly. The service
			// connection settings supply the default slope, the slope mode and the elevation mode
			// used below.
			SettingsGeneral settingsGeneral = (SettingsGeneral)settingsCollection.GetSettingsByType(typeof(SettingsGeneral));
			SettingsServiceConnections settingsServiceConnections = (SettingsServiceConnections)settingsCollection.GetSettingsByType(typeof(SettingsServiceConnections));

			int connPipesModified = 0;

			// Collects the start and end structure ids of every re-levelled pipe, so the
			// structures can be updated once after the loop, inside the same transaction.
			ObjectIdCollection structIdColl = new ObjectIdCollection();

			using (DocumentLock acLckDoc = doc.LockDocument())
			{
				using (Transaction trans = doc.TransactionManager.StartTransaction())
				{
					foreach (ObjectId id in pipeColl)
					{
						// Only pipes that pass this XData check are touched; any other pipe is
						// skipped and not counted.
						if (CheckForXData(id, false, true, false, false, false, appData))
						{
							string hndl = XDATAGetAssociatedPipe1Handle(id, true, appData);
							bool found = false;
							// found reports whether the stored handle still resolves to a pipe.
							// When it is false the pipe is left unchanged and not counted,
							// although the slope prompt below may already have run for it.
							ObjectId mainId = GetPipeIdByHandle(hndl, ref found);

							double adj = Convert.ToDouble(XDATAGetAssociatedServiceConnAdj(id, appData));
							string slope = XDATAGetAssociatedPipeSlope(id, appData);

							// "n/a" means no slope was saved for this pipe. The user is prompted
							// only when the settings hold a default slope that is not NaN.
							if(slope == "n/a")
							{
								double partSlopeDefault = settingsServiceConnections.ServicePipeSlopeDefault;
								if(!Double.IsNaN(partSlopeDefault))
								{
									string response = GenSelectionPrompts.PromptForSlope(doc, MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageServiceNoSavedSlopeEnter + ": ",
										settingsServiceConnections.SlopeMode, true, partSlopeDefault);
									double partSlopeValue = 0;
									// If the response does not parse, TryParse leaves 0, and that
									// 0 becomes the default offered at later prompts. slope still
									// takes the raw response, and the IsNumeric checks below
									// decide whether it is applied.
									Double.TryParse(response, out partSlopeValue);
									settingsServiceConnections.ServicePipeSlopeDefault = partSlopeValue;
									slope = response;
								}
							}
							
							if (found == true)
							{
								Pipe mainPipe = mainId.GetObject(OpenMode.ForRead) as Pipe;
								// The riser is opened for write because its endpoints, slope and
								// XData change; the main is only read.
								Pipe riserPipe = id.GetObject(OpenMode.ForWrite) as Pipe;

								ObjectId mainStartAsId = riserPipe.StartStructureId;
								structIdColl.Add(riserPipe.StartStructureId);

								ObjectId mainEndAsId = riserPipe.EndStructureId;
								structIdColl.Add(riserPipe.EndStructureId);


								// The riser end with the smaller distance to the main's line is
								// treated as the end joined to the main. For example, a start 0.5
								// away and an end 12.0 away picks the start. On a tie the end
								// branch runs.
								double startDist = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, riserPipe.StartPoint);
								double endDist = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, riserPipe.EndPoint);

								if (startDist < endDist)
								{
									// The main's elevation is sampled at the plan position of the
									// riser's start, then turned into the connection elevation
									// according to the elevation mode.
									double mainPipeElev = GetElevOnMainAtPoint(mainPipe, new Point2d(riserPipe.StartPoint.X, riserPipe.StartPoint.Y));
									double connElev = CalculateConnPipeElevation(mainPipe, riserPipe, mainPipeElev, settingsServiceConnections.ElevationMode, ref mainPipeElev);
									Point3d start = new Point3d(riserPipe.StartPoint.X, riserPipe.StartPoint.Y, adj + connElev);
									// Only the Z of this end changes; X and Y stay where they
									// were.
									riserPipe.StartPoint = start;

									if (GenMath.IsNumeric(slope))
									{
										// Holding the start keeps the elevation just set, and the
										// other end moves to match the slope.
										riserPipe.SetSlopeHoldStart(Convert.ToDouble(slope));
									}

									// The XData is rewritten with the main's current handle, the
									// same adj and the slope actually used, so a slope entered at
									// the prompt replaces "n/a".
									AddServiceXdata(riserPipe.ObjectId, mainPipe.Handle.ToString(), Convert.ToString(adj), "", appData: appData);
									AddPipeSlopeXdata(riserPipe.ObjectId, riserPipe.Handle.ToString(), slope, appData: appData);
									connPipesModified++;
								}
								else
								{
									// Mirrors the start branch for the case where the riser's end
									// point is nearer the main; here the slope is applied holding
									// the end.
									double mainPipeElev = GetElevOnMainAtPoint(mainPipe, new Point2d(riserPipe.EndPoint.X, riserPipe.EndPoint.Y));
									double connElev = CalculateConnPipeElevation(mainPipe, riserPipe, mainPipeElev, settingsServiceConnections.ElevationMode, ref mainPipeElev);
									Point3d end = new Point3d(riserPipe.EndPoint.X, riserPipe.EndPoint.Y, adj + connElev);
									riserPipe.EndPoint = end;

									if (GenMath.IsNumeric(slope))
									{
										riserPipe.SetSlopeHoldEnd(Convert.ToDouble(slope));
									}

									AddServiceXdata(riserPipe.ObjectId, mainPipe.Handle.ToString(), Convert.ToString(adj), "", appData: appData);
									AddPipeSlopeXdata(riserPipe.ObjectId, riserPipe.Handle.ToString(), slope, appData: appData);
									connPipesModified++;
								}
							}
						}
					}

					// Runs once after all pipes have moved and before the commit, so the
					// structures are refreshed against the new pipe ends.
					UpdateStructures(structIdColl);

					// The singular message is chosen only when exactly one pipe changed; zero uses
					// the plural form.
					ed.WriteMessage(Environment.NewLine + string.Format(connPipesModified == 1 ? MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageServicePipeElevationUpdatedToMainSingle : MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageServicePipeElevationUpdatedToMainMultiple, connPipesModified));
					trans.Commit();
				}
			}
		}


		/// <summary>
		/// Creates a new pipe network.
		/// Begins a database transaction.
		/// </summary>
		/// <param name="netNameFormat">The name format of the pipe network.</param>
		/// <param name="cntr">The counter symbol that can be converted to a numeric starting at the first network added</param>
		/// <returns></returns>
		public static ObjectId CreateNetwork(string netNameFormat, string cntr = "<cnt>")
        {
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

			int cnt = 1;
			// Only an empty format is replaced by the default; a null format throws at Length.
			if(netNameFormat.Length == 0)
			{
				netNameFormat = "Network - (<cnt>)";
			}
			string networkName;
			// When the format lacks the counter token, the first candidate is the format followed
			// by " - (", the token and ")". Each pass of the loop below rebuilds the candidate
			// from the format alone, so once any network exists the candidate becomes the
			// unchanged format.
			if (netNameFormat.Contains(cntr))
			{
				networkName = netNameFormat.Replace(cntr, cnt.ToString());
			}
			else
			{
				networkName = netNameFormat + " - " + "(" + cntr + ")";
			}

            ObjectId netId = ObjectId.Null;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                // get an existing list of networks
                List<string> networks = new List<string>();
                // The names of all existing networks in the Civil document are gathered so that a
                // free counter value can be found.
                foreach (ObjectId n in cDoc.GetPipeNetworkIds())
                {
                    Network net = trans.GetObject(n, OpenMode.ForRead) as Network;

                    networks.Add(net.Name);
                }

                // sort the list in accending order
                networks.Sort();

                // check if the default pipe network name exists
                // if it does, then change its name
                foreach (string n in networks)
                {
                    // The sorted list is scanned once, and cnt rises each time an existing name
                    // equals the current candidate. Example with the default format and networks
                    // "Network - (1)" and "Network - (2)": the first match makes cnt 2 and the
                    // candidate "Network - (2)", the second makes cnt 3, so "Network - (3)" is
                    // created.
                    if (n == networkName)
                    {
                        cnt++;
                       
                    }
                    networkName = netNameFormat.Replace(cntr, cnt.ToString());
                }

                // Any exception from Network.Create is swallowed. The method then returns
                // ObjectId.Null, so callers need to check for it.
                try
                {
                    // create the pipe network
                    netId = Network.Create(cDoc, ref networkName);
                }
                catch (System.Exception)
                {
                }

                trans.Commit();
            }

            return netId;
        }

        /// <summary>
        /// Gets the part objects by their ids.
        /// </summary>
        /// <param name="prtSizId"></param>
        /// <param name="pipeStyleId"></param>
        /// <param name="ruleId"></param>
        /// <param name="materialId"></param>
        /// <param name="payItems"></param>
        /// <param name="found"></param>
        public static void GetPartObjIDs(ObjectId prtSizId, ref ObjectId pipeStyleId, ref ObjectId ruleId, ref ObjectId materialId, ref string[] payItems, ref bool found)
        {
			// Copies the style, rules, material and pay item references of the part size into the
			// ref arguments. The transaction is only read from and is disposed without a commit.
			// found is set to true only after every value is copied; if any step throws, found
			// keeps the caller's value.
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                // get the part size object
                PartSize ps = trans.GetObject(prtSizId, OpenMode.ForRead) as PartSize;

                pipeStyleId = ps.PartStyleId;
                ruleId = ps.RulesStyleId;
                materialId = ps.MaterialStyleId;
                payItems = ps.PayItems;
                found = true;
            }
        }

		/// <summary>
		/// Returns the given material style id.
		/// </summary>
		/// <param name="matId">The material style id.</param>
		/// <returns>The input ObjectId.</returns>
		public static ObjectId CheckIfMaterialIdIsNull(ObjectId matId)
        {
            return matId;
        }

        /// <summary>
        /// Truncates a String down to a certain number of characters.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string Truncate(string value, int maxLength)
        {
            // Null and empty strings come back as they are. Otherwise "Manhole" with maxLength 3
            // gives "Man", and a string no longer than maxLength is returned unchanged. A negative
            // maxLength makes Substring throw.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            return value;
        }

        /// <summary>
        /// Writes pipe Hydraulic Properties to a CSV file. 
        /// </summary>
        /// <param name="objIdColl"></param>
        /// <param name="filepath"></param>
        public static void WritePipeHydraulicPropertiesCsv(ObjectIdCollection objIdColl, string filepath)
        {
            // The file is created or overwritten. id.GetObject relies on a transaction that the
            // caller has already started on the active database.
            using (StreamWriter csvFile = new StreamWriter(filepath))
            {
                // ReadCsvPipeHydraulicPropertiesToPipe looks up these exact column names, so the
                // two methods work together only while the names match.
                csvFile.WriteLine("Name,Handle,FlowRate,JunctionLoss,ReturnPeriod,ManningValue,HazenWilliamsValue,DarcyWeisbachValue,HGL Up,HGL Down,EGL Up,EGL Down,Alignment name,Pipe Height,Pipe Width,Pipe Shape,Part Size Name,Description");

                foreach (ObjectId id in objIdColl)
                {
                    string row = String.Empty;
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    // The exact type comparison means any entity that is not a Pipe writes no row.
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        row = string.Empty;

                        PartDataField manningsValue = p.PartData.GetDataFieldBy(PartContextType.FlowAnalysisManning);
                        PartDataField HazenWilliamsValue = p.PartData.GetDataFieldBy(PartContextType.FlowAnalysisHW);
                        PartDataField DarcyWeisbachValue = p.PartData.GetDataFieldBy(PartContextType.FlowAnalysisDW);

                        // Values are joined with plain commas in the header's order. Each of the
                        // three friction fields is written empty when its value is null.
                        row += p.Name + "," + p.Handle.ToString() + "," + p.FlowRate.ToString() + ","
                            + p.JunctionLoss.ToString() + "," + p.ReturnPeriod.ToString() + "," +
                            manningsValue.Value?.ToString() + "," +
                            HazenWilliamsValue.Value?.ToString() + "," +
                            DarcyWeisbachValue.Value?.ToString() + "," + p.HydraulicGradeLineUp.ToString() +
                            "," + p.HydraulicGradeLineDown.ToString() + "," + p.EnergyGradeLineUp.ToString() +
                            "," + p.EnergyGradeLineDown.ToString() + "," + p.RefAlignmentName + "," + p.InnerHeight.ToString() +
                            "," + p.InnerDiameterOrWidth.ToString() + "," + p.CrossSectionalShape.ToString() +
                            "," + p.PartSizeName + "," + p.Description;

                        csvFile.WriteLine(row);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a CSV file and assigns Hydraulic Properties to pipes based on the 'Name' field.
        /// </summary>
        /// <param name="objIdColl">Collection of ObjectIds to retrieve the pipes from the document.</param>
        /// <param name="filepath">Path to the CSV file containing pipe attributes.</param>
        public static void ReadCsvPipeHydraulicPropertiesToPipe(ObjectIdCollection objIdColl, string filepath)
        {

            //as we are making changes to the original file, we will create a copy for this function and work off that
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(filepath));

            // Copy the original file to the temp location
            File.Copy(filepath, tempFile, overwrite: true);

            if (!File.Exists(tempFile))
            {
                throw new FileNotFoundException("CSV file not found at: " + tempFile);
            }

            string[] csvLines = File.ReadAllLines(tempFile);
            // A file holding only the header line is rejected; at least one data row is required.
            if (csvLines.Length < 2)
            {
                throw new Exception("CSV file does not contain data.");
            }

            // Headers are trimmed, so " FlowRate" still matches FlowRate. The match is
            // case-sensitive.
            List<string> headers = csvLines[0].Split(',').Select(h => h.Trim()).ToList();
            if (!headers.Contains("Name"))
            {
                throw new Exception("CSV must contain a 'Name' column.");
            }

            Dictionary<string, Pipe> pipeDictionary = new Dictionary<string, Pipe>();

            using (Transaction trans = PipeNetworkToolsCore.Classes.AutoCAD.Active.Database.TransactionManager.StartTransaction())
            {
                //get list of Pipes from IDs
                foreach (ObjectId id in objIdColl)
                {
                    Pipe p = trans.GetObject(id, OpenMode.ForWrite) as Entity as Pipe;
                    // Pipes are keyed by name. If two selected pipes share a name, the later one
                    // in objIdColl receives that row's values.
                    if (p != null) pipeDictionary[p.Name] = p;
                }

                //get values to all pipe properties
                for (int i = 1; i < csvLines.Length; i++)
                {
                    // Each line is split on every comma, with no handling of quotes. Zip pairs
                    // values with headers up to the shorter list, so a short row just lacks its
                    // trailing columns and extra values are dropped. ToDictionary throws if the
                    // header line repeats a column name.
                    List<string> values = csvLines[i].Split(',').Select(v => v.Trim()).ToList();
                    var row = headers.Zip(values, (h, v) => new { Header = h, Value = v }).ToDictionary(x => x.Header, x => x.Value);

                    // Rows whose name matches no selected pipe are ignored. Columns such as
                    // Handle, Alignment name or Part Size Name are read but never applied.
                    if (row.ContainsKey("Name") && pipeDictionary.ContainsKey(row["Name"]))
                    {
                        Pipe pipe = pipeDictionary[row["Name"]];

                        // Each property is set only when its column exists and the text parses in
                        // the current culture. An empty or unreadable cell leaves the pipe's value
                        // as it was.
                        if (row.ContainsKey("JunctionLoss") && double.TryParse(row["JunctionLoss"], out double junctionLoss))
                        {
                            pipe.JunctionLoss = junctionLoss;
                        }

                        if (row.ContainsKey("FlowRate") && double.TryParse(row["FlowRate"], out double flowRate))
                        {
                            pipe.FlowRate = flowRate;
                        }

                        if (row.ContainsKey("ReturnPeriod") && int.TryParse(row["ReturnPeriod"], out int returnPeriod))
                        {
                            pipe.ReturnPeriod = returnPeriod;
                        }

                        // Friction factors are not assigned directly; they are checked against the
                        // part data field's allowed values first.
                        if (row.ContainsKey("ManningValue") && double.TryParse(row["ManningValue"], out double manningValue))
                        {
                            AttemptToSetPartDataFieldValue(pipe, PartContextType.FlowAnalysisManning, manningValue);
                        }

                        if (row.ContainsKey("HazenWilliamsValue") && double.TryParse(row["HazenWilliamsValue"], out double hazenValue))
                        {
                            AttemptToSetPartDataFieldValue(pipe, PartContextType.FlowAnalysisHW, hazenValue);
                        }

                        if (row.ContainsKey("DarcyWeisbachValue") && double.TryParse(row["DarcyWeisbachValue"], out double darcyValue))
                        {
                            AttemptToSetPartDataFieldValue(pipe, PartContextType.FlowAnalysisDW, darcyValue);
                        }

                        if (row.ContainsKey("HGL Up") && double.TryParse(row["HGL Up"], out double hglUp))
                        {
                            pipe.HydraulicGradeLineUp = hglUp;
                        }

                        if (row.ContainsKey("HGL Down") && double.TryParse(row["HGL Down"], out double hglDown))
                        {
                            pipe.HydraulicGradeLineDown = hglDown;
                        }

                        if (row.ContainsKey("EGL Up") && double.TryParse(row["EGL Up"], out double eglUp))
                        {
                            pipe.EnergyGradeLineUp = eglUp;
                        }

                        if (row.ContainsKey("EGL Down") && double.TryParse(row["EGL Down"], out double eglDown))
                        {
                            pipe.EnergyGradeLineDown = eglDown;
                        }
                    }
                }

                // All changes land in this one commit, so an exception before this point discards
                // every change.
                trans.Commit();
            }
            // Cleanup runs only when the method gets this far, and a failure to delete the
            // temporary copy is ignored.
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes value into the pipe's part data field for contextType only when the field exists
        /// and is writable. The two nullable checks return null when the field has no rule of that
        /// kind, true when value meets the rule and false when it does not.
        /// </summary>
        private static void AttemptToSetPartDataFieldValue(Pipe pipe, PartContextType contextType, double value)
        {
            PartDataField pdf = pipe.PartData.GetDataFieldBy(contextType);
            if (pdf != null && !pdf.IsReadOnly) // Ensure field is valid & assignable
            {
                bool? listOK = pdf.QualifyPartDataRecordFieldListValue(value);
                bool? rangeOK = pdf.QualifyPartDataRecordFieldRangeValue(value);

                // Cases that assign: list true with no range rule, range true with no list rule,
                // both true, or neither rule. A false result on the only rule writes a message and
                // leaves the field as it was. Mixed results, such as list true and range false,
                // match no branch, so nothing is set and nothing is reported.
                if (listOK == true && rangeOK == null)
                {
					pdf.Value = value;
				}
                else if(listOK == false && rangeOK == null)
                {
                    PipeNetworkToolsCore.Classes.AutoCAD.Active.Editor.WriteMessage(Environment.NewLine + $"Invalid value for {pipe.Name} at {contextType.ToString()}. Context uses a list and value is not available in the list: {value}");
                }

				if (rangeOK == true && listOK == null)
				{
					pdf.Value = value;
				}
				else if (rangeOK == false && listOK == null)
				{
					PipeNetworkToolsCore.Classes.AutoCAD.Active.Editor.WriteMessage(Environment.NewLine + $"Invalid value for {pipe.Name} at {contextType.ToString()}. Context uses a range and value falls outside of the range: {value}");
				}

				// If both constraints are met, assign the value
				if (listOK == true && rangeOK == true)
				{
					pdf.Value = value;
				}

				//if we don't know what the row is allowed to do, assign
				if (listOK == null && rangeOK == null)
				{
					pdf.Value = value;
				}
			}
		}


		/// <summary>
		/// Modifies the flow rate on a collection of pipes.
		/// </summary>
		/// <param name="objIdColl"></param>
		/// <param name="flowRate"></param>
		public static void ModifyFlowRate(ObjectIdCollection objIdColl, double flowRate)
        {
            // Sets the same flow rate on every entity in objIdColl whose exact type is Pipe. Other
            // entities are still opened for write but are left unchanged and not counted. The
            // count is reported before the single commit.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    // The cast to Entity throws if an id refers to an object that is not an
                    // entity. That exception leaves the transaction uncommitted, so the whole
                    // batch is discarded.
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.FlowRate = flowRate;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageFlowRateUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Same pattern as ModifyFlowRate, setting the junction loss on each Pipe and counting it.
        /// </summary>
        public static void ModifyJunctionLoss(ObjectIdCollection objIdColl, double junctionLoss)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.JunctionLoss = junctionLoss;
                        pipesModified++;
                    }
                }
                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageJunctionLossUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Same pattern as ModifyFlowRate for the return period, which is an integer here.
        /// </summary>
        public static void ModifyReturnPeriod(ObjectIdCollection objIdColl, int returnPeriod)
        {
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
			CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.ReturnPeriod = returnPeriod;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageReturnPeriodUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Sets the upstream hydraulic grade line on each Pipe in the selection, following the
        /// ModifyFlowRate pattern of one transaction, a count and a single commit.
        /// </summary>
        public static void ModifyHglUp(ObjectIdCollection objIdColl, double hglUp)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.HydraulicGradeLineUp = hglUp;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageReturnPeriodUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Sets the downstream hydraulic grade line on each Pipe in the selection, following the
        /// same pattern.
        /// </summary>
        public static void ModifyHglDn(ObjectIdCollection objIdColl, double hglDn)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.HydraulicGradeLineDown = hglDn;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageReturnPeriodUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Sets the upstream energy grade line on each Pipe in the selection, following the same
        /// pattern.
        /// </summary>
        public static void ModifyEglUp(ObjectIdCollection objIdColl, double eglUp)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.EnergyGradeLineUp = eglUp;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageReturnPeriodUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }

        /// <summary>
        /// Sets the downstream energy grade line on each Pipe in the selection, following the same
        /// pattern.
        /// </summary>
        public static void ModifyEglDn(ObjectIdCollection objIdColl, double eglDn)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            CivilDocument cDoc = CivilApplication.ActiveDocument;

            int pipesModified = 0;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in objIdColl)
                {
                    Entity en = (Entity)id.GetObject(OpenMode.ForWrite);
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe p = (Pipe)en;
                        p.EnergyGradeLineDown = eglDn;
                        pipesModified++;
                    }
                }

                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.MessageStrings.MessageReturnPeriodUpdates, pipesModified) + " ");
                trans.Commit();
            }
        }
    }
}
