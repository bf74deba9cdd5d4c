/*
 * Runs the Network Quantities Label plug-in's start, end and commands against the example drawing,
 * and checks the settings files, drawing objects, ribbon and palette state and console text they
 * leave behind. The tests share process-wide state: the static settings fields of
 * PipeNetworkToolsCommands, the host's static ribbon event and the settings folders on disk. Most
 * tests therefore begin with Fresh, which clears that state and opens a new drawing. Output
 * captures what a command prints. Handlers, Section and ReadFile look into events and settings
 * files by reflection or by reading them back.
 */
extern alias pnql;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Ribbon.Extensions;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_PipeNetworkResources.Modules;
using PipeNetworkToolsCore.PaletteSets;
using Settings;
using Xunit;
using PnqlApp = pnql::PipeNetworkTools.PipeNetworkToolsApp;
using PnqlCommands = pnql::PipeNetworkTools.PipeNetworkToolsCommands;
using QuantifiedNetwork = pnql::PipeNetworkTools.NetworkQuantityLabel.QuantifiedNetwork;
using QuantifiedPart = pnql::PipeNetworkTools.NetworkQuantityLabel.QuantifiedPart;
using VmPipeNetworkQuantities = pnql::PipeNetworkTools.UI.ViewModels.VmPipeNetworkQuantities;

namespace PipeNetworkTools.Tests
{
    /// <summary>
    /// The Network Quantities Label plug-in (002): its start and end, and each command from where it
    /// runs here (behind the licence check and the WPF dialogs).
    /// </summary>
    public class PnqlTests
    {
        /// <summary>
        /// The folder holding the plug-in assembly. SettingsDir is "DefaultSettings" beside it, in
        /// its parent folder: an assembly in /x/bin gives /x/DefaultSettings, the path that
        /// Initialize is expected to set as appData.AppPath.
        /// </summary>
        internal static string AssemblyDir => Path.GetDirectoryName(typeof(PnqlCommands).Assembly.Location);
        internal static string SettingsDir => Path.Combine(Path.GetDirectoryName(AssemblyDir), "DefaultSettings");
        /// <summary>The settings file read when none is named (beside the settings library's folder).</summary>
        private static string SettingsFile => SettingsCollection.DefaultFileName;
        /// <summary>
        /// The file Initialize writes holding only the startup (ribbon) section.
        /// </summary>
        private static string StartupFile => Path.Combine(SettingsDir, "StartupSettings.xml");

        /// <summary>Opens the example drawing with no settings files and no settings loaded, as at a first start.</summary>
        internal static Document Fresh()
        {
            // Both fields are static, so they keep the settings of an earlier test in the same
            // process unless cleared here.
            PnqlCommands.settingsCollection = null;
            PnqlCommands.settingsRibbon = null;
            // Where is lazy, so Directory.Exists is checked just before each delete. A folder
            // already gone, or the same path given twice, is skipped instead of making
            // Directory.Delete throw.
            foreach (string dir in new[] { SettingsDir, Path.GetDirectoryName(SettingsFile) }.Where(Directory.Exists))
                Directory.Delete(dir, true);
            return TestDrawing.Open();
        }

        /// <summary>What the action writes to standard output, message boxes included (no desktop).</summary>
        internal static string Output(Action action)
        {
            // Standard output and DISPLAY are saved first so that the finally block restores them
            // even when the action throws.
            TextWriter stdout = Console.Out;
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            var writer = new StringWriter();
            Console.SetOut(writer);
            // Removing DISPLAY leaves no desktop, so message boxes are written to standard output,
            // where the StringWriter catches them.
            Environment.SetEnvironmentVariable("DISPLAY", null);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(stdout);
                Environment.SetEnvironmentVariable("DISPLAY", display);
            }
            // Read after the restore; the writer keeps everything the action printed.
            return writer.ToString();
        }

        /// <summary>The methods an event of the host calls (its handlers).</summary>
        internal static IEnumerable<MethodInfo> Handlers(Type type, object owner, string eventName)
        {
            // Reads the field behind a field-like event by its name; owner is null for a static
            // event. A field holding null, meaning no subscribers, gives an empty sequence;
            // otherwise the result has one method per subscribed delegate, duplicates included.
            var handlers = (Delegate)type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(owner);
            return handlers?.GetInvocationList().Select(d => d.Method) ?? Enumerable.Empty<MethodInfo>();
        }

