/*
 * Registers the AutoCAD commands of a Civil 3D pipe network add-in and implements
 * IExtensionApplication, so Initialize runs when the assembly loads and Terminate runs when it
 * unloads. Most commands follow one sequence: create the shared app object if it is missing, pass
 * a license check, read the settings file, work inside a transaction on the active drawing, then
 * write the changed settings back. Static fields hold the app object, the common software data,
 * the settings collection, the startup ribbon settings and the ribbon tab, and every command and
 * the ribbon and update-notification helpers share them. Initialize loads the startup settings,
 * hooks ribbon initialization to build the tab and show update notices, and subscribes to document
 * events that rebuild the per-drawing globals when another drawing becomes current. Terminate
 * copies the ribbon display section into the startup settings file, and the next Initialize reads
 * it from there.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.PaletteSets;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_AppCoreResources.Logging;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_PipeNetworkResources.Modules;
using Settings;
using Settings.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Path = System.IO.Path;

namespace PipeNetworkTools
{
    /// <summary>
    /// Defines Pipe Net Tools command class
    /// </summary>
    public class PipeNetworkToolsCommands : IExtensionApplication
    {
        /// <summary>
        /// Holds the drawing whose CommandWillStart event currently carries OnCommandWillStart.
        /// DocumentCollection_DocumentChanged detaches the handler from this drawing before it
        /// attaches it to the newly current one, so that path keeps the handler on one drawing at a
        /// time.
        /// </summary>
        static private Document currentDocument = null;
        /// <summary>
        /// Shared application object that holds the app data, the logger, the settings file names
        /// and the catalog path. Most commands create it only when it is null.
        /// PipeSlopeMultipleCommand, PipeSlopeThroughSystemCommand, RibCommand and the license
        /// utility commands always replace it with a new instance, so any state on the previous
        /// instance is lost at that point.
        /// </summary>
        public static PipeNetworkToolsApp appDataObject;
        /// <summary>
        /// Common software data (titles, current version, update information). It is set in
        /// Initialize and RibCommand and read by the About, Updates, ribbon and notification code,
        /// none of which creates it.
        /// </summary>
        public static Objects.AppCommon appCommon;

        /// <summary>
        /// Defines settings.xml collection
        /// </summary>
        public static SettingsCollection settingsCollection;

        /// <summary>
        /// Defines MELMEVEXSettings.xml collection that is used to determine ribbon display state and keyword/filter key setting
        /// </summary>
        public static SettingsPNTStartup settingsRibbon;
        /// <summary>
        /// Resource context built from the shared resources assembly. CreateRibbonContent builds
        /// its own local context in the same way and does not read this field.
        /// </summary>
        public static Melmevex_AutoCadRibbonCore.Objects.ResourceManagerContext appResourceContext = new(MELMEVEX_PipeNetworkResources.Properties.Resources.ResourceManager, typeof(MELMEVEX_PipeNetworkResources.Properties.Resources).Assembly);
        /// <summary>
        /// Tab that receives the panels. GetRibbonTab sets it either to the shared add-ins tab or
        /// to a new tab it creates. It stays null until CreateRibbonContent has run, and the
        /// notification helpers skip their ribbon work while it is null.
        /// </summary>
        private static Autodesk.Windows.RibbonTab melmevexRibbonTab;
        // IMPORT DLL
        // This method directly calls the Windows API, note the valid return type of int

        [DllImport("User32.dll")]
        private extern static int SetForegroundWindow(IntPtr hWnd);
        #region "Autocad Commands"

        #region "Base Commands"
        /// <summary>
        /// Displays the "About" window
        /// </summary>
        [CommandMethod("MELMEVEX_SapnAbout", CommandFlags.Session)]
        public static void AppCodeAbout()
        {
            // Creates the shared app object on first use, in case this command runs before any
            // other command has created it.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The view model is built from appCommon.software, and this command does not set
            // appCommon: Initialize or RibCommand must have run first.
            var vmAbout = new MELMEVEX_AppCoreResources.Core.VmAbout(appCommon.software);
            var dlg_about = new MELMEVEX_AppCoreResources.UI.Dlg_About(vmAbout);
            // Shows the dialog modally, owned by the AutoCAD main window. The Session flag runs
            // the command in application context, so it does not depend on a document being
            // locked.
            AcAp.ShowModalWindow(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, dlg_about, true);
        }

        /// <summary>
        /// Defines Pipe Net Tools command to assign pipe slope values
        /// This command assigns a slope to a selected pipe and has it draped over a profile
        /// </summary>
        [CommandMethod("MELMEVEX_SapnAssignPipeSlopeValues")]
        public static void AssignPipeSlopeValuesCommand()
        {
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // Forwards to the overload with the shared app data, so the command entry point and
            // any direct caller run the same code.
            AssignPipeSlopeValuesCommand(appDataObject.appData);

        }

        /// <summary>
        /// Assigns pipe slope values to selected pipes.
        /// </summary>
        /// <param name="appData">The application data used for pipe slope assignment.</param>
        public static void AssignPipeSlopeValuesCommand(FlexLicense.FlexAppData appData)
        {
            // The appData parameter supplies only the application name for the settings-read
            // error. The license check and the xdata writes use appDataObject.appData.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // GetLicense takes the app data by ref, so the license state it records lands in the
            // shared object. When it returns false, the whole command is skipped and this method
            // shows no message of its own.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                Editor myEd;
                Document myDwg;
                Database myDb;
                // The active document is read once here. Its editor and transaction manager are
                // used for all prompts and writes, so the command always acts on the drawing that
                // was current when it started.
                myDwg = AcAp.DocumentManager.MdiActiveDocument;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
                myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

                // Each run reads a fresh collection from the settings file, so edits made in the
                // settings dialog since the last run are picked up. When the read returns null,
                // the command stops after an error dialog that names the settings file.
                SettingsCollection collection = appDataObject.ReadSettings(false);
                if (collection == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }

                // The general and global sections are cast and then used without a null check, so
                // the settings file must contain both. Only the per-command section gets a default
                // when it is missing.
                SettingsGeneral settingsGeneral = (SettingsGeneral)collection.GetSettingsByType(typeof(SettingsGeneral));
                SettingsAssignPipeSlopeValues settingsAssignPSV = (SettingsAssignPipeSlopeValues)collection.GetSettingsByType(typeof(SettingsAssignPipeSlopeValues));
                SettingsGlobals settingsGlobals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));
                // When the file has no section for this command, defaults are created and
                // registered in the collection, so the later ReplaceSettings and SaveSettings
                // calls write the new section out.
                if (settingsAssignPSV == null)
                {
                    settingsAssignPSV = new SettingsAssignPipeSlopeValues();
                    collection.ReplaceSettings(settingsAssignPSV);
                }
                // The general section is the working copy for the selection keyword and filter key
                // during this run. The values start from this command's own section and are copied
                // back to it after the transaction.
                settingsGeneral.Keyword = settingsAssignPSV.Keyword;
                settingsGeneral.FilterKey = settingsAssignPSV.FilterKey;

                // An empty keyword or filter key is filled from the global settings. Each of the
                // two is checked separately, so a stored keyword is kept even when only the filter
                // key is missing.
                if (settingsGeneral.Keyword == "" || settingsGeneral.FilterKey == "")
                {
                    if (settingsGeneral.Keyword == "")
                    {
                        // With PromptForSelectionMode on, the default keyword is the string form
                        // of the global PromptSelectionMode. With it off, the network keyword is
                        // the default.
                        if (settingsGlobals.PromptForSelectionMode == true)
                        {
                            settingsGeneral.Keyword = settingsGlobals.PromptSelectionMode.ToString();
                        }
                        else
                        {
                            settingsGeneral.Keyword = Keywords.KeywordNetwork;
                        }
                    }
                    if (settingsGeneral.FilterKey == "")
                    {
                        // KeywordYes is chosen only when both PromptForSelectionFiltering is on
                        // and SelectionFiltering is Yes. For example, PromptForSelectionFiltering
                        // true with SelectionFiltering No gives KeywordNo, and
                        // PromptForSelectionFiltering false gives KeywordNo whatever
                        // SelectionFiltering holds.
                        if (settingsGlobals.PromptForSelectionFiltering == true)
                        {
                            if (settingsGlobals.SelectionFiltering == Settings.Enums.YesNo.Yes)
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordYes;
                            }
                            else
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordNo;
                            }
                        }
                        else
                        {
                            settingsGeneral.FilterKey = Keywords.KeywordNo;
                        }
                    }
                }
                // Counts the pipes that receive xdata. The count chooses between the singular and
                // the plural message after commit.
                int numSelected = 0;

                // Start the transaction
                using (Transaction tr = myDwg.TransactionManager.StartTransaction())
                {
                    // Selection options for pipes only, with the network keyword, alignments and
                    // multiple picks. The filter prompt is offered only when the global
                    // PromptForSelectionFiltering is on, and the helper gets the collection and
                    // the settings type so it can work with this command's section.
                    SelectionHelperData selHlpData = new()
                    {
                        myDwg = myDwg,
                        myEd = myEd,
                        kwordname = settingsGeneral.Keyword,
                        fwordname = settingsGeneral.FilterKey,
                        pipeOnly = true,
                        structureOnly = false,
                        pipeOrStructure = false,
                        inclSettings = false,
                        settingsTab = 0,
                        inclNetworkKeyword = true,
                        singleNetworkSelection = false,
                        inclAlignments = true,
                        inclMultiple = true,
                        SettingsType = typeof(SettingsAssignPipeSlopeValues),
                        inclFilter = settingsGlobals.PromptForSelectionFiltering,
                        settingsCollection = collection,
                    };

                    // Get the user input - structures, alignments, and/or polylines
                    ObjectIdCollection p1Collection = SelectionHelper.PrimarySelectionHelper(ref selHlpData);
                    // The helper takes the data by ref and may change the keyword and filter the
                    // user picked. Copying them back makes the user's last choice the default for
                    // the next run, but only on the success path, which saves the settings.
                    settingsGeneral.Keyword = selHlpData.kwordname;
                    settingsGeneral.FilterKey = selHlpData.fwordname;

                    // Stop if not selection has been made
                    if (p1Collection == null)
                    {
                        // No selection aborts the transaction and returns before the settings are
                        // saved, so a keyword changed during a cancelled selection is not stored.
                        tr.Abort();
                        return;
                    }

                    // Make sure the slope isn't negative
                    double sloopValue;
                    // Repeats the prompt until the value is zero or positive. For example,
                    // entering -0.02 shows the error box and asks again, while entering 0 is
                    // accepted.
                    while (true)
                    {
                        sloopValue = Convert.ToDouble(GenSelectionPrompts.PromptForSlope(myDwg, Environment.NewLine + PromptStrings.PromptEnterSlope + " (" + (settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode).ToString() + "): ", settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode, false, SlopeAcrossPipes.slopeValue, false));
                        if (sloopValue >= 0.0)
                        {
                            break;
                        }

                        // This method gives the loop no exit other than a non-negative value, so
                        // the user is prompted again after each error box.
                        _ = UiUtility.ShowMessageBoxError(MELMEVEX_PipeNetworkResources.Localization.Product.PipeNetworkTools, MessageStrings.MessageEnterSlopeAsPositive, null);
                    }

                    // Every id is read as a Pipe and its handle is used directly. This relies on
                    // the selection helper returning only pipes, which the pipeOnly option asks
                    // for.
                    foreach (ObjectId objid in p1Collection)
                    {
                        Pipe pObj = (objid.GetObject(OpenMode.ForRead) as Pipe);
                        // The slope is stored as pipe xdata under the pipe handle, as the string
                        // form of the entered value as a decimal. It is converted to the chosen
                        // slope mode only for the message.
                        GenPipeNetworkFunctions.AddPipeSlopeXdata(objid, pObj.Handle.ToString(), sloopValue.ToString(), appDataObject.appData);
                        // Incremented once for each id in the selection, so the count matches the
                        // number of pipes that received xdata.
                        numSelected++;
                    }
                    // Highlighting left on the selected entities by the selection step is cleared
                    // before the transaction commits.
                    GenACADFunctions.UnhighlightAllEntities(tr);

                    // Commit changes made to database
                    tr.Commit();
                    // A count of exactly 1 uses the singular message, and any other count,
                    // including 0, uses the plural one. The stored decimal value is converted with
                    // ConvertDecimalToSlope to the active slope mode for display only. For
                    // example, with sloopValue 0.02 the message shows ConvertDecimalToSlope(0.02,
                    // mode) followed by the mode name in brackets.
                    if (numSelected == 1)
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessagePipeSlopeAssignedSingle + " " + GenMath.ConvertDecimalToSlope(sloopValue, settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode).ToString() + "(" + (settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode).ToString() + "), " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                    else
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessagePipeSlopeAssignedMultiple + " " + GenMath.ConvertDecimalToSlope(sloopValue, settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode).ToString() + "(" + (settingsAssignPSV.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsAssignPSV.SlopeMode).ToString() + "), " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                }
                // Reached only after a committed transaction. The keyword and filter go back into
                // this command's section, both sections are replaced in the collection, and the
                // whole collection is written through SaveSettings.
                settingsAssignPSV.Keyword = settingsGeneral.Keyword;
                settingsAssignPSV.FilterKey = settingsGeneral.FilterKey;
                collection.ReplaceSettings(settingsAssignPSV, settingsGeneral);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, collection);
            }
        }

        /// <summary>
        /// Defines Pipe Net Tools command to assign structure drop values
        /// This command enables the user to assign structure drop values to a selected structure and
        /// have it honored during profile operations
        /// </summary>
        [CommandMethod("MELMEVEX_SapnAssignStructureDropValues")]
        public static void AssignStructureDropValuesCommand()
        {
            // Creates the shared app object on first use, as the other commands do.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The license check gates the whole command. When it fails, nothing is prompted,
            // changed or saved.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // Get the current document and database, and start a transaction
                Editor myEd;
                Document myDwg;
                Database myDb;
                // All later prompts and xdata writes go to the drawing that is active at this
                // point.
                myDwg = AcAp.DocumentManager.MdiActiveDocument;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
                myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

                // Reads the settings file fresh for this run. A null result ends the command after
                // the error dialog.
                SettingsCollection collection = appDataObject.ReadSettings(false);
                if (collection == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }

                // As in the slope command, the general and global sections must exist in the file,
                // and only the structure drop section gets defaults when it is missing.
                SettingsGeneral settingsGeneral = (SettingsGeneral)collection.GetSettingsByType(typeof(SettingsGeneral));
                SettingsAssignStructureDropValues settingsAssignSDV = (SettingsAssignStructureDropValues)collection.GetSettingsByType(typeof(SettingsAssignStructureDropValues));
                SettingsGlobals settingsGlobals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));

                // A missing structure drop section is created with defaults and registered, so it
                // is written out when the collection is saved.
                if (settingsAssignSDV == null)
                {
                    settingsAssignSDV = new SettingsAssignStructureDropValues();
                    collection.ReplaceSettings(settingsAssignSDV);
                }
                // The general section holds this command's stored keyword and filter key while the
                // selection runs.
                settingsGeneral.Keyword = settingsAssignSDV.Keyword;
                settingsGeneral.FilterKey = settingsAssignSDV.FilterKey;

                // The same fallback as in the slope command: an empty keyword comes from the
                // global selection mode or the network keyword, and an empty filter key becomes
                // Yes only when filtering is both prompted and set to Yes.
                if (settingsGeneral.Keyword == "" || settingsGeneral.FilterKey == "")
                {
                    if (settingsGeneral.Keyword == "")
                    {
                        if (settingsGlobals.PromptForSelectionMode == true)
                        {
                            settingsGeneral.Keyword = settingsGlobals.PromptSelectionMode.ToString();
                        }
                        else
                        {
                            settingsGeneral.Keyword = Keywords.KeywordNetwork;
                        }
                    }
                    if (settingsGeneral.FilterKey == "")
                    {
                        if (settingsGlobals.PromptForSelectionFiltering == true)
                        {
                            if (settingsGlobals.SelectionFiltering == Settings.Enums.YesNo.Yes)
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordYes;
                            }
                            else
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordNo;
                            }
                        }
                        else
                        {
                            settingsGeneral.FilterKey = Keywords.KeywordNo;
                        }
                    }
                }

                // Counts the structures that receive drop xdata, for the message after commit.
                int numSelected = 0;
                using (Transaction tr = myDwg.TransactionManager.StartTransaction())
                {
                    // Same option set as the slope command, except that only structures are
                    // accepted (structureOnly true, pipeOnly false).
                    SelectionHelperData selHlpData = new()
                    {
                        myDwg = myDwg,
                        myEd = myEd,
                        kwordname = settingsGeneral.Keyword,
                        fwordname = settingsGeneral.FilterKey,
                        pipeOnly = false,
                        structureOnly = true,
                        pipeOrStructure = false,
                        inclSettings = false,
                        settingsTab = 0,
                        inclNetworkKeyword = true,
                        singleNetworkSelection = false,
                        inclAlignments = true,
                        inclMultiple = true,
                        SettingsType = typeof(SettingsAssignStructureDropValues),
                        settingsCollection = collection,
                        inclFilter = settingsGlobals.PromptForSelectionFiltering,
                    };

                    // The helper may change the keyword and filter through the ref parameter. They
                    // are copied back right away, but they are saved only if the command reaches
                    // the end.
                    ObjectIdCollection p1Collection = SelectionHelper.PrimarySelectionHelper(ref selHlpData);
                    settingsGeneral.Keyword = selHlpData.kwordname;
                    settingsGeneral.FilterKey = selHlpData.fwordname;
                    // With no selection the transaction is aborted and the settings are not saved.
                    if (p1Collection == null)
                    {
                        tr.Abort();
                        return;
                    }

                    // The default offered is the last drop entered in this session, stored in
                    // PipeNetworkToolsGlobals.lastSetElevAdj. There is no sign check here, unlike
                    // the slope prompt, so negative drops pass through.
                    double sloopValue = GenSelectionPrompts.PromptForElevationAdjustment(myDwg, PromptStrings.PromptEnterStructureDrop + ": ", PipeNetworkToolsGlobals.lastSetElevAdj, false);
                    // Stores the value as the next default. For example, entering 0.1 here makes
                    // 0.1 the default on the next run in any drawing during this session.
                    PipeNetworkToolsGlobals.lastSetElevAdj = sloopValue;

                    // Every selected structure gets the same drop value, stored as its string form
                    // together with the structure's handle.
                    foreach (ObjectId objid in p1Collection)
                    {
                        Structure pObj = (objid.GetObject(OpenMode.ForRead) as Structure);
                        GenPipeNetworkFunctions.AddStructureDropXdata(objid, pObj.Handle.ToString(), sloopValue.ToString(), appDataObject.appData);
                        numSelected++;
                    }
                    GenACADFunctions.UnhighlightAllEntities(tr);

                    // The transaction commits after the xdata writes and the unhighlight. The
                    // message is written after the commit.
                    tr.Commit();
                    // The message shows the raw entered value, with no unit or mode conversion. A
                    // count of 1 uses the singular text, and any other count uses the plural text.
                    if (numSelected == 1)
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessageStructDropValueAssignedSingle + " " + sloopValue.ToString() + ", " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                    else
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessageStructDropValueAssignedMultiple + " " + sloopValue.ToString() + ", " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                }

                // The keyword and filter go back into the structure drop section, and both
                // sections are saved together.
                settingsAssignSDV.Keyword = settingsGeneral.Keyword;
                settingsAssignSDV.FilterKey = settingsGeneral.FilterKey;
                collection.ReplaceSettings(settingsAssignSDV, settingsGeneral);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, collection);
            }
        }

        /// <summary>
        /// Defines Pipe Net Tools command to assign structure skip setting to structures
        /// This command applies the skip option to a selected structure during profile operations
        /// </summary>
        [CommandMethod("MELMEVEX_SapnAssignStructureSkips")]
        public static void AssignStructureSkipsCommand()
        {
            // Creates the shared app object when no earlier command or Initialize has done so.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The license check gates the whole command.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // Get the current document and database, and start a transaction
                Editor myEd;
                Document myDwg;
                Database myDb;
                // The active drawing is captured once for the whole run.
                myDwg = AcAp.DocumentManager.MdiActiveDocument;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
                myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

                // Reads the settings file fresh for this run. A null result ends the command after
                // the error dialog.
                SettingsCollection collection = appDataObject.ReadSettings(false);
                if (collection == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }

                // The general and global sections are used without null checks, so the settings
                // file must contain them.
                SettingsGeneral settingsGeneral = (SettingsGeneral)collection.GetSettingsByType(typeof(SettingsGeneral));
                SettingsAssignStructureSkips settingsAssignSS = (SettingsAssignStructureSkips)collection.GetSettingsByType(typeof(SettingsAssignStructureSkips));
                SettingsGlobals settingsGlobals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));

                // A missing skip section is created with defaults so it is saved later.
                if (settingsAssignSS == null)
                {
                    settingsAssignSS = new SettingsAssignStructureSkips();
                    collection.ReplaceSettings(settingsAssignSS);
                }
                // The stored keyword and filter key of the skip section seed the selection.
                settingsGeneral.Keyword = settingsAssignSS.Keyword;
                settingsGeneral.FilterKey = settingsAssignSS.FilterKey;

                // The same empty-value fallback to global settings as in the other assign
                // commands.
                if (settingsGeneral.Keyword == "" || settingsGeneral.FilterKey == "")
                {
                    if (settingsGeneral.Keyword == "")
                    {
                        if (settingsGlobals.PromptForSelectionMode == true)
                        {
                            settingsGeneral.Keyword = settingsGlobals.PromptSelectionMode.ToString();
                        }
                        else
                        {
                            settingsGeneral.Keyword = Keywords.KeywordNetwork;
                        }
                    }
                    if (settingsGeneral.FilterKey == "")
                    {
                        if (settingsGlobals.PromptForSelectionFiltering == true)
                        {
                            if (settingsGlobals.SelectionFiltering == Settings.Enums.YesNo.Yes)
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordYes;
                            }
                            else
                            {
                                settingsGeneral.FilterKey = Keywords.KeywordNo;
                            }
                        }
                        else
                        {
                            settingsGeneral.FilterKey = Keywords.KeywordNo;
                        }
                    }
                }
                // Counts the structures marked as skipped.
                int numSelected = 0;
                using (Transaction tr = myDwg.TransactionManager.StartTransaction())
                {
                    // Selects structures only. The options match the structure drop command.
                    SelectionHelperData selHlpData = new()
                    {

                        myDwg = myDwg,
                        myEd = myEd,
                        kwordname = settingsGeneral.Keyword,
                        fwordname = settingsGeneral.FilterKey,
                        pipeOnly = false,
                        structureOnly = true,
                        pipeOrStructure = false,
                        inclSettings = false,
                        settingsTab = 0,
                        inclNetworkKeyword = true,
                        singleNetworkSelection = false,
                        inclMultiple = true,
                        inclAlignments = true,
                        SettingsType = typeof(SettingsAssignStructureSkips),
                        settingsCollection = collection,
                        inclFilter = settingsGlobals.PromptForSelectionFiltering,
                    };
                    // The user's keyword and filter choice is kept for the save at the end of the
                    // command.
                    ObjectIdCollection p1Collection = SelectionHelper.PrimarySelectionHelper(ref selHlpData);
                    settingsGeneral.Keyword = selHlpData.kwordname;
                    settingsGeneral.FilterKey = selHlpData.fwordname;

                    // A cancelled or empty selection aborts the transaction without saving the
                    // settings.
                    if (p1Collection == null)
                    {
                        tr.Abort();
                        return;
                    }

                    // No value is prompted: each selected structure simply receives skip xdata.
                    // The opened Structure object is not needed for that call.
                    foreach (ObjectId objid in p1Collection)
                    {
                        Structure pObj = (objid.GetObject(OpenMode.ForRead) as Structure);
                        GenPipeNetworkFunctions.AddStructureSkipXdata(objid, appDataObject.appData);
                        numSelected++;
                    }
                    // Highlighting is cleared before the commit, as in the other assign commands.
                    GenACADFunctions.UnhighlightAllEntities(tr);
                    tr.Commit();
                    // A count of 1 gets the singular message, and any other count gets the plural
                    // one.
                    if (numSelected == 1)
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessageSkipAssignedSingle + ", " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                    else
                    {
                        myEd.WriteMessage(Environment.NewLine + numSelected.ToString() + " " + MessageStrings.MessageSkipAssignedMultiple + ", " + MessageStrings.MessageForPipeSlopeCommands + " ");
                    }
                }

                // Copies the selection choices back and saves the full collection.
                settingsAssignSS.Keyword = settingsGeneral.Keyword;
                settingsAssignSS.FilterKey = settingsGeneral.FilterKey;
                collection.ReplaceSettings(settingsAssignSS, settingsGeneral);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, collection);
            }
        }
        /// <summary>
        /// Defines Slope Across Pipes command to open the help file.
        /// This command opens the help file through the host application's help viewer.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnHelp", CommandFlags.Session)]
        public static void AppCodeHelp()
        {
            // Creates the shared app object if no earlier call has done so.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // Help opens only when the license check passes.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // LocalPath turns the file Uri from GetHelpFileLocation into a plain file-system
                // path, which the existence check and InvokeHelp can use.
                string fileName = GetHelpFileLocation().LocalPath;

                // A missing help file shows an error box with the path that was checked, and no
                // help viewer is opened.
                if (!File.Exists(fileName))
                {
                    UiUtility.ShowMessageBoxError("Error", "Unable to locate the help file", fileName);
                    return;
                }

                // Opens the file through AutoCAD's help mechanism with an empty topic string.
                Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(fileName, "");
            }
        }

        /// <summary>
        /// Gets the path to the help file for the SlopeAcrossPipesTools.dll application
        /// </summary>
        /// <returns>Path to help file in the Resources folder of the solution</returns>
        public static Uri GetHelpFileLocation()
        {
            // This also goes two levels up from the assembly folder, to
            // <root>\Resources\MELMEVEX_SlopeAcrossPipes.html. The Uri is needed for LocalPath and
            // for the ribbon help links.
            return new Uri(Path.Combine(Directory.GetParent(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName).FullName, "Resources", "MELMEVEX_SlopeAcrossPipes.html"));
        }
        #endregion

        #region "Pipe Net Tools Palette"

        /// <summary>
        /// Defines Pipe Net Tools palette command.
        /// This command resets the contents of the Pipe Net Tools palette.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnResetPalette", CommandFlags.Session)]
        public static void PNTResetPaletteCommand()
        {
            // Creates the shared app object on first use.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // Palettes are reset only after a successful license check.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // A null palette set has not been created in this session, so there is nothing to
                // reset. Each of the two palette sets is checked on its own.
                if (PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet != null)
                {
                    PaletteSetPipeNetworkTools.ResetPalette();
                }

                if (PaletteSetSupport.SupportPaletteSet != null)
                {
                    PaletteSetSupport.ResetPalette();
                }
            }
        }

        /// <summary>
        /// Defines Pipe Net Tools palette command.
        /// This command displays the Support Palette.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnSupport", CommandFlags.Session)]
        public static void PNTSupportCommand()
        {
            // Creates the shared app object on first use.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The Support palette opens only when the license check passes.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                PaletteSetSupport.ShowSupportPalette();
            }
        }

        #endregion

        #region "Ribbon Methods"
        /// <summary>
        /// Toggles the display of the ribbon at startup
        /// </summary>
        [CommandMethod("MELMEVEX_SapnRibbon", CommandFlags.Session)]
        public void RibCommand()
        {
            // Get the current document and database, and start a transaction
            Document myDwg;
            Database myDb;
            Editor myEd;

            // The active drawing is read here, although the toggle below does not depend on it.
            myDwg = AcAp.DocumentManager.MdiActiveDocument;
            myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
            myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

            // Always replaces the shared app object and appCommon with new instances, so this
            // command works even if Initialize did not set appCommon.
            appDataObject = new PipeNetworkToolsApp();
            appCommon = new Objects.AppCommon(appDataObject.appData);

            // Stores the result in the static settingsCollection, which the ribbon notification
            // helpers also use.
            settingsCollection = appDataObject.ReadSettings(true);
            if (settingsCollection == null)
            {
                _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                return;
            }
            // Reads the startup ribbon section, and creates and registers defaults when the file
            // has none.
            settingsRibbon = settingsCollection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;

            if (settingsRibbon == null)
            {
                settingsRibbon = new SettingsPNTStartup();
                settingsCollection.ReplaceSettings(settingsRibbon);
            }

            // Flips the tab's visibility: visible becomes hidden and hidden becomes visible. This
            // relies on CreateRibbonContent having set melmevexRibbonTab, and the new state is not
            // written to the settings file here.
            if (melmevexRibbonTab.IsVisible == true)
            {
                melmevexRibbonTab.IsVisible = false;
                return;
            }
            else
            {
                melmevexRibbonTab.IsVisible = true;
            }
        }

        /// <summary>
        /// Allows the user to determine if updates are available and displays an update popup dialog.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnUpdates", CommandFlags.Session)]
        public void RibUpdates()
        {

            // Both branches open the same updates dialog. Only the description text differs,
            // depending on whether appCommon reports an available update.
            if (appCommon.software.Updates.UpdateAvailable == true)
            {
                MELMEVEX_AppCoreResources.Core.UiUtility.ShowUpdates(appCommon.software, Commands.Btn_Updates_DescriptionOutdated);
            }
            else
            {
                MELMEVEX_AppCoreResources.Core.UiUtility.ShowUpdates(appCommon.software, Commands.Btn_Updates_DescriptionCurrent);
            }
        }

        /// <summary>
        /// Toggles the update notification for a new version being available on.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnToggleUpdateIdentifier", CommandFlags.Session)]
        public void RibToggleUpdateIdentifier()
        {
            // Passing false makes RibbonToggleVersionUpdates use the command-time notification
            // call instead of the startup one.
            RibbonToggleVersionUpdates(false);
        }

        /// <summary>
        /// Defines FAS Tools command that manages extended settings.xml files
        /// </summary>
        [CommandMethod("MELMEVEX_SapnExtendedSettingsManager", CommandFlags.Session)]
        public static void SAPExtendedSettingsManagerCommand()
        {
            // Creates the shared app object on first use.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The palette opens only after a successful license check.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // The settings are read only to confirm the file is readable. The collection
                // itself is not passed to the palette.
                var settings = appDataObject.ReadSettings(false);
                if (settings == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }

                // Shows the palette with the slope catalog path and then makes its slope
                // assignment section visible, so that section is visible whenever this command
                // opens the palette.
                PaletteSetPipeNetworkTools.ShowPNTPalette(appDataObject.SlopeCatalogPath);
                PaletteSetPipeNetworkTools.ChangeSlopeAssignmentVisibility(true);
            }
        }

        /// <summary>
        /// Manages updates to the settings.xml file
        /// </summary>
        [CommandMethod("MELMEVEX_SapnSettings", CommandFlags.Session)]
        public static void SettingsCommand()
        {
            // Creates the shared app object on first use.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // The settings dialog opens only after a successful license check.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // This local collection hides the static settingsCollection field, so the dialog
                // edits and the save act on a fresh copy read from the file.
                SettingsCollection settingsCollection = appDataObject.ReadSettings(false);
                if (settingsCollection == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }
                // The dialog returns a nullable bool, and only true leads to a save. False or null
                // drops every edit made in the dialog.
                bool? result = Objects.DialogHelper.ShowSettings(settingsCollection);
                if (result == true)
                {
                    SettingsGlobals sg;
                    // When the global section is present, UIDwgInit is set to true before the
                    // save. A missing global section only skips this flag, and the rest is still
                    // saved.
                    sg = settingsCollection.GetSettingsByType(typeof(SettingsGlobals)) as SettingsGlobals;
                    if (sg != null)
                    {
                        sg.UIDwgInit = true;
                    }
                    GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
                }
            }
        }
        #endregion

        #region "Slope Across Pipes Processing"
        /// <summary>
        /// SlopeAcrossPIpesUser command that processes a pipe(s) over a profile(s).
        /// Single pipe is allowed to be selected.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnPipeSlopeSingleExt")]
        public static void PipeSlopeSingleCommand()
        {
            // Creates the shared app object on first use.
            if (appDataObject == null)
            {
                appDataObject = new PipeNetworkToolsApp();
            }

            // Everything below, including the settings save, runs only after a successful license
            // check.
            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                // Reads the settings file fresh for this run. A null result ends the command after
                // the error dialog.
                SettingsCollection settingsCollection = appDataObject.ReadSettings(false);

                if (settingsCollection == null)
                {
                    _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                    return;
                }

                // The single and multiple commands share one settings section. This command uses
                // its Single_kWord value, and PipeSlopeMultipleCommand uses Multi_kWord.
                SettingsPipeSlopeSingleMultiple settingsPSS = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
                SettingsGlobals settingsGlobals = (SettingsGlobals)settingsCollection.GetSettingsByType(typeof(SettingsGlobals));

                // A missing shared section is created with defaults and registered.
                if (settingsPSS == null)
                {
                    settingsPSS = new SettingsPipeSlopeSingleMultiple();
                    settingsCollection.ReplaceSettings(settingsPSS);
                }

                Editor myEd;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;

                // A drawing without pipe networks gets only a message, but the settings are still
                // replaced and saved after this branch.
                if (GenPipeNetworkFunctions.CheckForPipeNetworks() == true)
                {
                    // Catalog check and warning, based on the settings, before any mode prompt.
                    GenPipeNetworkFunctions.CheckAndWarnOnSlopeCatalog(settingsCollection);

                    // Choosing Settings opens the settings dialog and shows the mode prompt again.
                    // Slope or Elevations runs the matching routine once and leaves the loop. Any
                    // other result, such as a cancelled prompt, leaves the loop without running
                    // either routine.
                    while (true)
                    {
                        PromptKeywordOptions pKeyOpts = new("")
                        {
                            Message = PromptStrings.PromptSelectMode + ": ",
                            AllowNone = false
                        };

                        pKeyOpts.Keywords.Add(Keywords.KeywordSlope);
                        pKeyOpts.Keywords.Add(Keywords.KeywordElevations);
                        pKeyOpts.Keywords.Add(Keywords.KeywordSettings);
                        // The default keyword is the one chosen last time, if it is still in the
                        // list. Otherwise the first keyword, Slope, becomes the default. For
                        // example, a stored value that matches no keyword falls back to Slope.
                        if (GenSelectionPrompts.CheckKeyWordListForValue(pKeyOpts.Keywords, settingsPSS.Single_kWord) == true)
                        {
                            pKeyOpts.Keywords.Default = settingsPSS.Single_kWord;
                        }
                        else
                        {
                            pKeyOpts.Keywords.Default = pKeyOpts.Keywords[0].DisplayName;
                        }

                        // AllowNone is false, so pressing Enter with no input is not accepted as
                        // an empty answer.
                        PromptResult pKeyRes = myEd.GetKeywords(pKeyOpts);
                        if (pKeyRes.StringResult == Keywords.KeywordSlope)
                        {
                            settingsPSS.Single_kWord = pKeyRes.StringResult;
                            // The align mode is the global AlignPipesMode when AlignModeUseGlobals
                            // is set, and otherwise this section's ElevationMode. The slope mode
                            // is chosen the same way. For example, AlignModeUseGlobals false with
                            // ElevationMode X passes X, whatever the global setting holds.
                            SlopeAcrossPipes.PipeSlopeWithProfileBySlope(settingsPSS.AlignModeUseGlobals == true ? settingsGlobals.AlignPipesMode : settingsPSS.ElevationMode, settingsPSS.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsPSS.SlopeMode, appDataObject.appData, settingsCollection, appDataObject.SlopeCatalogPath);
                        }
                        if (pKeyRes.StringResult == Keywords.KeywordElevations)
                        {
                            settingsPSS.Single_kWord = pKeyRes.StringResult;
                            // Same mode choice as for Slope, but the routine works by elevations.
                            SlopeAcrossPipes.PipeSlopeWithProfileByElevation(settingsPSS.AlignModeUseGlobals == true ? settingsGlobals.AlignPipesMode : settingsPSS.ElevationMode, settingsPSS.SlopeModeUseGlobals == true ? settingsGlobals.SlopeMode : settingsPSS.SlopeMode, appDataObject.appData, settingsCollection, appDataObject.SlopeCatalogPath);
                        }
                        if (pKeyRes.StringResult == Keywords.KeywordSettings)
                        {
                            // Settings changed in the dialog go into the same collection object,
                            // so the next pass of the loop and the final save see them. The
                            // dialog's result is ignored here.
                            _ = Objects.DialogHelper.ShowSettings(settingsCollection);
                            continue;
                        }

                        break;
                    }
                }
                else
                {
                    myEd.WriteMessage(Environment.NewLine + StringResources.NoPipeNetworksInDrawing);
                }
                // The section, including the updated Single_kWord, is saved on every path past the
                // license check, even when no networks were found.
                settingsCollection.ReplaceSettings(settingsPSS);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
            }
        }

        /// <summary>
        /// SlopeAcrossPIpesUser command that processes a pipe(s) over a profile(s).
        /// Multiple PIpes are allowed to be selected.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnPipeSlopeMultipleExt")]
        public static void PipeSlopeMultipleCommand()
        {
            // Always creates a new app object, and does not reuse the shared one.
            appDataObject = new PipeNetworkToolsApp();

            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                SettingsCollection settingsCollection = appDataObject.ReadSettings(false);
                // The single and multiple commands share this settings section. Here Multi_kWord
                // holds the last choice.
                SettingsPipeSlopeSingleMultiple settingsPSM = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
                SettingsGlobals settingsGlobals = (SettingsGlobals)settingsCollection.GetSettingsByType(typeof(SettingsGlobals));

                // Defaults are created and registered when the section is missing.
                if (settingsPSM == null)
                {
                    settingsPSM = new SettingsPipeSlopeSingleMultiple();
                    settingsCollection.ReplaceSettings(settingsPSM);
                }

                Editor myEd;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;

                // No networks in the drawing only prints a message. The settings are still saved
                // afterwards.
                if (GenPipeNetworkFunctions.CheckForPipeNetworks() == true)
                {
                    // Catalog check and warning, based on the settings, before any mode prompt.
                    GenPipeNetworkFunctions.CheckAndWarnOnSlopeCatalog(settingsCollection);

                    AlignMode saveAlignMode;
                    SlopeMode saveSlopeMode;
                    while (true)
                    {
                        PromptKeywordOptions pKeyOpts = new("")
                        {
                            Message = PromptStrings.PromptSelectMode + ": ",
                            AllowNone = false
                        };

                        pKeyOpts.Keywords.Add(Keywords.KeywordSlope);
                        pKeyOpts.Keywords.Add(Keywords.KeywordElevations);
                        pKeyOpts.Keywords.Add(Keywords.KeywordSettings);
                        // The last multiple-mode choice becomes the default when it is still a
                        // listed keyword. Otherwise the first keyword, Slope, is the default.
                        if (GenSelectionPrompts.CheckKeyWordListForValue(pKeyOpts.Keywords, settingsPSM.Multi_kWord) == true)
                        {
                            pKeyOpts.Keywords.Default = settingsPSM.Multi_kWord;
                        }
                        else
                        {
                            pKeyOpts.Keywords.Default = pKeyOpts.Keywords[0].DisplayName;
                        }

                        PromptResult pKeyRes = myEd.GetKeywords(pKeyOpts);
                        // The command's own modes are captured on each pass, then replaced by the
                        // global ones when the UseGlobals flags are set. MultiplePrompt receives
                        // only the collection, so this is how it sees the effective modes.
                        saveAlignMode = settingsPSM.ElevationMode;
                        saveSlopeMode = settingsPSM.SlopeMode;
                        if (settingsPSM.AlignModeUseGlobals == true)
                        {
                            settingsPSM.ElevationMode = settingsGlobals.AlignPipesMode;
                        }
                        if (settingsPSM.SlopeModeUseGlobals == true)
                        {
                            settingsPSM.SlopeMode = settingsGlobals.SlopeMode;
                        }
                        // Slope and Elevations only record the choice here. The actual work runs
                        // in MultiplePrompt after the loop.
                        if (pKeyRes.StringResult == Keywords.KeywordSlope)
                        {
                            settingsPSM.Multi_kWord = pKeyRes.StringResult;
                        }
                        if (pKeyRes.StringResult == Keywords.KeywordElevations)
                        {
                            settingsPSM.Multi_kWord = pKeyRes.StringResult;
                        }
                        if (pKeyRes.StringResult == Keywords.KeywordSettings)
                        {
                            // Opens the settings dialog on the same collection and shows the mode
                            // prompt again.
                            _ = Objects.DialogHelper.ShowSettings(settingsCollection);
                            continue;
                        }

                        break;
                    }

                    // Runs once the loop ends, whatever keyword ended it. Afterwards the captured
                    // modes are restored, so the global modes that were written into the section
                    // are not saved as the command's own values.
                    SlopeAcrossPipes.MultiplePrompt(settingsCollection, appDataObject.appData, appDataObject.SlopeCatalogPath);
                    settingsPSM.ElevationMode = saveAlignMode;
                    settingsPSM.SlopeMode = saveSlopeMode;
                }
                else
                {
                    myEd.WriteMessage(Environment.NewLine + StringResources.NoPipeNetworksInDrawing);
                }
                // The section is saved on every path past the license check.
                settingsCollection.ReplaceSettings(settingsPSM);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
            }
        }

        /// <summary>
        /// SlopeAcrossPipesUser command that processes a pipe(s) over a profile(s)
        /// </summary>
        [CommandMethod("MELMEVEX_SapnBranchingPipeSlopes")]
        public static void PipeSlopeThroughSystemCommand()
        {
            // Always creates a new app object for this run.
            appDataObject = new PipeNetworkToolsApp();

            if (MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram.GetLicense(ref appDataObject.appData) == true)
            {
                SettingsCollection settingsCollection = appDataObject.ReadSettings(false);
                // The single and multiple commands' shared settings section also supplies the
                // options for this command.
                SettingsPipeSlopeSingleMultiple settingsPS = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
                SettingsGlobals settingsGlobals = (SettingsGlobals)settingsCollection.GetSettingsByType(typeof(SettingsGlobals));

                // Defaults are created and registered when the section is missing.
                if (settingsPS == null)
                {
                    settingsPS = new SettingsPipeSlopeSingleMultiple();
                    settingsCollection.ReplaceSettings(settingsPS);
                }

                Editor myEd;
                myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;

                // Without pipe networks, only a message is printed, but the settings are still
                // saved.
                if (GenPipeNetworkFunctions.CheckForPipeNetworks() == true)
                {
                    GenPipeNetworkFunctions.CheckAndWarnOnSlopeCatalog(settingsCollection);

                    // The mode is the enum's zero value, and it is passed unchanged to
                    // SelectApplyFromLowPoint.
                    PipeNetworkToolsCore.Enums.LowPartSystemMode lowPartSystemMode = 0;
                    // The section object is passed by reference, so any change the routine makes
                    // to it is what gets saved after this branch.
                    SlopeAcrossPipes.SelectApplyFromLowPoint(appDataObject.appData, settingsCollection, settingsGlobals, settingsPS, lowPartSystemMode);
                }
                else
                {
                    myEd.WriteMessage(Environment.NewLine + StringResources.NoPipeNetworksInDrawing);
                }
                settingsCollection.ReplaceSettings(settingsPS);
                GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
            }
        }

        #endregion

        #endregion

        #region "Ribbon Methods"

        /// <summary>
        /// Gets the app path based on the relative locationo of the provided app file name
        /// </summary>
        /// <param name="folderName">Folder name where exe is located in</param>
        /// <param name="appFileName">Name of the exe file</param>
        /// <returns>Full path of the exe file</returns>
        private static string GetAppPath(string folderName, string appFileName)
        {
            // Goes two levels up from the assembly folder and then into Licensing\<folderName>.
            // For example, an assembly in R\X\Y gives R\Licensing\Network\<appFileName>.
            return Path.Combine(Directory.GetParent(Directory.GetParent(AssemblyDirectory).FullName).FullName, "Licensing", folderName, appFileName);
        }

        /// <summary>
        /// Initializes application settings and commands.
        /// </summary>
        public void Initialize()
        {
            // The license program object is created first, because every command's GetLicense call
            // goes through this global.
            MELMEVEX_PipeNetworkResources.Modules.Globals.FlexAppProgram = new FlexLicense.FlexAppProgram();
            // Builds the shared app object and then appCommon from its app data, logging each step
            // at debug level.
            appDataObject = new PipeNetworkToolsApp();
            appDataObject.appLogger.Log(LogType.Debug, "Initialize", "AppDataObject Created");
            appCommon = new Objects.AppCommon(appDataObject.appData);
            appDataObject.appLogger.Log(LogType.Debug, "Initialize", "AppCommonObject Created");

            // Fills the resource globals with the app data, an empty drawing wrapper, an
            // application object carrying the settings file name, and a logger. Other modules read
            // these globals.
            MELMEVEX_PipeNetworkResources.Modules.Globals.AppData = appDataObject.appData;
            MELMEVEX_PipeNetworkResources.Modules.Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing();
            MELMEVEX_PipeNetworkResources.Modules.Globals.Application = new PipeNetworkToolsCore.Objects.Application(appCommon, appDataObject.appData)
            {
                SettingsFileName = appDataObject.settingsFileName
            };
            MELMEVEX_PipeNetworkResources.Modules.Globals.Logger = new MELMEVEX_Logger.Logger();

            /* Settings loaded at start up are used to determine if the ribbon is shown or not.*/
            if (!File.Exists(Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsFileName)))
            {
                // No main settings file yet, so the ribbon display state has to come from the
                // startup settings file instead.
                appDataObject.appLogger.Log(LogType.Debug, "Initialize", "Settings.xml doesn't exist, looking for StartupSettings.xml");
                // The collection only carries the startup file name. LoadSettings replaces it with
                // what ReadSettings returns for that name.
                SettingsCollection collection = new()
                {
                    FileName = Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)
                };
                if (File.Exists(Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)))
                {
                    appDataObject.appLogger.Log(LogType.Debug, "Initialize", "StartupSettings.xml exists, setting it as the source for ribbon display control");
                    // LoadSettings already sets settingsRibbon from the collection it reads. The
                    // next line reads it again from the same returned collection.
                    _ = LoadSettings(ref collection);
                    settingsRibbon = collection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;
                }
                else
                {
                    // The startup file is absent, but LoadSettings still reads using the startup
                    // file name, and the ribbon section found there seeds a new file.
                    appDataObject.appLogger.Log(LogType.Debug, "Initialize", "StartupSettings.xml does not exist, creating it");
                    _ = LoadSettings(ref collection);
                    settingsRibbon = collection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;
                    // A fresh collection receives only the ribbon section, so the startup file
                    // that gets written holds that section alone.
                    collection = new SettingsCollection
                    {
                        FileName = Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)
                    };
                    collection.ReplaceSettings(settingsRibbon);
                    // Writes to the collection's FileName, which is the startup settings path.
                    collection.WriteSettingsFile();
                }
            }
            else
            {
                // The main settings file exists. The static collection is created for that path,
                // or retargeted to it if it already exists, and then loaded.
                if (settingsCollection == null)
                {
                    settingsCollection = new SettingsCollection(Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsFileName));
                }
                else
                {
                    settingsCollection.FileName = Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsFileName);
                }

                // Loading also sets settingsRibbon as a side effect, and the ribbon decision below
                // depends on that.
                _ = LoadSettings(ref settingsCollection);
            }

            /* Register a ribbon override for the tab and panels in this installation.*/
            Autodesk.AutoCAD.Ribbon.Extensions.RibbonEventManager.InitializeRibbon += new Autodesk.AutoCAD.Ribbon.Extensions.RibbonStateEventHandler(LoadMyRibbonContent);
            // Subscribes to the document collection events that keep the per-drawing globals in
            // step with the current drawing.
            AddDocumentEvents();

            /*Support methods to toggle updates individually.*/
            if (settingsRibbon != null) // The ribbon is not always initialized when LISP or VBA is used to load the application creating a runtime error
            {
                // The updates handler is added only when ShowRibbon is true. Multicast handlers
                // run in subscription order, so LoadMyRibbonContent, which is always subscribed
                // first, builds the tab before LoadRibbonUpdates uses it.
                if (settingsRibbon.ShowRibbon == true)
                {
                    appDataObject.appLogger.Log(LogType.Debug, "Initialize", "Ribbon set to show; initializing ribbon");

                    Autodesk.AutoCAD.Ribbon.Extensions.RibbonEventManager.InitializeRibbon += new Autodesk.AutoCAD.Ribbon.Extensions.RibbonStateEventHandler(LoadRibbonUpdates);


                }
                else
                {
                    appDataObject.appLogger.Log(LogType.Debug, "Initialize", "Ribbon set to not show; ribbon will not be displayed");
                }
            }
        }

        /// <summary>
        /// Terminates the application and performs cleanup.
        /// </summary>
        public void Terminate()
        {
            /* Write the ribbon display settings to the startup settings file.*/
            settingsCollection = appDataObject.ReadSettings(false);
            // Takes only the startup ribbon section out of the full settings just read from file.
            SettingsPNTStartup melmevexSettings = settingsCollection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;

            // Replaces the static collection with a new one aimed at the startup file, so the
            // written file holds only the ribbon section.
            settingsCollection = new SettingsCollection
            {
                FileName = Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)
            };
            settingsCollection.ReplaceSettings(melmevexSettings);
            // Writes the startup file, which Initialize reads on the next load when the main
            // settings file is missing.
            settingsCollection.WriteSettingsFile();
        }

        /// <summary>
        /// Loads the settings from the specified Settings.xml file into the provided collection.
        /// </summary>
        /// <param name="collection">The settings collection to load settings into.</param>
        /// <returns>True if the settings were successfully loaded, otherwise false.</returns>
        public static bool LoadSettings(ref SettingsCollection collection)
        {
            // Logs the start of the read at debug level.
            appDataObject.appLogger.Log(LogType.Debug, "LoadSettings", "Reading Settings");
            // A null collection reads the default settings file. Otherwise the file named by the
            // collection is read again. Either way the caller's reference is replaced by a new
            // object.
            if (collection == null)
            {
                collection = appDataObject.ReadSettings(true);
            }
            else
            {
                collection = appDataObject.ReadSettings(true, collection.FileName);
            }
            // On a failed read the caller's reference is now null. The failure is logged, an error
            // dialog is shown, and false is returned.
            if (collection == null)
            {
                appDataObject.appLogger.Log(LogType.Debug, "LoadSettings", MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings + Environment.NewLine + string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName));
                _ = UiUtility.ShowMessageBoxError(appDataObject.appData.AppName, MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings, string.Format(MELMEVEX_AppCoreResources.Localization.Translation.Error_ReadingSettings_Resolution, appDataObject.settingsFileName), null);
                return false;
            }
            // Refreshes the static settingsRibbon from the loaded collection, so every successful
            // load also updates the ribbon settings.
            settingsRibbon = collection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;
            appDataObject.appLogger.Log(LogType.Debug, "LoadSettings", "Settings successfully read");
            return true;
        }

        /// <summary>
        /// Loads the main ribbon content if it is not already created.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Ribbon state event arguments.</param>
        private void LoadMyRibbonContent(object sender, Autodesk.AutoCAD.Ribbon.Extensions.RibbonStateEventArgs e)
        {
            // Looks for a tab with this id on the ribbon that raised the event.
            string ribbonId = GetRibbonTabId();
            bool hasRibbon = false;
            // Scans every tab and does not stop at the first match, which only sets the flag.
            foreach (Autodesk.Windows.RibbonTab rt in e.RibbonControl.Tabs)
            {
                if (rt.Id == ribbonId)
                {
                    hasRibbon = true;
                }
            }

            // No tab with this id means the content is built. When GetRibbonTab reused the add-ins
            // tab, whose id may differ, this runs again on each ribbon initialization, and the
            // panel-title check in CreateRibbonContent keeps panels from being added twice.
            if (!hasRibbon)
            {
                CreateRibbonContent();
            }
        }

        /// <summary>
        /// Loads the ribbon updates when the ribbon is initialized.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Ribbon state event arguments.</param>
        private void LoadRibbonUpdates(object sender, Autodesk.AutoCAD.Ribbon.Extensions.RibbonStateEventArgs e)
        {
            // Shows the product update notice first, then applies the startup variant of the
            // command-update toggle.
            RibbonShowVersionUpdates();
            RibbonToggleVersionUpdates(true);
        }

        /// <summary>
        /// Creates the ribbon content and adds it to the ribbon control.
        /// </summary>
        internal void CreateRibbonContent()
        {
            // A local resource context built in the same way as the static field.
            Melmevex_AutoCadRibbonCore.Objects.ResourceManagerContext resourceContext = new(MELMEVEX_PipeNetworkResources.Properties.Resources.ResourceManager, typeof(MELMEVEX_PipeNetworkResources.Properties.Resources).Assembly);
            List<Autodesk.Windows.RibbonPanelSource> sources = [];

            // The about panel is built with the "Sapn" prefix, the software long title and the
            // help Uri. The slope panel is then built from it, and only the slope panel goes into
            // the list.
            Autodesk.Windows.RibbonPanelSource aboutSource = TelteVio.Panels.CommonAppPanels.CreateAboutPanel(resourceContext, "Sapn", appCommon.software.LongTitle, GetHelpFileLocation(), true, true);
            Autodesk.Windows.RibbonPanelSource slopeAcrossPipesPanelSource = TelteVio.Panels.SlopeAcrossPipesPanels.CreateSlopeAcrossPipesPanel(resourceContext, aboutSource, "Sapn", GetHelpFileLocation());

            sources.Add(slopeAcrossPipesPanelSource);

            // The shared add-ins tab is reused if it exists. Otherwise a new tab is built and
            // added to the ribbon control.
            GetRibbonTab();
            // With no tab available, nothing is added.
            if (melmevexRibbonTab != null)
            {
                foreach (Autodesk.Windows.RibbonPanelSource rps in sources)
                {
                    // A wrapper panel is created for each source, but it is added only when the
                    // tab has no panel with the same title yet.
                    Autodesk.Windows.RibbonPanel ribbonPanel = new()
                    {
                        Source = rps
                    };
                    // Panels are matched by source title, so a second build never duplicates a
                    // panel.
                    if (Melmevex_AutoCadRibbonCore.RibbonHelpers.Panels.DoesTabContainPanelName(melmevexRibbonTab, rps.Title) == false)
                    {
                        melmevexRibbonTab.Panels.Add(ribbonPanel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ribbon tab for the application.
        /// </summary>
        internal void GetRibbonTab()
        {
            // Prefers the shared add-ins tab when the helper finds one.
            Autodesk.Windows.RibbonTab tab = Melmevex_AutoCadRibbonCore.RibbonHelpers.Tabs.GetAddInsRibbonTab();
            if (tab != null)
            {
                melmevexRibbonTab = tab;
            }
            else
            {
                // Otherwise creates a tab with this class's id, name and title.
                melmevexRibbonTab = new Autodesk.Windows.RibbonTab();
                melmevexRibbonTab.Id = GetRibbonTabId();
                melmevexRibbonTab.Name = GetRibbonTabName();
                melmevexRibbonTab.Title = GetRibbonTabTitle();
                // When the ribbon does not exist yet, the null-conditional skips adding the tab,
                // but melmevexRibbonTab still refers to the new tab.
                Autodesk.Windows.ComponentManager.Ribbon?.Tabs.Add(melmevexRibbonTab);
            }
        }

        /// <summary>
        /// Gets the name of the ribbon tab.
        /// </summary>
        /// <returns>Name of the ribbon tab.</returns>
        internal string GetRibbonTabName()
        {
            // The same resource string serves as both name and title.
            return Commands.RibbonNameSap;
        }

        /// <summary>
        /// Gets the ID of the ribbon tab.
        /// </summary>
        /// <returns>ID of the ribbon tab.</returns>
        internal string GetRibbonTabId()
        {
            // LoadMyRibbonContent compares tab ids against this value to decide whether content
            // must be built.
            return "SapnRibbon";
        }

        /// <summary>
        /// Gets the title of the ribbon tab.
        /// </summary>
        /// <returns>Title of the ribbon tab.</returns>
        internal string GetRibbonTabTitle()
        {
            // Returns the same string as GetRibbonTabName.
            return Commands.RibbonNameSap;
        }

        /// <summary>
        /// Toggles the visibility of version updates in the ribbon.
        /// </summary>
        /// <param name="startup">Indicates whether this method is called during startup.</param>
        public static void RibbonToggleVersionUpdates(bool startup)
        {
            // Loads the settings lazily when the static collection or the ribbon section is
            // missing. A failed load ends the method silently, because LoadSettings has already
            // shown the error.
            if (settingsCollection == null || settingsRibbon == null)
            {
                if (LoadSettings(ref settingsCollection) == false)
                {
                    return;
                }
            }

            // Without a ribbon tab, nothing is toggled and nothing is written.
            if (melmevexRibbonTab != null)
            {
                // Sets ShowCommandUpdates to the opposite of the current ribbon state: on becomes
                // off and off becomes on.
                if (Melmevex_AutoCadRibbonNotifications.Notifications.AreCommandUpdatesOn(appDataObject.installationPath, appDataObject.appData.AppName, melmevexRibbonTab) == true)
                {
                    settingsRibbon.ShowCommandUpdates = false;
                }
                else
                {
                    settingsRibbon.ShowCommandUpdates = true;
                }

                // Copies the values into locals because C# cannot pass properties by ref. The
                // notification calls may change them, and they are written back afterwards.
                string ribbonSavedVersion = settingsRibbon.RibbonSavedVersion;
                DateTime newUpdatesFirstSeen = settingsRibbon.NewUpdatesFirstSeen;
                bool showCommandUpdates = settingsRibbon.ShowCommandUpdates;
                // At startup the startup notification routine runs. From a command, the command
                // routine runs with the same arguments.
                if (startup == true)
                {
                    Melmevex_AutoCadRibbonNotifications.Notifications.NotifyOfCommandUpdateStartup(appDataObject.installationPath, appCommon.software.CurrentVersion, appDataObject.appData.AppName, melmevexRibbonTab, ref ribbonSavedVersion, ref newUpdatesFirstSeen, ref showCommandUpdates);
                }
                else
                {
                    Melmevex_AutoCadRibbonNotifications.Notifications.NotifyOfCommandUpdateCommand(appDataObject.installationPath, appCommon.software.CurrentVersion, appDataObject.appData.AppName, melmevexRibbonTab, ref ribbonSavedVersion, ref newUpdatesFirstSeen, ref showCommandUpdates);
                }

                // The possibly changed values go back into the ribbon section, which replaces the
                // old one before the file is written.
                settingsRibbon.RibbonSavedVersion = ribbonSavedVersion;
                settingsRibbon.NewUpdatesFirstSeen = newUpdatesFirstSeen;
                settingsRibbon.ShowCommandUpdates = showCommandUpdates;
                settingsCollection.ReplaceSettings(settingsRibbon);
                // Writes to whatever FileName the static collection holds: the main settings file
                // after a normal load, or the startup file when Initialize found no main settings
                // file.
                settingsCollection.WriteSettingsFile();
            }
        }

        /// <summary>
        /// Shows version updates notifications in the ribbon.
        /// </summary>
        public static void RibbonShowVersionUpdates()
        {
            // Loads the settings lazily when needed. A failed load ends the method without a
            // notice.
            if (settingsCollection == null || settingsRibbon == null)
            {
                if (LoadSettings(ref settingsCollection) == false)
                {
                    return;
                }
            }

            // Copies the values into locals so they can go to the ref parameters of the
            // notification call.
            string ribbonSavedVersion = settingsRibbon.RibbonSavedVersion;
            DateTime newUpdatesFirstSeen = settingsRibbon.NewUpdatesFirstSeen;
            bool showCommandUpdates = settingsRibbon.ShowCommandUpdates;

            // All notification and file writing depends on the ribbon tab existing.
            if (melmevexRibbonTab != null)
            {
                MELMEVEX_AppCoreResources.AdskVersionControl.AdskVersionControl adskVersionControl = new(appCommon.software);
                // The startup command-update notice runs only when rVersionInt of the opened
                // version is at least 24. Below that, the saved values are written back unchanged.
                if (adskVersionControl.CurrentVersionOpened.rVersionInt >= Convert.ToDouble(24))
                {
                    Melmevex_AutoCadRibbonNotifications.Notifications.NotifyOfCommandUpdateStartup(appDataObject.installationPath, appCommon.software.CurrentVersion, appDataObject.appData.AppName, melmevexRibbonTab, ref ribbonSavedVersion, ref newUpdatesFirstSeen, ref showCommandUpdates);
                }

                // Writes the values back to the ribbon section and saves the collection, even when
                // the notification call was skipped.
                settingsRibbon.RibbonSavedVersion = ribbonSavedVersion;
                settingsRibbon.NewUpdatesFirstSeen = newUpdatesFirstSeen;
                settingsRibbon.ShowCommandUpdates = showCommandUpdates;
                settingsCollection.ReplaceSettings(settingsRibbon);
                settingsCollection.WriteSettingsFile();

                // Shows the product update notice on the tab, with the new version text and the
                // updates command name built from the "Sapn" prefix.
                Melmevex_AutoCadRibbonNotifications.Notifications.NotifyOfProductUpdate(melmevexRibbonTab, appCommon.software.Updates.UpdateAvailable, appCommon.software.Updates.NewVersion.ToString(), MessageStrings.MessageUpdatesNewVersion, string.Format(Commands.Btn_Updates_Command, "Sapn"));
            }
        }
        #endregion

        #region "Utility"
        #region "Network Utilities"

        /// <summary>
        /// Starts the network borrow license utility, or brings it to the front if it is already running.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnNetworkBorrowLicense", CommandFlags.Session)]
        public static void BorrowLicenseCommand()
        {
            Document myDwg;
            Editor myEd;
            Database myDb;

            // Reads the active document and its editor, which is used for the missing-file
            // message.
            myDwg = AcAp.DocumentManager.MdiActiveDocument;
            myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
            myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

            // FAS Core processing
            appDataObject = new PipeNetworkToolsApp();
            // The settings are read, but the result is discarded.
            _ = appDataObject.ReadSettings(false);
            // The utility is expected in the Network subfolder of the Licensing folder beside the
            // install root, see GetAppPath.
            string appName = GetAppPath("Network", "MELMEVEX_NetworkBorrowLicenseUtility.exe");
            if (File.Exists(appName))
            {
                // GetProcessesByName takes the process name without the .exe extension. Any
                // running instance counts.
                Process[] pname = Process.GetProcessesByName("MELMEVEX_NetworkBorrowLicenseUtility");
                if (pname.Length == 0)
                {
                    // Waits until the new process's message loop is idle before the command
                    // returns.
                    Process process = Process.Start(appName);
                    _ = process.WaitForInputIdle();
                }
                else
                {
                    // With an instance already running, the first match is brought to the front
                    // instead of starting a second instance.
                    _ = SetForegroundWindow(pname[0].MainWindowHandle);
                }
            }
            else
            {
                // A missing executable prints a message on the command line, and no dialog is
                // shown.
                myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
            }
        }

        /// <summary>
        /// Starts the network license who has app, or brings it to the front if it is already running.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnNetworkLicenseWhoHas", CommandFlags.Session)]
        public static void NetworkLicenseWhoHasCommand()
        {
            Document myDwg;
            Editor myEd;
            Database myDb;

            // The editor is needed for the missing-file message.
            myDwg = AcAp.DocumentManager.MdiActiveDocument;
            myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
            myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

            // FAS Core processing
            appDataObject = new PipeNetworkToolsApp();
            // The settings are read, but the result is discarded.
            _ = appDataObject.ReadSettings(false);
            // Resolved through GetAppPath under Licensing\Network.
            string appName = GetAppPath("Network", "MELMEVEX_Flexera-NetworkWhoHas.exe");
            if (File.Exists(appName))
            {
                // The process name must equal the executable name without its extension for the
                // running-instance check to find it.
                Process[] pname = Process.GetProcessesByName("MELMEVEX_Flexera-NetworkWhoHas");
                if (pname.Length == 0)
                {
                    // Starts the tool and waits for its message loop to go idle.
                    Process process = Process.Start(appName);
                    _ = process.WaitForInputIdle();
                }
                else
                {
                    // An existing instance is brought to the front instead of starting a new one.
                    _ = SetForegroundWindow(pname[0].MainWindowHandle);
                }
            }
            else
            {
                // A missing executable prints a message on the command line.
                myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
            }
        }
        #endregion
        #region "Standalone Utilities"

        /// <summary>
        /// Starts the standalone host id app, or brings it to the front if it is already running.
        /// </summary>
        [CommandMethod("MELMEVEX_SapnStandaloneHostId", CommandFlags.Session)]
        public static void StandaloneLicenseHostIdCommand()
        {
            Document myDwg;
            Editor myEd;
            Database myDb;

            // The editor is needed for the missing-file message.
            myDwg = AcAp.DocumentManager.MdiActiveDocument;
            myEd = AcAp.DocumentManager.MdiActiveDocument.Editor;
            myDb = AcAp.DocumentManager.MdiActiveDocument.Database;

            // FAS Core processing
            appDataObject = new PipeNetworkToolsApp();
            // The settings are read, but the result is discarded.
            _ = appDataObject.ReadSettings(false);
            // This tool lives under Licensing\Standalone, not Network.
            string appName = GetAppPath("Standalone", "MELMEVEX_Flexera-StandaloneHostId.exe");
            if (File.Exists(appName))
            {
                // Matches running instances by the executable name without its extension.
                Process[] pname = Process.GetProcessesByName("MELMEVEX_Flexera-StandaloneHostId");
                if (pname.Length == 0)
                {
                    // Starts the tool and waits until it is idle.
                    Process process = Process.Start(appName);
                    _ = process.WaitForInputIdle();
                }
                else
                {
                    // Brings the first running instance to the front.
                    _ = SetForegroundWindow(pname[0].MainWindowHandle);
                }
            }
            else
            {
                // A missing executable prints a message on the command line.
                myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
            }
        }
        #endregion
        #endregion

        #region "Support Methods"

        /// <summary>
        /// Defines AssemblyDirectory property
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
        #endregion

        #region "Added to Catch Events for Storing and Commiting Data"
        public void AddDatabaseHandlers(Database db)
        {
        }

        public void RemoveDatabaseHandlers(Database db)
        {
        }

        private static void OnCommandWillStart(object sender, CommandEventArgs e)
        {
            string commandName;
            commandName = e.GlobalCommandName;

            if (commandName.ToLower().Contains("save") == true)
            {
            }
        }
        private static void OnCommandEnded(object sender, CommandEventArgs e)
        {
            string commandName;
            commandName = e.GlobalCommandName;
            if (commandName.ToLower() == "regen")
            {
            }
        }

        // Event handler function
        private void Database_BeginSave(object sender, DatabaseIOEventArgs e)
        {
        }
        #endregion

        #region "Document events"
        public void AddDocumentEvents()
        {
            // DocumentBecameCurrent drives DocumentCollection_DocumentChanged, which keeps the
            // drawing globals and the command hook in step with the current drawing.
            AcAp.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(this.DocumentCollection_DocumentCreated);
            AcAp.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(this.DocumentCollection_DocumentChanged);
            AcAp.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(this.DocumentManager_DocumentToBeDestroyed);
            AcAp.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(this.DocumentManager_DocumentToBeDeactivated);
        }
        public void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            // Removing works with a new delegate because delegates compare equal when their target
            // and method match. Deactivation detaches the command hook from the outgoing drawing.
            if (e.Document != null)
            {
                e.Document.CommandWillStart -= new CommandEventHandler(OnCommandWillStart);
                RemoveDatabaseHandlers(e.Document.Database);
            }
        }

        public void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
        }

        public void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // Called just before a drawing closes, for that drawing's database.
            RemoveDatabaseHandlers(e.Document.Database);
        }

        /// <summary>
        /// Handles the DocumentActivated event of the DocumentManager.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Document collection event arguments.</param>
        public void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            MELMEVEX_PipeNetworkResources.Modules.Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing(e.Document);
            e.Document.CommandEnded += new CommandEventHandler(OnCommandEnded);

            if (e.Document == PipeNetworkToolsCore.Classes.AutoCAD.Active.Document)
            {
                CysaVia.StylesCollections.LoadCollections();
                CysaVia.CysaVia.LoadCollections();
                MELMEVEX_PipeNetworkResources.Modules.Globals.Application.InvalidateSettingsCache();
            }
        }

        /// <summary>
        /// Handles the DocumentCreated event of the DocumentCollection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Document collection event arguments.</param>
        public void DocumentCollection_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {

        }

        /// <summary>
        /// Handles the DocumentChanged event of the DocumentCollection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Document collection event arguments.</param>
        public void DocumentCollection_DocumentChanged(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                if (e.Document != null)
                {
                    // Rebuilds the drawing wrapper global for every drawing that becomes current.
                    MELMEVEX_PipeNetworkResources.Modules.Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing(e.Document);

                    // Update UI variables; Variables are updated in the lazy Get if not null, the load will happen and this load will get the current document
                    if (e.Document == PipeNetworkToolsCore.Classes.AutoCAD.Active.Document)
                    {
                        // Collections are reloaded and the application's settings cache is dropped
                        // only when the event's document is the active one, so later reads are
                        // made against that drawing.
                        CysaVia.StylesCollections.LoadCollections();
                        CysaVia.CysaVia.LoadCollections();
                        MELMEVEX_PipeNetworkResources.Modules.Globals.Application.InvalidateSettingsCache();
                    }

                    // The command hook moves only when the current drawing actually changes. The
                    // previous drawing's handler is removed first, so a drawing is not left with
                    // an extra subscription.
                    if (currentDocument != e.Document)
                    {
                        if (currentDocument != null)
                        {
                            currentDocument.CommandWillStart -= new CommandEventHandler(OnCommandWillStart);
                        }
                        // Records the new drawing before attaching its handler, so the next switch
                        // knows which drawing to detach from.
                        currentDocument = e.Document;
                        e.Document.CommandWillStart += new CommandEventHandler(OnCommandWillStart);
                    }
                }
            }
            catch (System.Exception)
            {
                // Another system application is reading this drawing and it has the database locked, this error is thrown
            }
        }

        #endregion
    }
}
