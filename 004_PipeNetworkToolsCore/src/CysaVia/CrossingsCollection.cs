/*
 * Loads and stores pipe crossings in the drawing, moving older storage into the current format on
 * first read. ReadFromDrawing tries three sources in order: crossings parsed from a legacy Xrecord
 * under the named objects dictionary, then the current collection data, then multileader labels
 * carrying the application's XData. Crossings found in the legacy or label sources are saved
 * straight back in the current format, so later reads take the second path. Legacy parsing and
 * removal run inside committed transactions with undo recording turned off, and turn it back on in
 * finally blocks. Update clears each label's crossing cache before storing the crossing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects;
using PipeNetworkToolsCore.Objects.Labels;

using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;

using PipeNetworkTools;

using static PipeNetworkToolsCore.Classes.AutoCAD;
using static MELMEVEX_PipeNetworkResources.Modules.Globals;
using DBDictionary = Autodesk.AutoCAD.DatabaseServices.DBDictionary;

#pragma warning disable CS1591
namespace CysaVia
{ 
	public class CrossingsCollection : PnptStyleCollectionBase
	{
		private const string key = "MelmevexCrossings";

		public override List<KeyValuePair<string, Type>> CollectibleKeys => new List<KeyValuePair<string, Type>>
		{
			new KeyValuePair<string, Type>(key, typeof(PipeCrossing))
		};

		public CrossingsCollection() : base(key)
		{

		}
		protected override List<ICollectible> ReadFromDrawing(string styleKey)
		{
			var retVal = new List<ICollectible>();
			if (styleKey == key)
			{
				// Get all data from old format
				var invalidCrossings = new List<IPipeCrossing>();
				// Crossings with a missing pipe come back through the out list and are kept apart
				// from the returned ones.
				var crossings = GetCrossingsFromOldLabelData(out invalidCrossings);
                    
				// If we got some from the old algorithm, save and return to force a new save to get the new format data
				if (crossings.Count > 0)
				{
					foreach (var crossing in crossings)
					{
						retVal.Add((PipeCrossing)crossing);
					}

					if(invalidCrossings.Count > 0)
					{
						var layerName = "_MelmevexInvalidCrossings";
						Active.WriteMessage(Environment.NewLine + string.Format(MELMEVEX_PipeNetworkResources.Localization.ErrorMessages.ErrorInvalidCrossingsConvertedFromOldData, invalidCrossings.Count, layerName));

						// Graphics are still deleted so we have to continue...
						foreach(var invalidCrossing in invalidCrossings)
						{
							foreach(var label in invalidCrossing.CrossingLabels)
							{
								// Invalid crossings are neither returned nor saved; only their
								// labels are moved onto this layer, and the message reports how
								// many there were.
								label.SetLayer(layerName);
							}
						}
					}

					// Save to new format
					SaveToDrawing(retVal, styleKey);

					// Remove old
					RemoveOldLabelDataDictionary();
				}
				else
				{
					// If this is the new collection, we must check for old import
					if (styleKey == key)
					{
						// Only entries whose runtime type is exactly PipeCrossing are kept.
						retVal = ReadFromDrawing().Where(s => s.GetType() == typeof(PipeCrossing)).ToList();
					}

					// If still no data, try to import from drawn labels
					if (retVal.Count == 0)
					{
						// Last fallback: build crossings from drawn multileader labels. The result
						// is saved only when at least one was found, so a drawing without
						// crossings gets nothing written.
						foreach (var crossingLabel in GetDrawnCrossingLabels())
						{
							retVal.Add((PipeCrossing)crossingLabel);
						}

						if (retVal.Count > 0)
						{
							SaveToDrawing(retVal, styleKey);
						}
					}
				}
			}
			return retVal;
		}

		protected override ICollectible ConvertXrecordDataToCollectible(List<KeyValuePair<string, object>> data, KeyValuePair<string, Type> contentKeyPair)
		{
            ICollectible retVal = null;
			if (contentKeyPair.Key == key)
			{
				retVal = new PipeCrossing(data);
			}
			else
			{
				retVal = new CollectibleBase();
            }
            return retVal;
		}

		protected bool Contains(IPipeCrossing crossing)
		{
			GetCollectibles();
			var q = new List<IPipeCrossing>();
			foreach (var c in collectibles)
			{
				// Every loaded collectible must be a PipeCrossing, since any other type makes this
				// cast throw.
				q.Add((PipeCrossing)c);
			}
			return q.Contains(crossing);
		}

		protected void Remove(IPipeCrossing crossing)
		{
			IsModifying = true;
			GetCollectibles();
			// Scanning from the end removes only the last entry that equals the crossing, then
			// stops.
			for (int i = collectibles.Count - 1; i >= 0; i--)
			{
				if (collectibles[i].Equals(crossing))
				{
					Remove(i);
					break;
				}
			}
			IsModifying = false;
		}

		public void Update(IPipeCrossing crossing)
		{
			// Clear the label's crossing cache
			foreach (var label in crossing.CrossingLabels)
			{
				((CrossingLabel)label).InvalidateCrossingCache();
			}
			// The label caches are cleared before the base update stores the crossing.
			Update((ICollectible)crossing);
		}

		#region ------------------------------------------------------------------------ Old Crossings Data Methods

		internal const string CrossingAppName = "MelmevexCrossingLabels";

		/// <summary>
		/// Returns true only when the legacy entry is gone from the named objects dictionary after
		/// the removal; any exception inside the transaction is swallowed and leaves the result
		/// false.
		/// </summary>
		private bool RemoveOldLabelDataDictionary()
		{
			bool retVal = false;
            Active.Database.DisableUndoRecording(true);
			try
			{
				Active.Database.UsingTransactionCommit((tr) =>
				{
					DBDictionary nod = null;
					Xrecord rec = null;
					try
					{
						nod = tr.GetObject(Active.Database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
						if (nod != null && nod.Contains(CrossingAppName))
						{
							rec = tr.GetObject(nod.GetAt(CrossingAppName), OpenMode.ForRead) as Xrecord;
							if (rec != null)
							{
								var id = rec.ObjectId; // Have to store Id before erasing!!!
								nod.UpgradeOpen();
								nod.Remove(id);
								// The result is checked again after removal rather than assumed.
								retVal = !nod.Contains(CrossingAppName);
							}
						}
					}
					catch (Exception) { }
				});
			}
			finally
			{
				Active.Database.DisableUndoRecording(false);
			}
			return retVal;
		}

		/// <summary>
		/// Rebuilds crossings from the legacy layout: an Xrecord in the named objects dictionary
		/// whose extension dictionary holds one Xrecord per label, each carrying "Key|Value"
		/// strings in its XData. Crossings with both pipes resolved are returned; the rest go to
		/// the out list. Failures on one entry or one value are swallowed, so bad data is skipped
		/// rather than ending the import.
		/// </summary>
		private static List<IPipeCrossing> GetCrossingsFromOldLabelData(out List<IPipeCrossing> invalidCrossings)
        {
            List<IPipeCrossing> retVal = new List<IPipeCrossing>();
            List<IPipeCrossing> internalInvalidCrossings = new List<IPipeCrossing>();
            try
			{
                // Temporarily stop from using undo recording on the database.
                Active.Database.DisableUndoRecording(true);

                Active.Database.UsingTransactionCommit((tr) =>
				{
					DBDictionary nod = null;
					Xrecord rec = null;
					try
					{
						nod = tr.GetObject(Active.Database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
						if (nod != null && nod.Contains(CrossingAppName))
						{
							rec = tr.GetObject(nod.GetAt(CrossingAppName), OpenMode.ForRead) as Xrecord;
						}
					}
					catch (Exception) { }
					//If we have our dictionary
					if (rec != null)
					{
						var id = rec.ObjectId; // Have to store Id before erasing!!!
						rec = tr.GetObject(id, OpenMode.ForRead) as Xrecord;
						if (rec != null)
						{
							// Go to child dictionary containing data
							if (!rec.ExtensionDictionary.IsNull)
							{
								var childDict = tr.GetObject(rec.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
								// Each entry of the extension dictionary describes one legacy
								// label.
								var dictEnumerator = childDict.GetEnumerator();
								// Check extension dictionary contents
								while (dictEnumerator.MoveNext())
								{
									DBDictionaryEntry dictEntry = dictEnumerator.Current;
									Xrecord crossingData = tr.GetObject(dictEntry.Value, OpenMode.ForRead) as Xrecord;
									try
									{
										#region Variables
										ObjectId labelId = ObjectId.Null;

										ObjectId pipe1Id = ObjectId.Null;
										ObjectId pipe2Id = ObjectId.Null;

										Handle? corridorcSurfaceHandle = null;
										Handle? alignmentHandle = null;
										Handle? profileViewHandle = null;
										int crossingNumber = -1;
										#endregion
										// Parse all data from Xrecord XData
										foreach (var dataVal in crossingData.XData)
										{
											try
											{
												// XData type code 1001 is the registered application
												// name, which holds no "Key|Value" pair.
												if (dataVal.TypeCode != 1001)
												{
													var stringVal = (dataVal.Value as string).Split('|');
													// The value after the bar is first read as
													// hexadecimal, e.g. "Pipe1|2A" gives 42. A value
													// with non-hex characters throws here, and that
													// XData item is skipped.
													var numVal = Convert.ToInt64(stringVal[1], 16);
													switch (stringVal[0])
													{
														case "ID":
															if (numVal > 0)
															{
																labelId = GenACADFunctions.GetObjectIdFromHandle(new Handle(numVal));
																if (labelId.IsNull)
																{
																	// If the hex reading finds no object, the same text
																	// is tried as a decimal handle: "ID|100" is first
																	// tried as 256, then as 100.
																	numVal = long.Parse(stringVal[1]);
																	labelId = GenACADFunctions.GetObjectIdFromHandle(new Handle(numVal));
																}
															}
															break;
														case "Pipe1":
															if (numVal > 0)
															{
																pipe1Id = GenACADFunctions.GetObjectIdFromHandle(new Handle(numVal));
															}
															break;
														case "Pipe2":
															if (numVal > 0)
															{
																pipe2Id = GenACADFunctions.GetObjectIdFromHandle(new Handle(numVal));
															}
															break;
														case "Surface":
															if (numVal > 0)
															{
																corridorcSurfaceHandle = new Handle(numVal);
															}
															break;
														case "Alignment":
															if (numVal > 0)
															{
																alignmentHandle = new Handle(numVal);
															}
															break;
														case "PView":
															if (numVal > 0)
															{
																profileViewHandle = new Handle(numVal);
															}
															break;
														case "Number":
															// The number is read as decimal from the text, not
															// from the hex value: "Number|12" gives 12, although
															// numVal was 18.
															crossingNumber = int.Parse(stringVal[1]);
															break;
													}
												}

											}
											catch (Exception) { }
                                        }
                                        // Get the crossing parent 
                                        IPipeCrossing newCrossing = new PipeCrossing(pipe1Id, pipe2Id);
                                        // A crossing counts as valid only when both pipe handles
                                        // resolved to objects.
                                        bool isCrossingValid = (!pipe1Id.IsNull && !pipe2Id.IsNull);
                                        // Labels at the same crossing location share one crossing
                                        // from retVal, so a crossing can gather several labels.
                                        // The loop has no break, so the last matching crossing
                                        // wins.
                                        if (isCrossingValid && retVal.Any(x => x.CrossingLocation.Equals(newCrossing.CrossingLocation)))
                                        {
                                            foreach (var crossing in retVal)
                                            {
                                                if (crossing.CrossingLocation.Equals(newCrossing.CrossingLocation))
                                                {
                                                    // Fix pipe labels and crossing numbering
                                                    newCrossing = crossing;
                                                }
                                            }
                                        }

										// Setup the label parent
										var newLabel = new CrossingLabel(labelId, newCrossing,null,corridorcSurfaceHandle,alignmentHandle,profileViewHandle);
										newLabel.CrossingNumber = crossingNumber;

										// Store the label in the crossing
										newCrossing.CrossingLabels.Add(newLabel);

										// If label is valid, convert to new style
										if (isCrossingValid)
										{
											// Only labels of valid crossings are converted to the
											// style based content.
											newLabel.ConvertContentToStyle(newCrossing);

											// Save the crossing if it doesn't already exist in RetVal
											if (!retVal.Contains(newCrossing))
												retVal.Add(newCrossing);
										}
										else
										{
											// Invalid crossings are gathered without duplicates
											// and are never converted.
											if (!internalInvalidCrossings.Contains(newCrossing))
												internalInvalidCrossings.Add(newCrossing);
                                        }
									}
									catch (Exception) { }
								}
								// Delete the old crossing data
								rec.UpgradeOpen();
								// After all entries are read, the legacy Xrecord is erased in the
								// same committed transaction.
								rec.Erase();
							}
						}
					}
				});
			}
			catch (Exception) { }
			finally
			{
				// Undo recording is turned back on even when the import threw.
				Active.Database.DisableUndoRecording(false);
            }
            invalidCrossings = internalInvalidCrossings;
            return retVal;
		}

		/// <summary>
		/// Scans every multileader in the drawing for the application's XData and builds crossings
		/// from the two pipe handles stored on each. Labels at the same location are grouped under
		/// one crossing. Any style the label lacks is filled in from the styles named in the
		/// crossing label settings.
		/// </summary>
		private static List<IPipeCrossing> GetDrawnCrossingLabels()
        {
			List<IPipeCrossing> retVal = new List<IPipeCrossing>();

			// Only care about settings not being default for importing legacy labels
			var settings = MELMEVEX_PipeNetworkResources.Modules.Globals.Application.GetSettings() as Settings.SettingsCollection;
			var s = settings.GetSettingsByType(typeof(Settings.SettingsCrossingPipeLabel)) as Settings.SettingsCrossingPipeLabel;
			// Need to get the style for a shenanigans check!
			var styles = StylesCollections.CrossingLabelStylesCollection;
			// FirstOrDefault gives null when no style has the configured name or it is not a
			// CrossingLabelStyle; such a style slot on the label then stays null.
			var pStyle = styles.FirstOrDefault(x => x.Name == s.LabelStyleName) as CrossingLabelStyle;
			var cStyle = styles.FirstOrDefault(x => x.Name == s.ConflictStyleName) as CrossingLabelStyle;
			var xStyle = styles.FirstOrDefault(x => x.Name == s.ProximityStyleName) as CrossingLabelStyle;
			var yStyle = styles.FirstOrDefault(x => x.Name == s.LabelProfileStyleName) as CrossingLabelStyle;
			#region ---------------- Check for legacy labels
			TypedValue[] filterList = new TypedValue[]
			{
				new TypedValue((int)DxfCode.Start,"MULTILEADER"),
			};
			SelectionFilter mleaderFilter = new SelectionFilter(filterList);

			// SelectAll covers the whole drawing; any status other than OK leaves the result
			// empty.
			var mleaderResult = Active.Editor.SelectAll(mleaderFilter);
			if (mleaderResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
			{
				var ids = mleaderResult.Value.GetObjectIds();
				foreach (var labelId in ids)
				{
					if (labelId != ObjectId.Null)
					{
						if (GenPipeNetworkFunctions.CheckForXData(labelId
															,true
															,false
															,false
															,false
															,false
															, AppData)
						)
						{
							#region ------------ Get pipes associated with this crossing
							// General Pipe ids
							var pipe1Id = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedPipe1Handle(labelId, false, AppData));
							var pipe2Id = GenACADFunctions.GetObjectIdFromHandle(GenPipeNetworkFunctions.XDATAGetAssociatedPipe2Handle(labelId, AppData));
							// Labels whose pipe handles do not resolve to valid ids are skipped.
							if (pipe1Id.IsValid && pipe2Id.IsValid)
							{
								#region ---------------------------------------- Make a crossing out of the found data
								IPipeCrossing newCrossing = new PipeCrossing(pipe1Id, pipe2Id);

								foreach (var crossing in retVal)
								{
									if (crossing.CrossingLocation.Equals(newCrossing.CrossingLocation))
									{
										// Unlike the legacy import, the first crossing at the same
										// location is reused.
										newCrossing = crossing;
										break;
									}
								}

								var newLabel = new CrossingLabel(labelId, newCrossing);
								if (newLabel.PlanStyle == null)
									newLabel.PlanStyle = pStyle;
								if (newLabel.ConflictStyle == null)
									newLabel.ConflictStyle = cStyle;
								if (newLabel.ProximityStyle == null)
									newLabel.ProximityStyle = xStyle;
								// The non short-circuit & with ! sets a profile style only when
								// the label has none and has a profile view.
								if (newLabel.ProfileStyle == null &! newLabel.ProfileViewId.IsNull)
									newLabel.ProfileStyle = yStyle;
								// Store the label in the crossing
								newCrossing.CrossingLabels.Add(newLabel);

								#region Add to RetVal without duplicating
								if (!retVal.Contains(newCrossing))
									retVal.Add(newCrossing);
								#endregion
								#endregion
							}
							#endregion
						}
					}
				}
			}
			#endregion
			return retVal;
		}
		#endregion
	}
}
#pragma warning restore CS1591