        /// <summary>
        /// Returns null when the collection has no section of type T; the alignment test relies on
        /// this.
        /// </summary>
        internal static T Section<T>(SettingsCollection collection) where T : SettingsBase => (T)collection.GetSettingsByType(typeof(T));

        /// <summary>
        /// The collection is bound to the path as well as read from it, so a later write goes back
        /// to the same file.
        /// </summary>
        internal static SettingsCollection ReadFile(string path)
        {
            var collection = new SettingsCollection(path);
            collection.ReadSettingsFile(path);
            return collection;
        }

        [Fact]
        public void InitializeWritesStartupSettingsAndRegistersHandlersTerminateSavesRibbonState()
        {
            // No Settings.xml may exist after Initialize. The startup file must hold exactly one
            // section, SettingsPNTStartup.
            Fresh();
            var plugin = new PnqlCommands();
            plugin.Initialize();

            var appData = PnqlCommands.appDataObject.appData;
            Assert.Equal(SettingsDir, appData.AppPath);
            Assert.Same(appData, Globals.AppData);
            Assert.NotNull(Globals.FlexAppProgram);
            Assert.NotNull(Globals.Application);
            Assert.False(File.Exists(Path.Combine(SettingsDir, "Settings.xml")));
            Assert.Equal(new[] { typeof(SettingsPNTStartup) }, ReadFile(StartupFile).CommandSettings.Select(s => s.GetType()));
            Assert.NotNull(PnqlCommands.settingsRibbon);
            Assert.Contains(Handlers(typeof(RibbonEventManager), null, "InitializeRibbon"),
                m => m.DeclaringType == typeof(PnqlCommands) && m.Name == "LoadMyRibbonContent");

            // A drawing made current becomes the globals' drawing, and its commands are watched.
            var doc = TestDrawing.Open();
            // Opening a drawing after Initialize must switch Globals.Drawing to it and hook its
            // CommandWillStart event.
            Assert.Same(doc.Database, ((PipeNetworkToolsCore.Objects.Drawing)Globals.Drawing).Database);
            Assert.Contains(Handlers(typeof(Document), doc, "CommandWillStart"), m => m.DeclaringType == typeof(PnqlCommands));

            // Terminate keeps the ribbon section of the settings (the drawing's first) in the startup file.
            var settings = PnqlCommands.appDataObject.ReadSettings();
            // SaveSettings stores the collection in the drawing, as the ReadSettings test shows.
            Section<SettingsPNTStartup>(settings).RibbonSavedVersion = "9.8.7";
            GenSettingsFunctions.SaveSettings(appData, settings);
            // With the settings file deleted, a "9.8.7" that reaches the startup file can only
            // have come from the drawing's copy.
            File.Delete(SettingsFile);
            plugin.Terminate();
            Assert.Equal("9.8.7", Section<SettingsPNTStartup>(ReadFile(StartupFile)).RibbonSavedVersion);
        }

        [Theory]
        [InlineData("Settings.xml")]
        [InlineData("StartupSettings.xml")]
        public void InitializeTakesTheRibbonStateFromTheSettingsOrElseTheStartupFile(string file)
        {
            Fresh();
            // Run once with each file name. Either file alone must supply RibbonSavedVersion
            // "1.2.3" to Initialize.
            var saved = new SettingsCollection(Path.Combine(SettingsDir, file));
            saved.CommandSettings.Add(new SettingsPNTStartup { ShowRibbon = false, RibbonSavedVersion = "1.2.3" });
            saved.WriteSettingsFile();
            // The static event keeps the handlers added by earlier tests, so the count is taken
            // before Initialize and compared after, instead of checking for none.
            int updateHandlers = Handlers(typeof(RibbonEventManager), null, "InitializeRibbon").Count(m => m.Name == "LoadRibbonUpdates");

            new PnqlCommands().Initialize();

            Assert.Equal("1.2.3", PnqlCommands.settingsRibbon.RibbonSavedVersion);
            // A ribbon set not to show gets no update notices.
            Assert.Equal(updateHandlers, Handlers(typeof(RibbonEventManager), null, "InitializeRibbon").Count(m => m.Name == "LoadRibbonUpdates"));
        }

