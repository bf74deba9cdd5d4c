using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Autodesk.Civil;
#if RELEASE2019 || RELEASE2020 || RELEASE2021 || RELEASE2022 || RELEASE2023
#else
#endif
using Autodesk.AutoCAD.Colors;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using Autodesk.AutoCAD.Geometry;
using PipeNetworkTools.UI;

using System.Xml.Serialization;

using Autodesk.AutoCAD.Colors;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

using Autodesk.AutoCAD.Windows;
#if RELEASE2019 || RELEASE2020 || RELEASE2021 || RELEASE2022 || RELEASE2023
#endif

using Autodesk.AutoCAD.GraphicsInterface;
#if RELEASE2018 || RELEASE2019 || RELEASE2020 || RELEASE2021 || RELEASE2022 || RELEASE2023
#endif

using Autodesk.AutoCAD.Windows;

#if RELEASE2019 || RELEASE2020 || RELEASE2021 || RELEASE2022 || RELEASE2023
#endif
using Autodesk.Civil.DatabaseServices;
using FlexLicense;

namespace PipeNetworkTools
{
public partial class GenPipeNetworkFunctions
{
                // provides ObjId of Profile View based on X & Y coords
        public static ObjectId GetProfileViewId(Point2d pnt)
        {
            ObjectId objIdRet = ObjectId.Null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            CivilDocument civDocument = CivilApplication.ActiveDocument;
            using (Transaction transaction = doc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alignId in civDocument.GetAlignmentIds())
                {

                    Alignment align = alignId.GetObject(OpenMode.ForRead, false) as Alignment;
                    if (align.GetProfileViewIds().Count > 0)
                    {
                        foreach (ObjectId pviewId in align.GetProfileViewIds())
                        {
                            ProfileView pvie = pviewId.GetObject(OpenMode.ForRead, false) as ProfileView;
                            if (pvie.GeometricExtents.MinPoint.X < pnt.X && pnt.X < pvie.GeometricExtents.MaxPoint.X)
                            {//PV within X range
                                if (pvie.GeometricExtents.MinPoint.Y < pnt.Y && pnt.Y <
                                    pvie.GeometricExtents.MaxPoint.Y)
                                {//PV within X & Y range
                                    objIdRet = pviewId;
                                }
                            }
                        }
                    }
				}	
			}
            return objIdRet;
	    }
        
