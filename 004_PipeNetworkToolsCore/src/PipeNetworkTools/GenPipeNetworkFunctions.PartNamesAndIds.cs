/*
 * Reads names, descriptions and counts of Civil 3D pipe network parts. It also tests candidate
 * names for pipes and structures, converts elevations between a pipe's alignment reference points,
 * and maps selected IDs between plan parts and their profile view parts. Most lookups run inside
 * AutoCAD.UsingTransactionAbort on the active database and write their result into a captured
 * local. Several lookups turn a CivilException into a localized placeholder string instead of
 * throwing. The two rename methods build names from a counter template and check them with
 * CheckNameValidity. Their transactions end without a commit, so what the caller gets back is the
 * counter that worked, not a kept rename.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using PipeNetworkToolsCore.Classes;
using MELMEVEX_PipeNetworkResources.Localization;
using DBObject = Autodesk.Civil.DatabaseServices.DBObject;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Entity = Autodesk.Civil.DatabaseServices.Entity;

namespace PipeNetworkTools;

public partial class GenPipeNetworkFunctions
{
	/// <summary>
	/// Returns the part's Description. If reading it raises a CivilException, the localized
	/// NullStructure text is returned in its place.
	/// </summary>
	public static string GetPartDescription(ObjectId partID)
	{
		string n = null;
		try
		{
			// The delegate assigns the captured n. The transaction is aborted afterwards, so the
			// read leaves the database unchanged.
			AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate
			{
				Part part = partID.GetObject(OpenMode.ForRead) as Part;
				n = ((Entity)part).Description;
			});
		}
		catch (CivilException)
		{
			n = StringResources.NullStructure;
		}
		return n;
	}

	/// <summary>
	/// Copies the structure's connected pipe IDs into a new collection. A CivilException is
	/// swallowed, so the caller gets an empty collection, or whatever was copied before the
	/// failure.
	/// </summary>
	public static ObjectIdCollection GetConnectedPipes(ObjectId partID)
	{
		ObjectIdCollection retVal = new ObjectIdCollection();
		try
		{
			AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate(Transaction tr)
			{
				Structure structure = partID.GetObject(OpenMode.ForRead) as Structure;
				ObjectIdCollection objectIdCollection = structure.ConnectedPipes();
				foreach (ObjectId entityId in objectIdCollection)
				{
					retVal.Add(entityId);
				}
			});
		}
		catch (CivilException)
		{
		}
		return retVal;
	}

	/// <summary>
	/// Opens the part, then its PartFamilyId, and returns the family name. The result stays null
	/// when the ID is not a Part. A CivilException gives NullStructure.
	/// </summary>
	public static string GetPartFamilyName(ObjectId partID)
	{
		string n = null;
		try
		{
			AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate
			{
				Part part = partID.GetObject(OpenMode.ForRead) as Part;
				if (part != null)
				{
					PartFamily partFamily = part.PartFamilyId.GetObject(OpenMode.ForRead) as PartFamily;
					n = ((DBObject)partFamily).Name;
				}
			});
		}
		catch (CivilException)
		{
			n = StringResources.NullStructure;
		}
		return n;
	}

	/// <summary>
	/// Like GetPartFamilyName, but starts from a part family ID instead of a part ID.
	/// </summary>
	public static string GetFamilyNameFromId(ObjectId partFamilyId)
	{
		string n = null;
		try
		{
			AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate
			{
				PartFamily partFamily = partFamilyId.GetObject(OpenMode.ForRead) as PartFamily;
				n = ((DBObject)partFamily).Name;
			});
		}
		catch (CivilException)
		{
			n = StringResources.NullStructure;
		}
		return n;
	}

	/// <summary>
	/// Chooses an end by elevation. Upstream takes the higher end and downstream the lower.
	/// Example: start Z 10 and end Z 8 gives the start structure when upstream and the end
	/// structure when not. When both Z values are equal, both directions fall through to the end
	/// structure. If opening or reading the structure throws, for instance on an unconnected end,
	/// the result is GeneralNotConnected.
	/// </summary>
	public static string GetPipeStructureName(ObjectId pipeID, bool upstream)
	{
		string n = null;
		AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate
		{
			Pipe pipe = pipeID.GetObject(OpenMode.ForRead) as Pipe;
			if (upstream)
			{
				if (pipe.StartPoint.Z > pipe.EndPoint.Z)
				{
					try
					{
						Structure structure = pipe.StartStructureId.GetObject(OpenMode.ForRead) as Structure;
						n = ((Entity)structure).Name;
					}
					catch (Exception)
					{
						n = StringResources.GeneralNotConnected;
					}
				}
				else
				{
					try
					{
						Structure structure2 = pipe.EndStructureId.GetObject(OpenMode.ForRead) as Structure;
						n = ((Entity)structure2).Name;
					}
					catch (Exception)
					{
						n = StringResources.GeneralNotConnected;
					}
				}
			}
			else if (pipe.StartPoint.Z < pipe.EndPoint.Z)
			{
				try
				{
					Structure structure3 = pipe.StartStructureId.GetObject(OpenMode.ForRead) as Structure;
					n = ((Entity)structure3).Name;
				}
				catch (Exception)
				{
					n = StringResources.GeneralNotConnected;
				}
			}
			else
			{
				try
				{
					Structure structure4 = pipe.EndStructureId.GetObject(OpenMode.ForRead) as Structure;
					n = ((Entity)structure4).Name;
				}
				catch (Exception)
				{
					n = StringResources.GeneralNotConnected;
				}
			}
		});
		return n;
	}

	/// <summary>
	/// Matches the type exactly, so subclasses of Structure and any other entity leave the result
	/// null.
	/// </summary>
	internal static string GetStructureName(ObjectId structureId)
	{
		string name = null;
		AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate(Transaction tr)
		{
			Autodesk.AutoCAD.DatabaseServices.Entity entity = tr.GetObject(structureId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
			if (entity.GetType() == typeof(Structure))
			{
				Structure structure = entity as Structure;
				name = ((Entity)structure).Name;
			}
		});
		return name;
	}

	/// <summary>
	/// Sums the structure counts of every pipe network in the active Civil document. With no
	/// networks the result is 0.
	/// </summary>
	public static int GetNumberOfStructures()
	{
		int structCount = 0;
		AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate(Transaction tr)
		{
			foreach (ObjectId pipeNetworkId in Civil3D.Active.CivilDocument.GetPipeNetworkIds())
			{
				Network network = pipeNetworkId.GetObject(OpenMode.ForRead) as Network;
				ObjectIdCollection structureIds = network.GetStructureIds();
				structCount += structureIds.Count;
			}
		});
		return structCount;
	}

	/// <summary>
	/// Sums the pipe counts of every pipe network in the active Civil document. With no networks
	/// the result is 0.
	/// </summary>
	public static int GetNumberOfPipes()
	{
		int pipeCount = 0;
		AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, delegate(Transaction tr)
		{
			foreach (ObjectId pipeNetworkId in Civil3D.Active.CivilDocument.GetPipeNetworkIds())
			{
				Network network = pipeNetworkId.GetObject(OpenMode.ForRead) as Network;
				ObjectIdCollection pipeIds = network.GetPipeIds();
				pipeCount += pipeIds.Count;
			}
		});
		return pipeCount;
	}

	/// <summary>
	/// Replaces every "&lt;[Next Counter]&gt;" in nm with the counter formatted by the composite
	/// format pad. Example: nm "MH-&lt;[Next Counter]&gt;", pad "{0:000}" and curNum 5 give
	/// "MH-005". If anything in the try throws, such as the Name setter rejecting the name, the
	/// counter grows by incr and the loop tries again. A rejected or overlong name sets
	/// errorMessage and returns the current counter without renaming.
	/// </summary>
	public static int AttemptToRenameStructure(int structCnt, ObjectId structId, string nm, int curNum, int incr, string pad, ref string errorMessage)
	{
		int num = 0;
		int num2 = 0;
		Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		CivilDocument activeDocument = CivilApplication.ActiveDocument;
		using (Transaction transaction = database.TransactionManager.StartTransaction())
		{
			// Opens the structure for write so the Name setter can be tried. The transaction is
			// aborted later, so the name does not persist.
			Structure structure = structId.GetObject(OpenMode.ForWrite) as Structure;
			num = curNum;
			while (true)
			{
				try
				{
					string nm2 = nm.Replace("<[Next Counter]>", string.Format(pad, num));
					if (CheckNameValidity(nm2))
					{
						// The length is checked only after the character check passes, so a name
						// that is both invalid and too long reports only the character error.
						if (nm2.Length > 128)
						{
							errorMessage = string.Format(ErrorMessages.ErrorNameTooLong, Keywords.KeywordStructure);
						}
						else
						{
							((Entity)structure).Name = nm2;
						}
					}
					else
					{
						errorMessage = string.Format(ErrorMessages.ErrorNameIllegalCharacters, Keywords.KeywordStructure);
					}
					break;
				}
				catch (Exception)
				{
					// Retry budget. With structCnt 3, failures at num2 0, 1 and 2 retry, and the
					// fourth failure gives up, so at most structCnt + 1 names are tried.
					if (num2 > structCnt - 1)
					{
						errorMessage = ErrorMessages.ErrorRenameObject;
						// -100000 is the value returned to signal that no counter worked.
						num = -100000;
						break;
					}
					num += incr;
					num2++;
				}
			}
			// Discards the rename so only the working counter and any errorMessage reach the
			// caller.
			transaction.Abort();
		}
		return num;
	}

	/// <summary>
	/// Same counter and retry logic as AttemptToRenameStructure, applied to a pipe. The transaction
	/// is disposed without a commit, which in AutoCAD discards the name change.
	/// </summary>
	public static int AttemptToRenamePipe(int pipeCnt, ObjectId pipeId, string nm, int curNum, int incr, string pad, ref string errorMessage)
	{
		int num = 0;
		int num2 = 0;
		Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		CivilDocument activeDocument = CivilApplication.ActiveDocument;
		using (database.TransactionManager.StartTransaction())
		{
			Pipe pipe = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
			num = curNum;
			while (true)
			{
				try
				{
					string nm2 = nm.Replace("<[Next Counter]>", string.Format(pad, num));
					if (CheckNameValidity(nm2))
					{
						if (nm2.Length > 128)
						{
							errorMessage = string.Format(ErrorMessages.ErrorNameTooLong, Keywords.KeywordPipe);
						}
						else
						{
							((Entity)pipe).Name = nm2;
						}
					}
					else
					{
						errorMessage = string.Format(ErrorMessages.ErrorNameIllegalCharacters, Keywords.KeywordPipe);
					}
					break;
				}
				catch (Exception)
				{
					// Same budget as the structure version: up to pipeCnt + 1 names are tried
					// before the -100000 result is returned.
					if (num2 > pipeCnt - 1)
					{
						errorMessage = ErrorMessages.ErrorRenameObject;
						num = -100000;
						break;
					}
					num += incr;
					num2++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Rejects a name containing any of the thirteen characters &lt; &gt; / \ " : ; = | , * ? and
	/// the single quote. An empty string passes. An unreplaced "&lt;[Next Counter]&gt;" token fails
	/// because of its angle brackets.
	/// </summary>
	public static bool CheckNameValidity(string nm)
	{
		bool flag = true;
		if (nm.Contains("<"))
		{
			flag = false;
		}
		if (nm.Contains(">"))
		{
			flag = false;
		}
		if (nm.Contains("/"))
		{
			flag = false;
		}
		if (nm.Contains("\\"))
		{
			flag = false;
		}
		if (nm.Contains("\""))
		{
			flag = false;
		}
		if (nm.Contains(":"))
		{
			flag = false;
		}
		if (nm.Contains(";"))
		{
			flag = false;
		}
		if (nm.Contains("="))
		{
			flag = false;
		}
		if (nm.Contains("|"))
		{
			flag = false;
		}
		if (nm.Contains(","))
		{
			flag = false;
		}
		if (nm.Contains("*"))
		{
			flag = false;
		}
		if (nm.Contains("?"))
		{
			flag = false;
		}
		if (nm.Contains("'"))
		{
			flag = false;
		}
		return flag;
	}

	/// <summary>
	/// Shifts the elevation by half the inner diameter for circular pipes, or half the inner height
	/// for other shapes. The wall thickness is added for outside modes. Example: circular pipe,
	/// inner diameter 0.6, wall 0.05, input 100. inside_invert gives 99.7, outside_invert 99.65 and
	/// outside_obvert 100.35. An alignment mode not tested here leaves 0.0.
	/// </summary>
	public static double CalculatePipeInputElevation(Pipe pipe, double inputElev, Settings.Enums.AlignMode alignmode)
	{
		double retVal = 0.0;
		if (pipe.CrossSectionalShape == SweptShapeType.Circular)
		{
			if (alignmode == Settings.Enums.AlignMode.inside_crown)
			{
				retVal = inputElev;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_invert)
			{
				retVal = inputElev - pipe.InnerDiameterOrWidth / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_invert)
			{
				retVal = inputElev - pipe.InnerDiameterOrWidth / 2.0 - ((Part)pipe).WallThickness;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_obvert)
			{
				retVal = inputElev + pipe.InnerDiameterOrWidth / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_obvert)
			{
				retVal = inputElev + pipe.InnerDiameterOrWidth / 2.0 + ((Part)pipe).WallThickness;
			}
		}
		else
		{
			// For non-circular sections InnerHeight replaces InnerDiameterOrWidth, because width
			// and height can differ.
			if (alignmode == Settings.Enums.AlignMode.inside_crown)
			{
				retVal = inputElev;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_invert)
			{
				retVal = inputElev - pipe.InnerHeight / 2.0 - ((Part)pipe).WallThickness;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_invert)
			{
				retVal = inputElev - pipe.InnerHeight / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_obvert)
			{
				retVal = inputElev + pipe.InnerHeight / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_obvert)
			{
				retVal = inputElev + pipe.InnerHeight / 2.0 + ((Part)pipe).WallThickness;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Applies the opposite offsets to CalculatePipeInputElevation, so for the same pipe and mode
	/// one undoes the other. Example: diameter 0.6, wall 0.05, outside_invert, 99.65 gives back
	/// 100. inside_crown returns the value unchanged, and an untested mode gives 0.0.
	/// </summary>
	public static double CalculatePipeOutputElevation(Pipe pipe, double outputElev, Settings.Enums.AlignMode alignmode)
	{
		double retVal = 0.0;
		if (pipe.CrossSectionalShape == SweptShapeType.Circular)
		{
			if (alignmode == Settings.Enums.AlignMode.inside_crown)
			{
				retVal = outputElev;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_invert)
			{
				retVal = outputElev + pipe.InnerDiameterOrWidth / 2.0 + ((Part)pipe).WallThickness;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_invert)
			{
				retVal = outputElev + pipe.InnerDiameterOrWidth / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_obvert)
			{
				retVal = outputElev - pipe.InnerDiameterOrWidth / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_obvert)
			{
				retVal = outputElev - pipe.InnerDiameterOrWidth / 2.0 - ((Part)pipe).WallThickness;
			}
		}
		else
		{
			if (alignmode == Settings.Enums.AlignMode.inside_crown)
			{
				retVal = outputElev;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_invert)
			{
				retVal = outputElev + pipe.InnerHeight / 2.0 + ((Part)pipe).WallThickness;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_invert)
			{
				retVal = outputElev + pipe.InnerHeight / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.inside_obvert)
			{
				retVal = outputElev - pipe.InnerHeight / 2.0;
			}
			if (alignmode == Settings.Enums.AlignMode.outside_obvert)
			{
				retVal = outputElev - pipe.InnerHeight / 2.0 - ((Part)pipe).WallThickness;
			}
		}
		return retVal;
	}

	public static double GetStructureRuleDropValue(ObjectId partID)
	{
		double retVal = 0.0;
		Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		using (mdiActiveDocument.TransactionManager.StartTransaction())
		{
			(partID.GetObject(OpenMode.ForRead) as Structure).RuleSetStyleId.GetObject(OpenMode.ForRead);
		}
		return retVal;
	}

	/// <summary>
	/// Returns plan and profile IDs together. A structure or pipe adds itself followed by its
	/// ProfileViewPartId. A profile view part adds its matched plan part followed by itself. Types
	/// are matched exactly, and other entities are skipped. Duplicates appear when a plan part and
	/// its own profile part are both in the input.
	/// </summary>
	public static ObjectIdCollection GetPartIDs(ObjectIdCollection objColl)
	{
		ObjectIdCollection objectIdCollection = new ObjectIdCollection();
		Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		using (mdiActiveDocument.TransactionManager.StartTransaction())
		{
			foreach (ObjectId obj in objColl)
			{
				Autodesk.AutoCAD.DatabaseServices.Entity entity = obj.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
				if (entity.GetType() == typeof(Structure))
				{
					Structure structure = obj.GetObject(OpenMode.ForRead) as Structure;
					objectIdCollection.Add(obj);
					_ = structure.ProfileViewPartId;
					objectIdCollection.Add(structure.ProfileViewPartId);
				}
				if (entity.GetType() == typeof(Pipe))
				{
					Pipe pipe = obj.GetObject(OpenMode.ForRead) as Pipe;
					objectIdCollection.Add(obj);
					_ = pipe.ProfileViewPartId;
					objectIdCollection.Add(pipe.ProfileViewPartId);
				}
				if (entity.GetType() == typeof(ProfileViewPart))
				{
					bool outHasMatch = false;
					// The outHasMatch flag from GetPlanViewPartFromProfilePart is not inspected;
					// whatever ID that method returns is added.
					objectIdCollection.Add(GetPlanViewPartFromProfilePart(entity, ref outHasMatch));
					objectIdCollection.Add(obj);
				}
			}
			// Returning inside the using disposes the uncommitted transaction, which ends it
			// without changes.
			return objectIdCollection;
		}
	}

	/// <summary>
	/// Profile view parts contribute only their matched plan part, so the result holds plan IDs
	/// alone.
	/// </summary>
	public static ObjectIdCollection GetPlanPartIDs(ObjectIdCollection objColl)
	{
		ObjectIdCollection objectIdCollection = new ObjectIdCollection();
		Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		using (mdiActiveDocument.TransactionManager.StartTransaction())
		{
			// Structures and pipes pass through unchanged. Entities of any other type are dropped.
			// A plan part and its profile part selected together yield the plan ID twice.
			foreach (ObjectId obj in objColl)
			{
				Autodesk.AutoCAD.DatabaseServices.Entity entity = obj.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
				if (entity.GetType() == typeof(Structure))
				{
					objectIdCollection.Add(obj);
				}
				if (entity.GetType() == typeof(Pipe))
				{
					objectIdCollection.Add(obj);
				}
				if (entity.GetType() == typeof(ProfileViewPart))
				{
					bool outHasMatch = false;
					objectIdCollection.Add(GetPlanViewPartFromProfilePart(entity, ref outHasMatch));
				}
			}
			return objectIdCollection;
		}
	}

	/// <summary>
	/// Mirrors GetPlanPartIDs for the profile side. Structures and pipes are replaced by their
	/// ProfileViewPartId, and profile view parts pass through. Every other type is skipped. Each
	/// type test opens the object again in the same transaction.
	/// </summary>
	public static ObjectIdCollection GetProfilePartIDs(ObjectIdCollection objColl)
	{
		ObjectIdCollection objectIdCollection = new ObjectIdCollection();
		Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
		Database database = Application.DocumentManager.MdiActiveDocument.Database;
		using (mdiActiveDocument.TransactionManager.StartTransaction())
		{
			foreach (ObjectId obj in objColl)
			{
				if ((obj.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity).GetType() == typeof(Structure))
				{
					Structure structure = obj.GetObject(OpenMode.ForRead) as Structure;
					_ = structure.ProfileViewPartId;
					objectIdCollection.Add(structure.ProfileViewPartId);
				}
				if ((obj.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity).GetType() == typeof(Pipe))
				{
					Pipe pipe = obj.GetObject(OpenMode.ForRead) as Pipe;
					_ = pipe.ProfileViewPartId;
					objectIdCollection.Add(pipe.ProfileViewPartId);
				}
				if ((obj.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity).GetType() == typeof(ProfileViewPart))
				{
					objectIdCollection.Add(obj);
				}
			}
			return objectIdCollection;
		}
	}
}