        [Theory]
        [InlineData(false, "drawing")]
        [InlineData(true, "file")]
        public void ReadSettingsTakesTheDrawingUnlessTheFileIsForced(bool forceFile, string expected)
        {
            Fresh();
            var app = new PnqlApp();
            // The same collection is stored in the drawing with "drawing" and then written to the
            // file with "file". The two sources differ, so the keyword shows which one
            // ReadSettings used.
            var inFile = app.CreateNewSettingsCollection();
            Section<SettingsNetworkQuantityLbl>(inFile).Keyword = "drawing";
            GenSettingsFunctions.SaveSettings(app.appData, inFile);
            Section<SettingsNetworkQuantityLbl>(inFile).Keyword = "file";
            inFile.WriteSettingsFile();

            Assert.Equal(expected, Section<SettingsNetworkQuantityLbl>(app.ReadSettings(forceFile)).Keyword);
        }

        /// <summary>
        /// Both the missing file and the old "&lt;Settings&gt;" format end with the default
        /// Keyword, which is empty; only a current-format file keeps its own keyword.
        /// </summary>
        [Theory]
        [InlineData(null, "")] // no file: the defaults are written
        [InlineData("<Settings><Global><Precision>3</Precision></Global></Settings>", "")] // old format: translated
        [InlineData("<SettingsCollection Version=\"1\"><SettingsNetworkQuantityLbl><Keyword>file</Keyword></SettingsNetworkQuantityLbl></SettingsCollection>", "file")]
        public void ReadSettingsReadsTheFileOrWritesItInTheCurrentFormat(string xml, string expected)
        {
            Fresh();
            var app = new PnqlApp();
            if (xml != null)
            {
                // Fresh deleted the settings folder, so it is created before the file is written.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, xml);
            }

            var settings = app.ReadSettings();

            Assert.Equal(expected, Section<SettingsNetworkQuantityLbl>(settings).Keyword);
            // Whatever the input, the collection read back holds these four sections in this
            // order.
            Assert.Equal(new[] { typeof(SettingsGlobals), typeof(SettingsPNTStartup), typeof(SettingsGeneral), typeof(SettingsNetworkQuantityLbl) },
                settings.CommandSettings.Select(s => s.GetType()));
            // The file on disk must now carry a Version attribute, so the old format has been
            // rewritten.
            Assert.NotNull(System.Xml.Linq.XDocument.Load(SettingsFile).Root.Attribute("Version"));
        }

        [Fact]
        public void ReadSettingsFindsABareFileNameInTheSettingsFolderAndKeepsIt()
        {
            Fresh();
            var app = new PnqlApp();
            string xml = "<SettingsCollection Version=\"1\"><SettingsNetworkQuantityLbl><Keyword>file</Keyword></SettingsNetworkQuantityLbl></SettingsCollection>";
            // Written into appData.AppPath, so ReadSettings must resolve the bare name
            // "Custom.xml" against that folder.
            string path = Path.Combine(app.appData.AppPath, "Custom.xml");
            Directory.CreateDirectory(app.appData.AppPath);
            File.WriteAllText(path, xml);

            Assert.Equal("file", Section<SettingsNetworkQuantityLbl>(app.ReadSettings(true, "Custom.xml")).Keyword);
            // The file must stay byte for byte as written: it is not rewritten when read.
            Assert.Equal(xml, File.ReadAllText(path));
        }

