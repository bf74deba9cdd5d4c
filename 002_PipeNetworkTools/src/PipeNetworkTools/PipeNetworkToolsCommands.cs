/*
 * Sets up an AutoCAD extension that prepares shared state when the assembly loads, builds a ribbon
 * tab, and provides commands for an about box, help, a pipe network quantity label, palette
 * resets, update notices and license utilities. Initialize creates the license program, app data,
 * common objects and globals. It then reads either the main settings file or a startup settings
 * file to fill settingsRibbon, subscribes to ribbon and document events, and adds the
 * update-notice handler only when ShowRibbon is true. Several commands create the app data object
 * when it is null and check a license before acting, and those that edit settings write the
 * collection back at the end. Terminate copies the startup section into its own file, which
 * Initialize reads on the next load when the main settings file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Ribbon.Extensions;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using FlexLicense;
using Settings;
using PipeNetworkTools.UI.ViewModels;
using PipeNetworkTools.UI.Views;
using PipeNetworkToolsCore.PaletteSets;
using Melmevex_AutoCadRibbonCore.RibbonHelpers;
using Melmevex_AutoCadRibbonNotifications;
using MELMEVEX_AppCoreResources.AdskVersionControl;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_AppCoreResources.Localization;
using MELMEVEX_AppCoreResources.Logging;
using MELMEVEX_AppCoreResources.UI;
using CysaVia;
using MELMEVEX_Logger;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_PipeNetworkResources.Properties;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DialogHelper = PipeNetworkTools.Objects.DialogHelper;
using GlobalCommands = MELMEVEX_PipeNetworkResources.Localization.Commands;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Melmevex_AutoCadRibbonCore.Objects;
using TelteVio.Panels;

#pragma warning restore CS0105 

[assembly:
    ExtensionApplication(
        typeof(PipeNetworkTools.PipeNetworkToolsCommands))]
#pragma warning disable CA2211 // Non-constant fields should not be visible

namespace PipeNetworkTools;

/// <summary>
///     Command functions used in PipeNetworkTools software
/// </summary>
public class PipeNetworkToolsCommands : IExtensionApplication
{
    #region Variables, etc

    /// <summary>Current Document</summary>
    private static Document currentDocument;

    /// <summary>Resource Manager containing application context</summary>
    public static ResourceManagerContext appResourceContext =
        new(Resources.ResourceManager,
            typeof(Resources).Assembly);

    /// <summary>Settings and others</summary>
    public static PipeNetworkToolsApp appDataObject;

    /// <summary>Common methods and others</summary>
    public static Objects.AppCommon appCommon;

    /// <summary>Settings Collection</summary>
    public static SettingsCollection settingsCollection;

    /// <summary>
    /// Startup section of the settings, holding ShowRibbon and the update-notice values.
    /// LoadSettings, Initialize and RibCommand assign it, and the two ribbon update methods write
    /// it back to the file.
    /// </summary>
    public static SettingsPNTStartup settingsRibbon;
    /// <summary>
    /// Tab that the panels and update notices attach to. GetRibbonTab sets it to an existing
    /// add-ins tab or to a new tab, and it stays null until ribbon content is created.
    /// </summary>
    private static RibbonTab melmevexRibbonTab;

    /// <summary>
    /// Win32 call used by the license utility commands to bring an already running instance's main
    /// window to the front instead of starting a second process.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern int SetForegroundWindow(IntPtr hWnd);

    #endregion

    #region Commands

    /// <summary>
    ///     Display about dialog box
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlAbout", CommandFlags.Session)]
    public static void AppCodeAbout()
    {
        // Creates the shared app data object only when nothing has assigned it yet, so commands
        // can run before or after Initialize without replacing existing state.
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        // The about view model reads its software details from appCommon, which Initialize and
        // RibCommand assign; this command does not create appCommon itself.
        VmAbout viewModel = new(appCommon.software);
        Dlg_About window = new(viewModel);

        // Shown modally with the AutoCAD main window as owner, so the command does not return
        // until the dialog closes.
        Application.ShowModalWindow(Application.MainWindow.Handle, window);
    }

    /// <summary>
    ///     Display help contents window
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlHelp", CommandFlags.Session)]
    public static void AppCodeHelp()
    {
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        // GetLicense receives appData by ref and may update it; a false result ends the command
        // before any file or window is touched.
        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        // LocalPath turns the file URI back into a plain file system path for both the existence
        // check and the help call.
        var appUri = GetHelpFileLocation().LocalPath;

        //check that the resource file exists before trying to deploy it
        if (File.Exists(appUri))
        {
            // The help file path is passed with an empty topic string.
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(appUri, "");
        }
        else
        {
            // The resolved path is shown in the error so the user can see where the file was
            // expected.
            UiUtility.ShowMessageBoxError("Error", "Unable to locate the help file", appUri);
        }
    }

    /// <summary>
    ///     Create the path for the help file
    /// </summary>
    /// <returns></returns>
    public static Uri GetHelpFileLocation()
    {
        // Walks two directories up from the folder that holds the executing assembly, then into
        // Resources. For example, an assembly at C:\App\Bin\Net\Tool.dll gives C:\App\Resources
        // plus the help file name.
        var resourceLocation = Path.Combine(
            Directory.GetParent(Directory.GetParent(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName).FullName,
            "Resources",
            "BriveRia.html");

        // An absolute local path becomes a file URI; AppCodeHelp reads its LocalPath and the
        // ribbon panel builders receive the Uri itself.
        return new Uri(resourceLocation);
    }

    /// <summary>
    /// Reads settings and resolves the selection keywords, prompts for pipe network parts, and
    /// groups them by network on the view model. It then shows the quantities dialog, inserts the
    /// chosen MText or table at a picked point, and saves the keyword choices. Unlike the other
    /// commands here, it has no Session flag, so it runs in the active document's context.
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlNetworkQuantityLbl")]
    public static void NetworkQuantityLblCommand()
    {
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        // The active document is captured once and reused for the transaction and the selection
        // helper.
        var acDocCur = Application.DocumentManager.MdiActiveDocument;

        // Get the current document editor
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
        var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

        // The local settingsCollection shadows the static field, so this command reads and saves
        // its own fresh copy and leaves the static collection unchanged.
        var settingsCollection = appDataObject.ReadSettings(false);
        if (settingsCollection == null)
        {
            UiUtility.ShowMessageBoxError(appDataObject.appData.AppName,
                                          Translation.Error_ReadingSettings,
                                          string.Format(Translation.Error_ReadingSettings_Resolution,
                                                        appDataObject.settingsFileName));
            return;
        }

        Globals.Logger.Current.Add(
            new LogData("Command started, loading settings.", nameof(NetworkQuantityLblCommand)));


        // The general and global sections are used below without null checks, so the collection
        // must contain them; only the quantity label section gets a default.
        var settingsGeneral = (SettingsGeneral)settingsCollection.GetSettingsByType(typeof(SettingsGeneral));
        var settingsQty = (SettingsNetworkQuantityLbl)settingsCollection.GetSettingsByType(
            typeof(SettingsNetworkQuantityLbl));
        var settingsGlobal = (SettingsGlobals)settingsCollection.GetSettingsByType(typeof(SettingsGlobals));

        // A missing quantity label section is replaced with defaults and stored in the collection,
        // so it is written out when the command saves.
        if (settingsQty == null)
        {
            settingsQty = new SettingsNetworkQuantityLbl();
            settingsCollection.ReplaceSettings(settingsQty);
        }

        Globals.Logger.Current.Add(
            new LogData("Settings loaded.", nameof(NetworkQuantityLblCommand)));

        Globals.Logger.Current.Add(
            new LogData("Initializing View Model", nameof(NetworkQuantityLblCommand)));

        // The dialog works on this view model, and after the dialog closes the insertion code
        // reads the user's output, style and layer choices back from it.
        VmPipeNetworkQuantities viewModel = new(settingsQty, appDataObject.appData) { MenuVisibility = false };

        Globals.Logger.Current.Add(
            new LogData("Setting keyword filters", nameof(NetworkQuantityLblCommand)));

        // The quantity label's own saved keywords override the general ones. An empty string means
        // no choice has been stored yet, and the branches below fill it from the global defaults.
        settingsGeneral.Keyword = settingsQty.Keyword;
        settingsGeneral.FilterKey = settingsQty.FilterKey;

        // Example: an empty Keyword becomes the text of PromptSelectionMode when
        // PromptForSelectionMode is true, and the network keyword otherwise. An empty FilterKey
        // becomes the yes keyword only when PromptForSelectionFiltering is on and
        // SelectionFiltering is Yes; every other case gives the no keyword.
        if (settingsGeneral.Keyword == "" || settingsGeneral.FilterKey == "")
        {
            if (settingsGeneral.Keyword == "")
            {
                if (settingsGlobal.PromptForSelectionMode)
                {
                    settingsGeneral.Keyword = settingsGlobal.PromptSelectionMode.ToString();
                }
                else
                {
                    settingsGeneral.Keyword = Keywords.KeywordNetwork;
                }
            }

            if (settingsGeneral.FilterKey == "")
            {
                if (settingsGlobal.PromptForSelectionFiltering)
                {
                    if (settingsGlobal.SelectionFiltering == Settings.Enums.YesNo.Yes)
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

        Globals.Logger.Current.Add(
            new LogData("Opening Transaction", nameof(NetworkQuantityLblCommand)));

        // One transaction covers selection, view model building and label insertion. It is aborted
        // on an empty selection and committed in every other case, including when the dialog is
        // cancelled.
        using (var tx = acDocCur.TransactionManager.StartTransaction())
        {
            Globals.Logger.Current.Add(
                new LogData("Entering prompt loop", nameof(NetworkQuantityLblCommand)));

            Globals.Logger.Current.Add(
                new LogData("Building prompt selection helper", nameof(NetworkQuantityLblCommand)));

            // Accepts pipes or structures, multiple selection, the network keyword and alignments,
            // starting in graphical mode; the filter prompt follows the global setting. The
            // struct-like data is passed by ref, and kwordname, fwordname and selectionMode are
            // read back from it after the call.
            var promptSelectionHelperData = new SelectionHelperData
            {
                myDwg = acDocCur,
                myEd = acDocEd,
                kwordname = settingsGeneral.Keyword,
                fwordname = settingsGeneral.FilterKey,
                pipeOnly = false,
                structureOnly = false,
                pipeOrStructure = true,
                inclSettings = false,
                settingsTab = 0,
                inclNetworkKeyword = true,
                singleNetworkSelection = false,
                inclMultiple = true,
                inclFilter = settingsGlobal.PromptForSelectionFiltering,
                selectionMode = Settings.Enums.SelectionMode.Graphical,
                allNetworks = true,
                inclAlignments = true,
                SettingsType = typeof(SettingsNetworkQuantityLbl),
                settingsCollection = settingsCollection
            };

            Globals.Logger.Current.Add(
                new LogData("Prompting for selection set", nameof(NetworkQuantityLblCommand)));
            // A null or empty result ends the command with the transaction aborted and without
            // saving any settings or keywords.
            var parts = SelectionHelper.PrimarySelectionHelper(ref promptSelectionHelperData);

            if (parts == null || parts.Count == 0)
            {
                tx.Abort();
                return;
            }

            Globals.Logger.Current.Add(
                new LogData("Saving keyword filters", nameof(NetworkQuantityLblCommand)));

            // The keywords chosen during the prompt replace the defaults and are written into the
            // quantity label section after the transaction closes.
            settingsGeneral.Keyword = promptSelectionHelperData.kwordname;
            settingsGeneral.FilterKey = promptSelectionHelperData.fwordname;

            // Compile list of parts on to viewmodel
            if (promptSelectionHelperData.selectionMode == Settings.Enums.SelectionMode.Network)
            {
                // Network mode collects the owning network of each selected part and skips parts
                // whose network id is null, then groups the parts under each of those networks.
                var networks = new List<ObjectId>();
                foreach (ObjectId obj in parts)
                {
                    var networkId = GenPipeNetworkFunctions.GetPartRefNetworkId(obj);
                    if (!networkId.IsNull)
                    {
                        networks.Add(networkId);
                    }
                }

                Globals.Logger.Current.Add(
                    new LogData("Compiling parts from selected networks on to view model",
                                nameof(NetworkQuantityLblCommand)));
                // Distinct leaves one entry per network id. Within each network, a part is added
                // when its network's name equals this network's name, and both names are looked up
                // again for every part on every pass.
                foreach (var networkId in networks.Distinct().ToList())
                {
                    NetworkQuantityLabel.QuantifiedNetwork quantifiedNetwork = new(networkId, appDataObject.appData);
                    foreach (ObjectId obj in parts)
                    {
                        var networkName = GenPipeNetworkFunctions.GetNetworkName(networkId);
                        var objNetworkName =
                            GenPipeNetworkFunctions.GetNetworkName(GenPipeNetworkFunctions.GetPartRefNetworkId(obj));

                        if (networkName == objNetworkName)
                        {
                            quantifiedNetwork.Add(new NetworkQuantityLabel.QuantifiedPart(appDataObject.appData, obj));
                        }
                    }

                    viewModel.QuantifiedNetworks.Add(quantifiedNetwork);
                }
            }
            else
            {
                if (parts == null)
                {
                    Globals.Logger.Current.Add(
                        new LogData("No parts selecting, exiting.", nameof(NetworkQuantityLblCommand)));

                    tx.Abort();

                    return;
                }

                Globals.Logger.Current.Add(
                    new LogData("Compiling selected parts into one list on to view model",
                                nameof(NetworkQuantityLblCommand)));

                //All networks
                var networkIds = GenPipeNetworkFunctions.GetPipeNetworkIdsInDwg();
                // In other modes every pipe network in the drawing gets an entry, including
                // networks with no selected parts. Each part is placed under the networks whose id
                // equals its QuantifiedPart.NetworkId.
                for (var i = 0; i < networkIds.Count; i++)
                {
                    NetworkQuantityLabel.QuantifiedNetwork quantifiedNetwork =
                        new(networkIds[i], appDataObject.appData);
                    foreach (ObjectId obj in parts)
                    {
                        // A QuantifiedPart is built for every part on every network pass and kept
                        // only on a match. For example, 3 networks and 10 parts give 30
                        // constructions.
                        NetworkQuantityLabel.QuantifiedPart quantifiedPart =
                            new(appDataObject.appData, obj);
                        if (quantifiedPart.NetworkId == networkIds[i])
                        {
                            quantifiedNetwork.Add(quantifiedPart);
                        }
                    }

                    viewModel.QuantifiedNetworks.Add(quantifiedNetwork);
                }

                // Uses the open transaction to clear highlighting on entities; this runs only on
                // the non-network path.
                GenACADFunctions.UnhighlightAllEntities(tx);
            }

            Globals.Logger.Current.Add(new LogData($"Added {viewModel.QuantifiedNetworks.Count} parts to the view model for analysis",
                                                  nameof(NetworkQuantityLblCommand)));

            Globals.Logger.Current.Add(new LogData("Initializing and displaying UI",
                                                  nameof(NetworkQuantityLblCommand)));

            // The container hosts the quantities control bound to the same view model, so edits
            // made in the dialog are read from viewModel once it closes.
            Dlg_Container window = new(new UcPipeNetworkQuantities(viewModel), viewModel);
            Application.ShowModalWindow(Application.MainWindow.Handle, window);

            // DialogResult is nullable, and GetValueOrDefault treats a window closed without a
            // result as cancelled. Insertion is then skipped, but the transaction still commits
            // and the keywords are still saved.
            if (window.DialogResult.GetValueOrDefault())
            {
                // An empty Output is still inserted below; only the log message differs.
                if (viewModel.Output.Length > 0)
                {
                    Globals.Logger.Current.Add(
                        new LogData("UI closed positively, adding label to drawing", nameof(NetworkQuantityLblCommand)));
                }
                else
                {
                    Globals.Logger.Current.Add(new LogData(
                                                   "UI closed positively, no content to add, adding a blank label to drawing",
                                                   nameof(NetworkQuantityLblCommand)));
                }

                // The prompt is formatted with the configured output object name. Any status other
                // than OK, such as a cancelled pick, skips insertion.
                var pPtRes = acDocEd.GetPoint(new PromptPointOptions(
                                                  Environment.NewLine +
                                                  string.Format(
                                                      MELMEVEX_PipeNetworkResources.Localization.NetworkQuantityLabel.CommandGetInsertionPointLocation,
                                                      settingsQty.LabelOutputObject)));
                if (pPtRes.Status == PromptStatus.OK)
                {
                    Globals.Logger.Current.Add(
                        new LogData("Inserting label", nameof(NetworkQuantityLblCommand)));

                    // MText takes precedence when both flags are set, and nothing is inserted when
                    // neither is set.
                    if (viewModel.InsertAsMText)
                    {
                        GenACADFunctions.CreateMTEXT(pPtRes.Value, viewModel.Output,
                                                     GenACADFunctions.GetTextStyleId(viewModel.LabelStyle),
                                                     viewModel.LabelLayer, viewModel.LabelHeight);
                    }
                    else if (viewModel.InsertAsTable)
                    {
                        // The table is filled from TabulateData with the style found by name and
                        // placed on the chosen table layer.
                        GenACADFunctions.CreateTable(pPtRes.Value,
                                                     viewModel.TabulateData(),
                                                     GenACADFunctions.GetTableStyleID(viewModel.TableStyle),
                                                     viewModel.TableLayer);
                    }
                }
            }

            // Committing keeps anything inserted above; when nothing was inserted, the commit
            // still closes the transaction normally.
            tx.Commit();
        }

        Globals.Logger.Current.Add(
            new LogData("Saving settings back to drawing", nameof(NetworkQuantityLblCommand)));
        // Copying the keywords back lets the next run start from the user's last choice. Both
        // sections are replaced and the whole collection is written out.
        settingsQty.Keyword = settingsGeneral.Keyword;
        settingsQty.FilterKey = settingsGeneral.FilterKey;

        settingsCollection.ReplaceSettings(settingsQty, settingsGeneral);
        GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);

        Globals.Logger.Current.Add(
            new LogData("Command completed", nameof(NetworkQuantityLblCommand)));
    }

    /// <summary>
    ///     Reset the Palette Set
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlResetPalette", CommandFlags.Session)]
    public static void PNTResetPaletteCommand()
    {
        // Creates the app data object on first use so the license check below has appData to work
        // with.
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        // Each palette set is reset only when it already exists, so resetting never creates a
        // palette that was not opened.
        if (PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet != null)
        {
            PaletteSetPipeNetworkTools.ResetPalette();
        }

        if (PaletteSetSupport.SupportPaletteSet != null)
        {
            PaletteSetSupport.ResetPalette();
        }
    }

    /// <summary>
    ///     Show support palette
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlSupport", CommandFlags.Session)]
    public static void PNTSupportCommand()
    {
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        // Runs only after a successful license check.
        PaletteSetSupport.ShowSupportPalette();
    }

    /// <summary>
    ///     Ribbon command to open the ribbon
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlRibbon", CommandFlags.Session)]
    public void RibCommand()
    {
        // Get the current document editor
        var acDocCur = Application.DocumentManager.MdiActiveDocument;
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
        var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;


        // Rebuilds the shared app data and common objects and rereads settings into the static
        // collection, replacing the objects Initialize set up.
        appDataObject = new PipeNetworkToolsApp();
        appCommon = new Objects.AppCommon(appDataObject.appData);

        settingsCollection = appDataObject.ReadSettings();
        if (settingsCollection == null)
        {
            UiUtility.ShowMessageBoxError(appDataObject.appData.AppName,
                                          Translation.Error_ReadingSettings,
                                          string.Format(Translation.Error_ReadingSettings_Resolution,
                                                        appDataObject.settingsFileName));
            return;
        }

        // A missing startup section gets defaults in memory only; nothing here writes them to
        // disk.
        settingsRibbon = settingsCollection.GetSettingsByType(typeof(SettingsPNTStartup)) as SettingsPNTStartup;
        if (settingsRibbon == null)
        {
            settingsRibbon = new SettingsPNTStartup();
            settingsCollection.ReplaceSettings(settingsRibbon);
        }

        // melmevexRibbonTab is assigned only when ribbon content is created. This command only
        // flips the visibility of that tab; the settings it reloads are not saved here.
        if (melmevexRibbonTab.IsVisible)
        {
            melmevexRibbonTab.IsVisible = false;
        }
        else
        {
            melmevexRibbonTab.IsVisible = true;
        }
    }


    /// <summary>
    ///     Check for updates
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlUpdates", CommandFlags.Session)]
    public void RibUpdates()
    {
        // The same updates view opens in both cases; only the description text changes, depending
        // on whether a newer version is reported.
        if (appCommon.software.Updates.UpdateAvailable)
        {
            UiUtility.ShowUpdates(appCommon.software, GlobalCommands.Btn_Updates_DescriptionOutdated);
        }
        else
        {
            UiUtility.ShowUpdates(appCommon.software, GlobalCommands.Btn_Updates_DescriptionCurrent);
        }
    }

    /// <summary>
    ///     Toggle the version update
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlToggleUpdateIdentifier", CommandFlags.Session)]
    public void RibToggleUpdateIdentifier()
    {
        // Passing false selects the command-style notification instead of the startup one in
        // RibbonToggleVersionUpdates.
        RibbonToggleVersionUpdates(false);
    }

    /// <summary>
    /// Shows the settings dialog on a freshly read local collection and saves it only when the
    /// dialog returns true.
    /// </summary>
    public static void SettingsCommand()
    {
        if (appDataObject == null)
        {
            appDataObject = new PipeNetworkToolsApp();
        }

        // Run file safety check, updates, and licensing
        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        var settingsCollection = appDataObject.ReadSettings(false);
        if (settingsCollection == null)
        {
            UiUtility.ShowMessageBoxError(appDataObject.appData.AppName,
                                          Translation.Error_ReadingSettings,
                                          string.Format(Translation.Error_ReadingSettings_Resolution,
                                                        appDataObject.settingsFileName));
            return;
        }

        // Any result other than true leaves the settings file unchanged.
        var result = DialogHelper.ShowSettings(settingsCollection);
        if (result != true)
        {
            return;
        }

        var settingsGlobal =
            settingsCollection.GetSettingsByType(typeof(SettingsGlobals)) as SettingsGlobals;


        if (settingsGlobal != null)
        {
            // When the dialog is accepted and a global section exists, UIDwgInit is set to true
            // just before the collection is saved.
            settingsGlobal.UIDwgInit = true;
        }

        GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
    }

    /// <summary>
    /// Always replaces appDataObject, checks the license, and then runs the low-point slope routine
    /// when the drawing has pipe networks. The slope section is saved whether or not networks were
    /// found.
    /// </summary>
    public static void PipeSlopeThroughSystemCommand()
    {
        appDataObject = new PipeNetworkToolsApp();

        //Run file safety checks, updates, and licensing
        if (!Globals.FlexAppProgram.GetLicense(ref appDataObject.appData))
        {
            return;
        }

        var settingsCollection = appDataObject.ReadSettings(false);

        var settingsSlopeSingleMultiple = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(
            typeof(SettingsPipeSlopeSingleMultiple));
        var settingsGlobal = (SettingsGlobals)settingsCollection.GetSettingsByType(typeof(SettingsGlobals));

        // A missing slope section gets defaults so the routine and the final save have an object
        // to work with.
        if (settingsSlopeSingleMultiple == null)
        {
            settingsSlopeSingleMultiple = new SettingsPipeSlopeSingleMultiple();
            settingsCollection.ReplaceSettings(settingsSlopeSingleMultiple);
        }


        // Get the current document editor
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;

        // When the drawing has no pipe networks, the command only writes a message to the command
        // line.
        if (GenPipeNetworkFunctions.CheckForPipeNetworks())
        {
            GenPipeNetworkFunctions.CheckAndWarnOnSlopeCatalog(settingsCollection);

            // The low-part system mode is fixed at Normal for this command.
            const PipeNetworkToolsCore.Enums.LowPartSystemMode forceToOutlet =
                PipeNetworkToolsCore.Enums.LowPartSystemMode.Normal;

            SlopeAcrossPipes.SelectApplyFromLowPoint(appDataObject.appData, settingsCollection, settingsGlobal,
                                                     settingsSlopeSingleMultiple, forceToOutlet);
        }
        else
        {
            acDocEd.WriteMessage(Environment.NewLine + StringResources.NoPipeNetworksInDrawing);
        }

        // The slope section is written back even when no networks exist, so defaults created above
        // end up on disk.
        settingsCollection.ReplaceSettings(settingsSlopeSingleMultiple);
        GenSettingsFunctions.SaveSettings(appDataObject.appData, settingsCollection);
    }


    #endregion


    #region Initialize

    /// <summary>
    /// AutoCAD calls this when the assembly loads, because the assembly attribute names this class
    /// as the extension application.
    /// </summary>
    public void Initialize()
    {
        // The license program is created first because every licensed command calls
        // Globals.FlexAppProgram.GetLicense. Then the app data, common objects, drawing,
        // application wrapper and logger are created, in that order.
        Globals.FlexAppProgram = new FlexAppProgram();

        appDataObject = new PipeNetworkToolsApp();
        appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize), "AppDataObject Created");

        appCommon = new Objects.AppCommon(appDataObject.appData);
        appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize), "AppCommonObject Created");

        // Register
        Globals.AppData = appDataObject.appData;
        Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing();
        Globals.Application = new PipeNetworkToolsCore.Objects.Application(appCommon, appDataObject.appData)
        {
            SettingsFileName = appDataObject.settingsFileName
        };
        Globals.Logger = new MELMEVEX_Logger.Logger();

        //Detect if ribbon control for loading needs to use startup settings
        if (!File.Exists(Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsFileName)))
        {
            //Settings file doesn't exist, and has no data, load StartupSettings.xml for control
            appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize),
                "Settings.xml doesn't exist, looking for StartupSettings.xml");

            // With no main settings file, a collection is pointed at the startup file name, and
            // its startup section decides the ribbon behaviour.
            SettingsCollection collection = new()
            {
                FileName = Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)
            };

            // The startup file exists, so LoadSettings reads it and settingsRibbon comes from that
            // read.
            if (File.Exists(Path.Combine(appDataObject.appData.AppPath, appDataObject.settingsStartupFileName)))
            {
                appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize),
                    "StartupSettings.xml exists, setting it as the source for ribbon display control");

                LoadSettings(ref collection);

                //Get startup settings for ribbon to display or not
                settingsRibbon =
                    collection.GetSettingsByType(typeof(SettingsPNTStartup)) as
                        SettingsPNTStartup;
            }
            else
            {
                //Save Startup Settings, or re-save them since it somehow became lost
                appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize),
                    "StartupSettings.xml does not exist, creating it");

                // Neither file exists. LoadSettings still reads through the startup path, then a
                // new collection holding only the resulting startup section is written to the
                // startup file so the file exists on the next load.
                LoadSettings(ref collection);

                settingsRibbon =
                    collection.GetSettingsByType(typeof(SettingsPNTStartup)) as
                        SettingsPNTStartup;

                collection = new SettingsCollection
                {
                    FileName = Path.Combine(appDataObject.appData.AppPath,
                                            appDataObject.settingsStartupFileName)
                };
                collection.ReplaceSettings(settingsRibbon);
                collection.WriteSettingsFile();
            }
        }
        else
        {
            // The main settings file exists, so the static collection is created or pointed at it.
            // LoadSettings then replaces it with a fresh read of that file.
            if (settingsCollection == null)
            {
                settingsCollection = new SettingsCollection(Path.Combine(appDataObject.appData.AppPath,
                                                                         appDataObject.settingsFileName));
            }
            else
            {
                settingsCollection.FileName = Path.Combine(appDataObject.appData.AppPath,
                                                           appDataObject.settingsFileName);
            }

            LoadSettings(ref settingsCollection);
        }

        //Load Ribbon
        RibbonEventManager.InitializeRibbon += LoadMyRibbonContent;
        // The ribbon content handler was subscribed without any condition, so the tab is built
        // whenever the ribbon initializes; the document events are attached here once per load.
        AddDocumentEvents();

        // settingsRibbon is null when no startup section was read; in that case neither message is
        // logged and no update handler is attached.
        if (settingsRibbon != null)
        {
            if (settingsRibbon.ShowRibbon)
            {
                appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize),
                    "Ribbon set to show; initializing ribbon");

                // Ribbon check for updates
                RibbonEventManager.InitializeRibbon += LoadRibbonUpdates;
            }
            else
            {
                appDataObject.appLogger.Log(LogType.Activity, nameof(Initialize),
                    "Ribbon set to not show; ribbon will not be displayed");
            }
        }
    }

    /// <summary>
    /// AutoCAD calls this on unload. It rereads the main settings and writes only the startup
    /// section to the startup file. The local settingsRibbon shadows the static field, so the copy
    /// comes from disk, not from memory.
    /// </summary>
    public void Terminate()
    {
        // Save the Ribbon Startup setting
        settingsCollection = appDataObject.ReadSettings(false);
        var settingsRibbon =
            settingsCollection.GetSettingsByType(typeof(SettingsPNTStartup)) as
                SettingsPNTStartup;

        // The static settingsCollection is replaced by a collection that holds only the startup
        // section and points at the startup file.
        settingsCollection = new SettingsCollection
        {
            FileName = Path.Combine(appDataObject.appData.AppPath,
                                    appDataObject.settingsStartupFileName)
        };
        settingsCollection.ReplaceSettings(settingsRibbon);
        settingsCollection.WriteSettingsFile();
    }


    /// <summary>
    ///     Load settings collection of data
    /// </summary>
    /// <returns>True = Success, False= Fail</returns>
    public static bool LoadSettings(ref SettingsCollection collection)
    {
        // A null collection reads the default file; otherwise the collection's FileName is read.
        // The ref argument receives the newly read object, not the old one updated, and the static
        // settingsRibbon is refreshed from it.
        appDataObject.appLogger.Log(LogType.Activity, nameof(LoadSettings), "Reading Settings");

        // Get Settings
        if (collection == null)
        {
            collection = appDataObject.ReadSettings();
        }
        else
        {
            collection = appDataObject.ReadSettings(true, collection.FileName);
        }

        // A failed read is logged and shown, the ref argument is left null for the caller, and
        // false is returned.
        if (collection == null)
        {
            appDataObject.appLogger.Log(LogType.Activity, nameof(LoadSettings),
                Translation.Error_ReadingSettings + Environment.NewLine +
                string.Format(Translation.Error_ReadingSettings_Resolution,
                              appDataObject.settingsFileName));

            UiUtility.ShowMessageBoxError(appDataObject.appData.AppName,
                                          Translation.Error_ReadingSettings,
                                          string.Format(Translation.Error_ReadingSettings_Resolution,
                                                        appDataObject.settingsFileName));
            return false;
        }

        //get ribbon settings
        settingsRibbon =
            collection.GetSettingsByType(typeof(SettingsPNTStartup)) as
                SettingsPNTStartup;

        appDataObject.appLogger.Log(LogType.Activity, nameof(LoadSettings), "Settings successfully read");

        return true;
    }

    /// <summary>
    ///     Load Ribbon Content
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LoadMyRibbonContent(object sender, RibbonStateEventArgs e)
    {
        // Runs on each ribbon initialization. Content is built only when no tab with this id is
        // found, so repeated events do not build it again.
        var id = GetRibbonTabId();

        var ribbonLoaded = false;

        foreach (RibbonTab eControlTab in e.RibbonControl.Tabs)
        {
            if (eControlTab.Id == id)
            {
                ribbonLoaded = true;
            }
        }

        if (!ribbonLoaded)
        {
            CreateRibbonContent();
        }
    }

    /// <summary>
    ///     Load Ribbon Updates
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LoadRibbonUpdates(object sender, RibbonStateEventArgs e)
    {
        RibbonShowVersionUpdates();
        RibbonToggleVersionUpdates(true);
    }

    /// <summary>
    ///     Create Ribbon
    /// </summary>
    internal void CreateRibbonContent()
    {
        // A new resource context is created here from the same resources as the static
        // appResourceContext.
        ResourceManagerContext resourceContext =
            new(Resources.ResourceManager, typeof(Resources).Assembly);

        List<RibbonPanelSource> rSources = new();

        //General Buttons
        RibbonPanelSource buttonAbout =
            CommonAppPanels.CreateAboutPanel(resourceContext, "Pnql",
                                             appCommon.software.LongTitle,
                                             GetHelpFileLocation(), false);
        // The about panel is passed into the quantities panel instead of being added to rSources,
        // so rSources holds only the quantities panel source.
        rSources.Add(NetworkQuantitiesLabelPanels.CreateNetworkQuantitiesPanel(resourceContext, buttonAbout,
                                                                 "Pnql",
                                                                 GetHelpFileLocation()));

        //Create Tab for Buttons
        GetRibbonTab();

        //Add Buttons to Tab
        if (melmevexRibbonTab != null)
        {
            // A panel is added only when the tab has no panel with the same title, so running this
            // against an existing shared tab does not add duplicates.
            foreach (RibbonPanelSource s in rSources)
            {
                RibbonPanel ribbonPanel = new() { Source = s };

                if (!Melmevex_AutoCadRibbonCore.RibbonHelpers.Panels.DoesTabContainPanelName(melmevexRibbonTab, s.Title))
                {
                    melmevexRibbonTab.Panels.Add(ribbonPanel);
                }
            }
        }
    }

    /// <summary>
    ///     Show the ribbon
    /// </summary>
    internal void GetRibbonTab()
    {
        // An existing add-ins tab from the helper is reused instead of creating a second tab;
        // otherwise a new tab gets this tool's id, name and title.
        var existingTab =
            Melmevex_AutoCadRibbonCore.RibbonHelpers.Tabs.GetAddInsRibbonTab();
        if (existingTab != null)
        {
            melmevexRibbonTab = existingTab;
            return;
        }

        melmevexRibbonTab = new RibbonTab();
        melmevexRibbonTab.Id = GetRibbonTabId();
        melmevexRibbonTab.Name = GetRibbonTabName();
        melmevexRibbonTab.Title = GetRibbonTabTitle();
        // When the ribbon does not exist yet, the conditional skips the add, and melmevexRibbonTab
        // is assigned but not placed on a ribbon.
        ComponentManager.Ribbon?.Tabs.Add(melmevexRibbonTab);
    }

    /// <summary>
    ///     Return the ribbon tab display name
    /// </summary>
    /// <returns></returns>
    internal string GetRibbonTabName()
    {
        // The display name and the title both come from the same localized resource.
        return GlobalCommands.RibbonNameNql;
    }

    /// <summary>
    ///     Return the ribbon tab Id
    /// </summary>
    /// <returns></returns>
    internal string GetRibbonTabId()
    {
        // LoadMyRibbonContent compares ribbon tab ids against this value to detect a tab that is
        // already built.
        return "PnqlRibbon";
    }

    /// <summary>
    ///     Return the ribbon tab title
    /// </summary>
    /// <returns></returns>
    internal string GetRibbonTabTitle()
    {
        return GlobalCommands.RibbonNameNql;
    }

    /// <summary>
    ///     Show Version Updates
    /// </summary>
    public static void RibbonToggleVersionUpdates(bool startup)
    {
        // Loads settings into the static collection when either static value is missing; a failed
        // load ends the method with nothing written.
        if (settingsCollection == null || settingsRibbon == null)
        {
            if (!LoadSettings(ref settingsCollection))
            {
                return;
            }
        }

        if (melmevexRibbonTab != null)
        {
            // ShowCommandUpdates becomes the opposite of the current notification state on the
            // tab, which makes this a toggle: on gives false, and off gives true.
            if (Notifications.AreCommandUpdatesOn(appDataObject.installationPath, appDataObject.appData.AppName, melmevexRibbonTab))
            {
                settingsRibbon.ShowCommandUpdates = false;
            }
            else
            {
                settingsRibbon.ShowCommandUpdates = true;
            }

            // The three values are copied to locals because properties cannot be passed by ref.
            // The notification call may change them, and they are copied back and written to the
            // settings file.
            var savedVersion = settingsRibbon.RibbonSavedVersion;
            var ribbonUpdateFirstSeen = settingsRibbon.NewUpdatesFirstSeen;
            var show = settingsRibbon.ShowCommandUpdates;

            // At startup the startup notification runs; the update-identifier command passes false
            // to get the command notification instead.
            if (startup)
            {
                Notifications.NotifyOfCommandUpdateStartup(
                    appDataObject.installationPath, 
                    appCommon.software.CurrentVersion, 
                    appDataObject.appData.AppName,
                    melmevexRibbonTab,
                    ref savedVersion, 
                    ref ribbonUpdateFirstSeen, 
                    ref show);
            }
            else
            {
                Notifications.NotifyOfCommandUpdateCommand(
                    appDataObject.installationPath, 
                    appCommon.software.CurrentVersion, 
                    appDataObject.appData.AppName,
                    melmevexRibbonTab, 
                    ref savedVersion, 
                    ref ribbonUpdateFirstSeen, 
                    ref show);
            }

            settingsRibbon.RibbonSavedVersion = savedVersion;
            settingsRibbon.NewUpdatesFirstSeen = ribbonUpdateFirstSeen;
            settingsRibbon.ShowCommandUpdates = show;

            settingsCollection.ReplaceSettings(settingsRibbon);
            settingsCollection.WriteSettingsFile();
        }
    }

    /// <summary>
    ///     Show Version Updates
    /// </summary>
    public static void RibbonShowVersionUpdates()
    {
        // Loads settings only when the static collection or startup section is missing, and stops
        // when that load fails.
        if (settingsCollection == null || settingsRibbon == null)
        {
            if (!LoadSettings(ref settingsCollection))
            {
                return;
            }
        }

        var savedVersion = settingsRibbon.RibbonSavedVersion;
        var ribbonUpdateFirstSeen = settingsRibbon.NewUpdatesFirstSeen;
        var show = settingsRibbon.ShowCommandUpdates;

        if (melmevexRibbonTab != null)
        {
            AdskVersionControl versionControl = new(appCommon.software);

            // The startup notification runs only when rVersionInt is at least 24; otherwise the
            // saved values are written back unchanged.
            if (versionControl.CurrentVersionOpened.rVersionInt >= 24)
            {
                Notifications.NotifyOfCommandUpdateStartup(
                    appDataObject.installationPath,
                    appCommon.software.CurrentVersion,
                    appDataObject.appData.AppName,
                    melmevexRibbonTab,
                    ref savedVersion,
                    ref ribbonUpdateFirstSeen,
                    ref show);
            }

            settingsRibbon.RibbonSavedVersion = savedVersion;
            settingsRibbon.NewUpdatesFirstSeen = ribbonUpdateFirstSeen;
            settingsRibbon.ShowCommandUpdates = show;

            settingsCollection.ReplaceSettings(settingsRibbon);
            settingsCollection.WriteSettingsFile();

            // The product update notice is issued whatever the version check decided. It uses the
            // update flag, the new version text and the updates command text formatted with the
            // Pnql prefix.
            Notifications.NotifyOfProductUpdate(melmevexRibbonTab,
                appCommon.software.Updates.UpdateAvailable,
                appCommon.software.Updates.NewVersion.ToString(),
                MessageStrings.MessageUpdatesNewVersion,
                string.Format(GlobalCommands.Btn_Updates_Command, "Pnql"));
        }
    }

    #endregion

    
    
    /// <summary>
    ///     Open Network Borrow License utility
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlNetworkBorrowLicense", CommandFlags.Session)]
    public static void BorrowLicenseCommand()
    {
        // Get the current document editor
        var acDocCur = Application.DocumentManager.MdiActiveDocument;
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
        var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

        // Each license utility command recreates the app data object and reads settings without
        // keeping the result.
        appDataObject = new PipeNetworkToolsApp();
        appDataObject.ReadSettings(false);

        // The utility is looked up in Licensing\Network, two levels above the assembly directory.
        var appLocation = GetAppPath("Network", "MELMEVEX_NetworkBorrowLicenseUtility.exe");

        if (File.Exists(appLocation))
        {
            // GetProcessesByName expects the name without the .exe extension. When an instance is
            // running, the first one's window is brought forward instead of starting another.
            var runningInstances =
                System.Diagnostics.Process.GetProcessesByName("MELMEVEX_NetworkBorrowLicenseUtility");
            if (runningInstances.Length == 0)
            {
                var myProcess = System.Diagnostics.Process.Start(appLocation);
                // WaitForInputIdle blocks the command until the started process's message loop is
                // idle.
                myProcess.WaitForInputIdle();
            }
            else
            {
                SetForegroundWindow(runningInstances[0].MainWindowHandle);
            }
        }
        else
        {
            acDocEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
        }
    }

    /// <summary>
    ///     Open Network WhoHas command
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlNetworkLicenseWhoHas", CommandFlags.Session)]
    public static void NetworkLicenseWhoHasCommand()
    {
        // Get the current document editor
        var acDocCur = Application.DocumentManager.MdiActiveDocument;
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
        var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

        appDataObject = new PipeNetworkToolsApp();
        appDataObject.ReadSettings(false);

        // The same find, start or bring-forward flow as the borrow command, for a different
        // executable in the Network folder.
        var appLocation = GetAppPath("Network", "MELMEVEX_Flexera-NetworkWhoHas.exe");

        if (File.Exists(appLocation))
        {
            var runningInstances =
                System.Diagnostics.Process.GetProcessesByName("MELMEVEX_Flexera-NetworkWhoHas");
            if (runningInstances.Length == 0)
            {
                var myProcess = System.Diagnostics.Process.Start(appLocation);
                myProcess.WaitForInputIdle();
            }
            else
            {
                SetForegroundWindow(runningInstances[0].MainWindowHandle);
            }
        }
        else
        {
            acDocEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
        }
    }

    /// <summary>
    ///     Open Standalone License HostId
    /// </summary>
    [CommandMethod("MELMEVEX_PnqlStandaloneHostId", CommandFlags.Session)]
    public static void StandaloneLicenseHostIdCommand()
    {
        // Get the current document editor
        var acDocCur = Application.DocumentManager.MdiActiveDocument;
        var acDocEd = Application.DocumentManager.MdiActiveDocument.Editor;
        var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

        appDataObject = new PipeNetworkToolsApp();
        appDataObject.ReadSettings(false);

        // Same flow again, looking in the Standalone subfolder instead of Network.
        var appLocation = GetAppPath("Standalone", "MELMEVEX_Flexera-StandaloneHostId.exe");

        if (File.Exists(appLocation))
        {
            var runningInstances =
                System.Diagnostics.Process.GetProcessesByName("MELMEVEX_Flexera-StandaloneHostId");
            if (runningInstances.Length == 0)
            {
                var myProcess = System.Diagnostics.Process.Start(appLocation);
                myProcess.WaitForInputIdle();
            }
            else
            {
                SetForegroundWindow(runningInstances[0].MainWindowHandle);
            }
        }
        else
        {
            acDocEd.WriteMessage(Environment.NewLine + MessageStrings.MessageUnableToLocateExe);
        }
    }

    /// <summary>
    ///     Get the Current Assembly Directory
    /// </summary>
    public static string AssemblyDirectory
    {
        get
        {
            // CodeBase is a file URI. UriBuilder.Path gives its escaped path, and
            // UnescapeDataString restores characters such as spaces (%20 becomes a space) before
            // the directory name is taken.
            UriBuilder uri = new(Assembly.GetExecutingAssembly().CodeBase);
            var path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
    }

    /// <summary>
    ///     Return the location of the executable in other folders
    /// </summary>
    /// <param name="folderName"></param>
    /// <param name="appFileName"></param>
    /// <returns></returns>
    private static string GetAppPath(string folderName, string appFileName)
    {
        // Example: an assembly directory of C:\App\Bin\Net gives C:\App\Licensing\Network\
        // followed by the file name when folderName is Network.
        return Path.Combine(
            Directory.GetParent(Directory.GetParent(AssemblyDirectory).FullName).FullName,
            "Licensing",
            folderName,
            appFileName
        );
    }

    #region Command Event Handlers

    private static void OnCommandWillStart(object sender, CommandEventArgs e)
    {
        if (e.GlobalCommandName.ToLower().Contains("save"))
        {
        }
    }

    private static void OnCommandEnded(object sender, CommandEventArgs e)
    {
        var cmdName = e.GlobalCommandName.ToLower();
    }

    #endregion

    #region Database Event Handlers

    /// <summary> Tie all database event handlers to the given database</summary>
    public void AddDatabaseHandlers(Database db)
    {
    }

    /// <summary>Remove all database event handlers from the given database</summary>
    public void RemoveDatabaseHandlers(Database db)
    {
    }

    /// <summary>
    ///     Respond on a database save event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Database_BeginSave(object sender, DatabaseIOEventArgs e)
    {
    }

    #endregion

    #region Document Event Handlers

    /// <summary>
    /// Subscribes four document manager events. DocumentBecameCurrent drives the drawing global,
    /// the style reloads and the command hook, and the other three route to the handlers below.
    /// </summary>
    public void AddDocumentEvents()
    {
        Application.DocumentManager.DocumentCreated += DocumentCollection_DocumentCreated;
        Application.DocumentManager.DocumentBecameCurrent += DocumentCollection_DocumentChanged;
        Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
        Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
    }


    /// <summary>
    /// On deactivation the document's CommandWillStart hook and database handlers are removed.
    /// Removing a handler that is not attached does nothing, so a later removal in
    /// DocumentCollection_DocumentChanged has no further effect.
    /// </summary>
    public void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
    {
        if (e.Document != null)
        {
            e.Document.CommandWillStart -= OnCommandWillStart;
            RemoveDatabaseHandlers(e.Document.Database);
        }
    }

    /// <summary>DocumentCreated DocumentManager event</summary>
    public void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
    {
    }

    /// <summary>DocumentToBeDestroyed DocumentManager event</summary>
    public void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
    {
        // Database handlers are detached before the document is destroyed.
        RemoveDatabaseHandlers(e.Document.Database);
    }


    /// <summary>DocumentActivationChanged DocumentManager event</summary>
    public void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
    {
        // New document activated, call any document management events if needed
        Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing(e.Document);

        e.Document.CommandEnded += OnCommandEnded;

        // Style collections and the settings cache are refreshed only when the event's document is
        // the active one.
        if (e.Document == PipeNetworkToolsCore.Classes.AutoCAD.Active.Document)
        {
            StylesCollections.LoadCollections();
            CysaVia.CysaVia.LoadCollections();

            Globals.Application.InvalidateSettingsCache();
        }
    }


    /// <summary>DocumentCreated DocumentCollection event</summary>
    public void DocumentCollection_DocumentCreated(object sender, DocumentCollectionEventArgs e)
    {
    }

    /// <summary>DocumentChanged DocumentCollection event</summary>
    public void DocumentCollection_DocumentChanged(object sender, DocumentCollectionEventArgs e)
    {
        // Any exception thrown while switching documents is caught and ignored, so a failure here
        // can leave Globals.Drawing or the command hook only partly updated, with nothing
        // reported.
        try
        {
            if (e.Document != null)
            {
                // Update the Drawing global object
                Globals.Drawing = new PipeNetworkToolsCore.Objects.Drawing(e.Document);

                // When the switched-to document is active, the style collections reload and the
                // settings cache is invalidated before the command hook moves.
                if (e.Document == PipeNetworkToolsCore.Classes.AutoCAD.Active.Document)
                {
                    StylesCollections.LoadCollections();
                    CysaVia.CysaVia.LoadCollections();

                    Globals.Application.InvalidateSettingsCache();
                }

                // Change the Event Handler
                if (currentDocument != e.Document)
                {
                    // currentDocument tracks which document carries the CommandWillStart hook. The
                    // old one is unhooked before the new one is hooked, so this path leaves the
                    // hook on one document at a time.
                    if (currentDocument != null)
                    {
                        currentDocument.CommandWillStart -= OnCommandWillStart;
                    }

                    currentDocument = e.Document;
                    e.Document.CommandWillStart += OnCommandWillStart;
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    #endregion
}