            // adds XDATA information to pipes and wye pipes in plan
        public static void AddXdata(ObjectId objId, string pipe1Handle, string pipe2Handle, FlexLicense.FlexAppData appData,string pviewHandle = "", string surfHandle = "", string alignHandle = "", int counter = -1)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
	
            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName;
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }

                if (counter < 0)
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe1|" + pipe1Handle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe2|" + pipe2Handle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "PVIEW|" + pviewHandle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "SURF|" + surfHandle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ALIGN|" + alignHandle));
                else
                    ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe1|" + pipe1Handle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe2|" + pipe2Handle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "PVIEW|" + pviewHandle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "SURF|" + surfHandle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ALIGN|" + alignHandle),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "COUNT|" + counter.ToString()));

                tr.Commit();
            }
        }

        public static void AddCasingXdata(ObjectId objId, string pipe1Handle, string calcMethod, string length, Point3d strtPt, Point3d endPt, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName + "-PipeCasing"))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName + "-PipeCasing";
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }


                ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-PipeCasing"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe1|" + pipe1Handle),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Method|" + calcMethod),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Length|" + length),
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, strtPt),
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, endPt));

                tr.Commit();
            }
        }
        public static void AddCasingXdata(ObjectId objId, string pipe1Handle, string calcMethod, string length, Point3d strtPt, FlexLicense.FlexAppData appData)
        {
            GenPipeNetworkFunctions.AddCasingXdata(objId, pipe1Handle, calcMethod, length, strtPt, Point3d.Origin, appData);
        }
        public static void AddCasingXdata(ObjectId objId, string pipe1Handle, string calcMethod, string length, FlexLicense.FlexAppData appData)
        {
            GenPipeNetworkFunctions.AddCasingXdata(objId, pipe1Handle, calcMethod, length, Point3d.Origin, Point3d.Origin, appData);
        }

        public static void AddStructureDropXdata(ObjectId objId, string struct1Handle, string dropVal, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName + "-StructureDrop"))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName + "-StructureDrop";
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }


                ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-StructureDrop"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Drop|" + dropVal));

                tr.Commit();
            }
        }

        public static void AddPipeSlopeXdata(ObjectId objId, string struct1Handle, string pipeSlopeDec, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName + "-PipeSlope"))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName + "-PipeSlope";
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }


                ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-PipeSlope"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "PipeSlope|" + pipeSlopeDec));

                tr.Commit();
            }
        }

        public static void AddServiceXdata(ObjectId objId, string pipe1Handle, string connAdj, string connMode, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(objId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName + "-WyePipe"))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName + "-WyePipe";
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }


                ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-WyePipe"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Pipe1|" + pipe1Handle),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ConnAdj|" + connAdj),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ConnMode|" + connMode)); ;

                tr.Commit();
            }
        }

        public static void AddStructureSkipXdata(ObjectId objId, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;

                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appData.AppName + "-StructureSkip"))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = appData.AppName + "-StructureSkip";
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }


                ent.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appData.AppName + "-StructureSkip"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Skip"));

                tr.Commit();
            }
        }

        public static bool CheckForXData(ObjectId objId, bool mainApp, bool wyeApp, bool pipeSlopeApp, bool structureSkipDropApp, bool pipeCasing, FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            bool retVal = false;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForRead, false) as Autodesk.AutoCAD.DatabaseServices.Entity;
                if (mainApp && appData != null)
                {
                    using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName))
                    {
                        if (resBuffer == null)
                            retVal = false;
                        else
                            retVal = true;
                    }
                }
                if (wyeApp && appData != null)
                {
                    using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName + "-WyePipe"))
                    {
                        if (resBuffer == null)
                            retVal = false;
                        else
                            retVal = true;
                    }
                }
                if (pipeSlopeApp)
                {
                    using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName + "-PipeSlope"))
                    {
                        if (resBuffer == null)
                            retVal = false;
                        else
                            retVal = true;
                    }
                }
                if (structureSkipDropApp)
                {
                    int count = 0;
                    using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName + "-StructureSkip"))
                    {
                        if (resBuffer == null)
                        {
                            ;
                        }
                        else
                            count++;
                    }
                    using (ResultBuffer resBufferDrop = ent.GetXDataForApplication(appData.AppName + "-StructureDrop"))
                    {
                        if (resBufferDrop == null)
                        {
                            ;
                        }
                        else
                            count++;
                    }
                    if (count > 0)
                        retVal = true;
                    else
                        retVal = false;
                }
                if (pipeCasing)
                {
                    using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName + "-PipeCasing"))
                    {
                        if (resBuffer == null)
                            retVal = false;
                        else
                            retVal = true;
                    }
                }
    		}
    		
            return retVal;
	    }
        
            // upgrades XDATA from old app name to new standard which includes multiple modules
        public static void UpgradeXDATAMainApp(FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForWrite) as RegAppTable;
                if(rat.Has("Pipe Network Tools")==true && rat.Has(appData.AppName)==false)
                {
                    ((RegAppTableRecord)(rat["Pipe Network Tools"].GetObject(OpenMode.ForWrite) as RegAppTableRecord)).Name = appData.AppName;
                    tr.Commit();
                }
			}
		}		

        public static void UpgradeToCrossingLabels(FlexLicense.FlexAppData appData)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction tran = doc.TransactionManager.StartTransaction())
            {
                TypedValue[] filterList = new TypedValue[] { new TypedValue((int)DxfCode.Start, "MULTILEADER") };
                SelectionFilter filter = new SelectionFilter(filterList);
                SelectionSet allMLeaders = ed.SelectAll(filter).Value;

                if (allMLeaders == null)
                {
                    tran.Dispose();
                    return;
                }
                foreach (ObjectId objId in allMLeaders.GetObjectIds())
                {
                    if (((Autodesk.AutoCAD.DatabaseServices.Entity)objId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity).GetType() == typeof(MLeader))
                    {
                        string pipe1Handle = XDATAGetLEGACYAssociatedPipe1Handle(objId);
                        string pipe2Handle = XDATAGetLEGACYAssociatedPipe2Handle(objId);
                        string pviewHandle = XDATAGetLEGACYAssociatedPVIEWHandle(objId);
                        string surfHandle = GenSurfaceFunctions.XDATAGetLEGACYAssociatedSurfHandle(objId);
                        if (pipe1Handle == null)
                            continue;
                        //add CL app plus labels
                        GenPipeNetworkFunctions.AddXdata(objId, pipe1Handle, pipe2Handle, appData, pviewHandle,surfHandle);
                        //remove PN tools CL xdata
                        GenPipeNetworkFunctions.RemoveLegacyXDATA(objId);
                    }
                }    	
                tran.Commit();
            }
            return;
        }

        //method to upgrade service PEs to include XDATA for new app and related labels
        public static void UpgradeToServiceXData(FlexLicense.FlexAppData appData)
    	{
            //foreach pipe
            ObjectIdCollection pipeIds = GenPipeNetworkFunctions.CollectAllPipes();
    		foreach (ObjectId objId in pipeIds)
    		{
                if (GenPipeNetworkFunctions.XDATAGetAssociatedPipe1Handle(objId, false, appData) != null & GenPipeNetworkFunctions.XDATAGetAssociatedPipe2Handle(objId, appData) != null)
				{
                    //add new service app
                    GenPipeNetworkFunctions.AddServiceXdata(objId, GenPipeNetworkFunctions.XDATAGetAssociatedPipe1Handle(objId, false, appData), GenPipeNetworkFunctions.XDATAGetAssociatedPipe2Handle(objId, appData), "", appData);
                    GenPipeNetworkFunctions.RemoveXDATA(objId, appData);
                }
            }
    	}
    	
    	//provide boolean if xdata skip present
    	public static bool CheckForSkipXData(ObjectId objId, FlexLicense.FlexAppData appData)
    	{
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            GenPipeNetworkFunctions.ResolveLegacyAppName(objId, appData);

            bool skip = false;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Entity ent = objId.GetObject(OpenMode.ForRead, false) as Autodesk.AutoCAD.DatabaseServices.Entity;
                using (ResultBuffer resBuffer = ent.GetXDataForApplication(appData.AppName + "-StructureSkip"))
                {
                    if (resBuffer == null)
                        return skip;
                    foreach (TypedValue tV in resBuffer)
                    {
                        if (tV.TypeCode == (int)DxfCode.ExtendedDataAsciiString && tV.Value.ToString().Contains("Skip"))
                        {
                            skip = true; break;
                        }
                    }
                }
    		}
    		
            return skip;
	    }
	}
}