        [Theory]
        [InlineData("MText")]
        [InlineData("Table")]
        public void NetworkQuantityLabelPlacesTheSelectedQuantitiesAndSavesTheKeywords(string output)
        {
            // The command from behind its licence check and its dialog (which keeps the output choice).
            var doc = Fresh();
            var app = new PnqlApp();
            var settings = app.ReadSettings(false);
            var settingsGeneral = Section<SettingsGeneral>(settings);
            var settingsQty = Section<SettingsNetworkQuantityLbl>(settings);
            settingsQty.LabelOutputObject = output;
            // MenuVisibility is set false before any networks are added to the view model.
            var viewModel = new VmPipeNetworkQuantities(settingsQty, app.appData) { MenuVisibility = false };
            // The parts picked in Multiple mode: the five parts of network 100.
            var parts = new[] { "101", "102", "103", "104", "105" }.Select(h => doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(h, 16)), 0)).ToList();
            settingsGeneral.Keyword = Keywords.KeywordMultiple;
            settingsGeneral.FilterKey = Keywords.KeywordNo;

            using (var tx = doc.TransactionManager.StartTransaction())
            {
                // Each network in the drawing gets a QuantifiedNetwork holding only the picked
                // parts that belong to it, so a network with none picked is added empty.
                foreach (ObjectId networkId in GenPipeNetworkFunctions.GetPipeNetworkIdsInDwg())
                {
                    var network = new QuantifiedNetwork(networkId, app.appData);
                    foreach (var part in parts.Select(id => new QuantifiedPart(app.appData, id)).Where(p => p.NetworkId == networkId))
                        network.Add(part);
                    viewModel.QuantifiedNetworks.Add(network);
                }
                GenACADFunctions.UnhighlightAllEntities(tx);

                // Queues the reply to the next prompt, so GetPoint returns OK with (20,-15).
                TestDrawing.Answer("20,-15");
                var point = doc.Editor.GetPoint(new PromptPointOptions(string.Format(NetworkQuantityLabel.CommandGetInsertionPointLocation, settingsQty.LabelOutputObject)));
                Assert.Equal(PromptStatus.OK, point.Status);
                // InsertAsMText and InsertAsTable follow LabelOutputObject, set to the theory's
                // value above.
                if (viewModel.InsertAsMText)
                    GenACADFunctions.CreateMTEXT(point.Value, viewModel.Output, GenACADFunctions.GetTextStyleId(viewModel.LabelStyle), viewModel.LabelLayer, viewModel.LabelHeight);
                else if (viewModel.InsertAsTable)
                    GenACADFunctions.CreateTable(point.Value, viewModel.TabulateData(), GenACADFunctions.GetTableStyleID(viewModel.TableStyle), viewModel.TableLayer);
                tx.Commit();
            }
            // The keywords live in the general section while the command runs. They are copied
            // into the quantity section before both are saved.
            settingsQty.Keyword = settingsGeneral.Keyword;
            settingsQty.FilterKey = settingsGeneral.FilterKey;
            settings.ReplaceSettings(settingsQty, settingsGeneral);
            GenSettingsFunctions.SaveSettings(app.appData, settings);

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                // Only MText and Table objects are gathered, so exactly one must have been placed,
                // at the picked point.
                var placed = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).Where(o => o is MText || o is Table).ToList();
                if (output == "MText")
                {
                    var mtext = Assert.IsType<MText>(Assert.Single(placed));
                    Assert.Equal(new Autodesk.AutoCAD.Geometry.Point3d(20, -15, 0), mtext.Location);
                    // \P separates paragraphs: the network name, then one line per part type with
                    // its count.
                    Assert.Equal("Storm Network\\P2 x 300 mm Concrete Pipe, 81.23\\P3 x 1050 dia", mtext.Contents);
                }
                else
                {
                    var table = Assert.IsType<Table>(Assert.Single(placed));
                    Assert.Equal(new Autodesk.AutoCAD.Geometry.Point3d(20, -15, 0), table.Position);
                    Assert.Equal(new[] { "Storm Network", "300 mm Concrete Pipe", "", "2", "81.23" }, Enumerable.Range(0, 5).Select(c => table.Cells[1, c].TextString));
                    Assert.Equal(new[] { "Storm Network", "1050 dia", "", "3", "" }, Enumerable.Range(0, 5).Select(c => table.Cells[2, c].TextString));
                }
            }
            // A new PnqlApp reads the drawing again, proving that the Multiple keyword was saved.
            Assert.Equal(Keywords.KeywordMultiple, Section<SettingsNetworkQuantityLbl>(new PnqlApp().ReadSettings(false)).Keyword);
        }

        [Fact]
        public void SelectionAlongAnAlignmentTakesTheDefaultBandWhenTheSettingsHoldNoSection()
        {
            // The selection helper in Alignment mode, behind its dialog: the drawing has alignment
            // "Road" 5 south of P-1, from MH-1 to MH-2.
            PnqlCommands.settingsCollection = null;
            // Adds alignment "Road" along y = -5 from x 0 to 40 to the example drawing's
            // description.
            Document doc = TestDrawing.Open(TestDrawing.Example + "\n[Alignment 300]\nName = Road\nVertex = 0,-5,0\nVertex = 40,-5,0\n");
            var currentSettings = Section<SettingsAlignmentSelectionPrompts>(new PnqlApp().ReadSettings(false));
            // The settings hold no alignment section, so the view model starts from a null
            // section.
            Assert.Null(currentSettings);
            // Passed by ref: Accept, given one selected alignment and network, must return true
            // and fill currentSettings with the default band used below.
            var vm = new PipeNetworkTools.UI.ViewModels.VmSelectPartsAlongAlignments(ref currentSettings);
            vm.Alignments.Add(new PipeNetworkTools.UI.ViewModels.ListItem { Text = "Road", IsSelected = true });
            vm.PipeNetworks.Add(new PipeNetworkTools.UI.ViewModels.ListItem { Text = "Storm Network", IsSelected = true });
            Assert.True(vm.Accept());

            var parts = GenPipeNetworkFunctions.CollectAllPipesAndStructuresAlongAlignment(currentSettings);
            using (var tr = doc.TransactionManager.StartTransaction())
                // within 10 of the alignment and not past its end: P-1 and P-2 (from MH-2), MH-1, MH-2; not MH-3
                Assert.Equal(new[] { "MH-1", "MH-2", "P-1", "P-2" },
                    parts.Cast<ObjectId>().Select(id => ((Autodesk.Civil.DatabaseServices.Part)tr.GetObject(id, OpenMode.ForRead)).Name).OrderBy(n => n));
        }

        [Fact]
        public void HelpStopsAtTheLicenceBeforeLookingForTheHelpFile()
        {
            Fresh();
            // The licence check prints "no licence" through FlexAppProgram.GetLicense and returns
            // false. The command must stop there without printing the help text or the
            // missing-file message.
            string output = Output(PnqlCommands.AppCodeHelp);

            Assert.Contains("no licence", output);
            Assert.DoesNotContain("[help]", output);
            Assert.DoesNotContain("Unable to locate the help file", output);
            // The help file is expected in Resources, two folders above the assembly's folder.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(AssemblyDir)), "Resources", "BriveRia.html"),
                PnqlCommands.GetHelpFileLocation().LocalPath);
        }

        [Fact]
        public void ResetPaletteRebuildsTheShownPalettes()
        {
            Fresh();
            PaletteSetSupport.ShowSupportPalette();
            var shown = PaletteSetSupport.SupportPaletteSet;
            // With no licence the command must leave the same palette set in place; the test then
            // runs the licensed path itself.
            PnqlCommands.PNTResetPaletteCommand();
            Assert.Same(shown, PaletteSetSupport.SupportPaletteSet);

            // Behind the licence check:
            if (PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet != null)
                PaletteSetPipeNetworkTools.ResetPalette();
            if (PaletteSetSupport.SupportPaletteSet != null)
                PaletteSetSupport.ResetPalette();

            // ResetPalette must build a new palette set and show it again.
            Assert.NotSame(shown, PaletteSetSupport.SupportPaletteSet);
            Assert.True(PaletteSetSupport.SupportPaletteSet.Visible);
        }

        [Fact]
        public void SupportShowsTheSupportPalette()
        {
            Fresh();
            new PnqlCommands().Initialize();
            PaletteSetSupport.ShowSupportPalette();
            PaletteSetSupport.SupportPaletteSet.Visible = false; // closed by the user

            // Refused at the licence, the command must not reopen the palette the user closed.
            PnqlCommands.PNTSupportCommand();
            Assert.False(PaletteSetSupport.SupportPaletteSet.Visible);

            // Behind the licence check:
            PaletteSetSupport.ShowSupportPalette();
            Assert.True(PaletteSetSupport.SupportPaletteSet.Visible);
            // The palette's content and panel are private, so they are reached by reflection.
            // dynamic reads each control's Text without naming the control type.
            object content = typeof(PaletteSetSupport).GetField("content", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            dynamic panel = content.GetType().GetField("panel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(content);
            var shown = new List<string>();
            foreach (dynamic control in panel.Controls)
                shown.Add((string)control.Text);
            // The texts in the order the panel holds them, with the assembly's own version number.
            Assert.Equal(new[] { "Network Quantities Label", "Version " + typeof(PnqlCommands).Assembly.GetName().Version, "Help desk", "Videos", "Version history",
                "End user licence agreement", "Privacy statement" }, shown);
        }

        [Fact]
        public void RibbonCommandTogglesTheTab()
        {
            Fresh();
            var plugin = new PnqlCommands();
            plugin.Initialize();
            // RaiseInitializeRibbon hands the host's ribbon to the subscribed handlers. Their
            // panel building needs WPF and throws, gathered into an AggregateException that is
            // ignored.
            var ribbon = new Autodesk.Windows.RibbonControl();
            // The host's ribbon is ready; the handlers' panels need WPF, which Mono lacks.
            try { RibbonEventManager.RaiseInitializeRibbon(ribbon); }
            catch (AggregateException) { }
            // Invokes the private GetRibbonTab, which must add the plug-in's tab to that ribbon.
            RibbonTests.CreateTab(plugin);
            var tab = RibbonTests.Tab;
            Assert.Contains(tab, ribbon.Tabs);

            // Each RibCommand flips the tab's visibility: hidden after the first call, shown after
            // the second.
            plugin.RibCommand();
            Assert.False(tab.IsVisible);
            plugin.RibCommand();
            Assert.True(tab.IsVisible);
        }

        [Theory]
        [InlineData("99.0.0.0", Commands.Btn_Updates_DescriptionOutdated)]
        [InlineData(null, Commands.Btn_Updates_DescriptionCurrent)]
        public void UpdatesTellsWhetherANewerVersionIsOut(string newest, string expected)
        {
            Fresh();
            string source = Path.Combine(SettingsDir, "updates.txt");
            Directory.CreateDirectory(SettingsDir);
            // A null newest writes "PNQL=". In that case the variable below is cleared, so no
            // update source is named.
            File.WriteAllText(source, "PNQL=" + newest);
            Environment.SetEnvironmentVariable(SoftwareDefinition.UpdateSourceVariable, newest == null ? null : source);
            try
            {
                var plugin = new PnqlCommands();
                plugin.Initialize();
                string output = Output(plugin.RibUpdates);
                Assert.Contains(expected, output);
                // "New version: " appears only when a newer version is reported.
                Assert.Equal(newest != null, output.Contains("New version: " + newest));
            }
            finally
            {
                // Cleared in finally so that later tests see no update source.
                Environment.SetEnvironmentVariable(SoftwareDefinition.UpdateSourceVariable, null);
            }
        }

        [Theory]
        [InlineData("MELMEVEX_PnqlNetworkBorrowLicense", "Network", "MELMEVEX_NetworkBorrowLicenseUtility")]
        [InlineData("MELMEVEX_PnqlNetworkLicenseWhoHas", "Network", "MELMEVEX_Flexera-NetworkWhoHas")]
        [InlineData("MELMEVEX_PnqlStandaloneHostId", "Standalone", "MELMEVEX_Flexera-StandaloneHostId")]
        public void LicensingLaunchersStartTheUtilityOrSayItIsMissing(string command, string folder, string utility)
        {
            Fresh();
            // Found by global name, ignoring case, as the host would match it.
            Action launch = () => RibbonTests.CommandMethods(typeof(PnqlCommands).Assembly)[command].Invoke(null, null);
            // The utilities are sought in Licensing, two folders above the assembly's folder,
            // under Network or Standalone.
            string licensing = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(PnqlCommands.AssemblyDirectory)), "Licensing");
            string exe = Path.Combine(licensing, folder, utility + ".exe");
            string marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // Fresh leaves no utility, so the missing-exe message must appear first.
                Assert.Contains(MessageStrings.MessageUnableToLocateExe, Output(launch));

                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                // A shell script acts as the utility: it writes the marker to show it ran, then
                // sleeps 5 seconds as a utility that stays open.
                File.WriteAllText(exe, "#!/bin/sh\necho started > '" + marker + "'\nsleep 5\n"); // a utility stays open
                // chmod makes the script executable, without which it cannot be started on Unix.
                System.Diagnostics.Process.Start("chmod", "+x '" + exe + "'").WaitForExit();
                Assert.DoesNotContain(MessageStrings.MessageUnableToLocateExe, Output(launch));
                // Polls up to 50 × 100 ms = 5 s for the marker, since the launcher does not wait
                // for the utility.
                for (int i = 0; i < 50 && !File.Exists(marker); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.True(File.Exists(marker));
            }
            finally
            {
                // Removes the Licensing folder so that later runs again find no utility.
                if (Directory.Exists(licensing))
                    Directory.Delete(licensing, true);
                File.Delete(marker);
            }
        }
    }
}
