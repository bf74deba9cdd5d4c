/*
 * Drives the slope plug-in's jobs against test drawings. Each test opens a drawing, loads the
 * plug-in, queues prompt answers with TestDrawing.Answer, then calls the workers the commands
 * reach, many of them private and reached through reflection. SlopeRun is the shared path for
 * re-grading a run: it finds the MH-1 to MH-3 path, seeds the static totalLength, calls
 * SlopeAcrossPipesBySlope or SlopeAcrossPipesByInverts with settings from MultipleSettings, and
 * resizes the structures only when the worker goes on. Results are read back by hex handle through
 * Id, Get and Invert. Static state such as appDataObject, settingsRibbon, lastSetElevAdj and the
 * palette set carries across tests, so each test calls Start or TestDrawing.Open before anything
 * else.
 */
extern alias sapn;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_PipeNetworkResources.Localization;
using PipeNetworkTools.UI.ViewModels;
using PipeNetworkToolsCore.Enums;
using PipeNetworkToolsCore.Objects;
using PipeNetworkToolsCore.PaletteSets;
using Settings;
using Settings.Enums;
using Xunit;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using GPN = PipeNetworkTools.GenPipeNetworkFunctions;
using Pipe = Autodesk.Civil.DatabaseServices.Pipe;
using SapnApp = sapn::PipeNetworkTools.PipeNetworkToolsApp;
using SapnCommands = sapn::PipeNetworkTools.PipeNetworkToolsCommands;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Structure = Autodesk.Civil.DatabaseServices.Structure;

namespace PipeNetworkTools.Tests
{
    /// <summary>
    /// The jobs of the Slope Across Pipe Networks plug-in (003), each begun behind its licence check
    /// and behind the methods that name WPF types, with what the command calls after them.
    /// </summary>
    public class SapnTests
    {
        /// <summary>
        /// Sets both Static and Instance, so one value finds the static totalLength field and
        /// workers as well as instance methods such as ObtainPipeRuns and ProcessElevations.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        // The example drawing plus manhole MH-4 on pipe P-3, drawn from MH-2 up to MH-4: a branch.
        private static string Branched => TestDrawing.Example + @"
[Structure 107]
Name = MH-4
NetworkId = 100
Position = 40,30,100.4
RimElevation = 100.4
SumpElevation = 97.5
[Pipe 106]
Name = P-3
NetworkId = 100
InnerDiameterOrWidth = 0.3
InnerHeight = 0.3
WallThickness = 0.03
StartPoint = 40,0,97.65
EndPoint = 40,30,97.95
StartStructureId = 102
EndStructureId = 107
";

        // The drawing opened as the host opens it, then the plug-in loaded (its Initialize).
        private static Document Start(string drawing = null)
        {
            // The drawing argument goes to TestDrawing.Open unchanged. Opening comes before
            // Initialize, so the drawing is already there when the plug-in loads.
            Document doc = TestDrawing.Open(drawing);
            // A new command object on each Start; the tests then reach the plug-in only through
            // its static members.
            new SapnCommands().Initialize();
            return doc;
        }

        /// <summary>
        /// Read again on every access, not cached, so each test sees appDataObject as its own Start
        /// left it.
        /// </summary>
        private static SapnApp App => SapnCommands.appDataObject;

        /// <summary>
        /// Section numbers in the drawing text are hex handles, so "105" is parsed as 0x105 (261).
        /// With createIfNotFound false, a handle that is not in the database gives a null ObjectId
        /// rather than a new one.
        /// </summary>
        private static ObjectId Id(Document doc, string handle) =>
            doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);

        /// <summary>
        /// Lets a test go from a handle string to the object in one call.
        /// </summary>
        private static T Get<T>(Document doc, string handle) where T : DBObject => Get<T>(doc, Id(doc, handle));

        /// <summary>
        /// Each read opens its own transaction for read only and never commits, so the asserts
        /// change nothing in the drawing and need no transaction of their own.
        /// </summary>
        private static T Get<T>(Document doc, ObjectId id) where T : DBObject
        {
            using (Transaction tr = doc.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// Turns a centerline end into an invert by taking off half the inner width, not
        /// InnerHeight. P-3 drawn at 97.65 with a 0.3 bore gives 97.5.
        /// </summary>
        private static double Invert(Pipe p, bool start) => (start ? p.StartPoint.Z : p.EndPoint.Z) - p.InnerDiameterOrWidth / 2;

        /// <summary>
        /// Collects what the action writes to Console so the test can search it for messages.
        /// </summary>
        private static string Captured(Action action)
        {
            // The previous writer is kept so the finally can put it back even when the action
            // throws; an exception still propagates, so nothing is returned in that case.
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // The slope section as PipeSlopeMultipleCommand hands it on: the global modes put in where it says so.
        private static SettingsCollection MultipleSettings(AlignMode? align = null, SlopeMode? slope = null)
        {
            // Starts from the settings as the plug-in reads them, so the globals section is the
            // real one.
            SettingsCollection collection = App.ReadSettings(false);
            var psm = (SettingsPipeSlopeSingleMultiple)collection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
            // When there is no slope section, a default one is put into the collection so the
            // workers find it by type.
            if (psm == null)
            {
                psm = new SettingsPipeSlopeSingleMultiple();
                collection.ReplaceSettings(psm);
            }
            var globals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));
            // UseGlobals is true exactly when no mode was passed.
            // MultipleSettings(AlignMode.Invert) gives AlignModeUseGlobals false with Invert, and
            // SlopeModeUseGlobals true with the globals' slope mode.
            psm.AlignModeUseGlobals = align == null;
            psm.SlopeModeUseGlobals = slope == null;
            // Even when the globals are used, the section's own mode is set to the globals' value,
            // so either path through the UseGlobals check resolves to the same mode.
            psm.ElevationMode = align ?? globals.AlignPipesMode;
            psm.SlopeMode = slope ?? globals.SlopeMode;
            return collection;
        }

        /// <summary>
        /// The run MH-1 to MH-3 re-graded as MultiplePrompt does after CollectPipeRun (which names WPF
        /// types): the shortest path with its end part, then its private worker (Slope or Inverts), the
        /// structures resized.
        /// </summary>
        private static bool SlopeRun(Document doc, string worker, SettingsCollection collection, params string[] answers)
        {
            // The answers are taken in prompt order. For Inverts that is start elevation, end
            // elevation, drop; for Slope it is start elevation, slope, drop. A "*Cancel*" entry
            // stands for a cancelled prompt.
            TestDrawing.Answer(answers);
            // Receives the path length through ref; the tests do not use it.
            double length = 0;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // The path runs from MH-1 (handle 101) to MH-3 (handle 103). The transaction must
                // already be open because the workers and GetObject calls below rely on it.
                ObjectIdCollection run = Network.FindShortestNetworkPath(Id(doc, "101"), Id(doc, "103"), ref length);
                // MH-3 is added at the end, so the run passed to the worker and to
                // UpdateStructures includes the last structure.
                run.Add(Id(doc, "103"));
                // The worker reads the run length from this static field rather than from an
                // argument, so it must be set before the call.
                typeof(SlopeAcrossPipes).GetField("totalLength", Hidden).SetValue(null, GPN.GetTotalPipeLength(run));
                // no start structure picked; the first pipe's start held, as MultiplePrompt finds for this run
                bool proceed = (bool)typeof(SlopeAcrossPipes).GetMethod("SlopeAcrossPipesBy" + worker, Hidden)
                    .Invoke(null, new object[] { doc, true, false, true, run, collection, App.appData, App.SlopeCatalogPath });
                // Structures are resized only when the worker went on. The transaction is
                // committed either way; after a cancel the pipes keep their drawn elevations, as
                // the cancel test checks.
                if (proceed)
                    GPN.UpdateStructures(run);
                tr.Commit();
                return proceed;
            }
        }

        #region Jobs

        /// <summary>
        /// Follows the assign-slope job with the selection in All mode and the slope mode forced to
        /// Promille.
        /// </summary>
        [Fact]
        public void AssignPipeSlopeValues_StoresTheTypedSlopeOnEachPipeForTheSlopeTools()
        {
            Document doc = Start();
            SettingsCollection collection = App.ReadSettings(false);
            var section = (SettingsAssignPipeSlopeValues)collection.GetSettingsByType(typeof(SettingsAssignPipeSlopeValues)) ?? new SettingsAssignPipeSlopeValues();
            var globals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));
            section.SlopeModeUseGlobals = false;
            section.SlopeMode = SlopeMode.Promille;
            // The same UseGlobals choice the command makes. With UseGlobals just set to false, it
            // resolves to Promille.
            SlopeMode mode = section.SlopeModeUseGlobals == true ? globals.SlopeMode : section.SlopeMode;

            // At Promille, 15 is stored as the decimal 0.015, as the asserts below expect.
            TestDrawing.Answer("15");
            ObjectIdCollection pipes;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                pipes = GPN.CollectAllPipes(); // what the selection gives in its All mode
                // The last slope used, SlopeAcrossPipes.slopeValue, is offered as the prompt's
                // default.
                double slope = Convert.ToDouble(GenSelectionPrompts.PromptForSlope(doc, PromptStrings.PromptEnterSlope + ": ", mode, false, SlopeAcrossPipes.slopeValue, false));
                foreach (ObjectId id in pipes)
                    GPN.AddPipeSlopeXdata(id, ((Pipe)id.GetObject(OpenMode.ForRead)).Handle.ToString(), slope.ToString(), App.appData);
                GenACADFunctions.UnhighlightAllEntities(tr);
                tr.Commit();
            }

            // The example drawing has two pipes, P-1 (104) and P-2 (105), so All mode finds both.
            Assert.Equal(2, pipes.Count);
            foreach (ObjectId id in pipes)
                Assert.Equal(0.015, Convert.ToDouble(GPN.XDATAGetAssociatedPipeSlope(id, App.appData)), 9);
            // Storing the xdata also registers the plug-in's application name with the
            // "-PipeSlope" suffix in the drawing.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
                Assert.True(((RegAppTable)tr.GetObject(doc.Database.RegAppTableId, OpenMode.ForRead)).Has(App.appData.AppName + "-PipeSlope"));
        }

        [Fact]
        public void AssignStructureDropValues_StoresTheDropWhichTheRunThenTakes()
        {
            Document doc = Start();
            // lastSetElevAdj is static and outlives a test, so it is reset before it serves as the
            // prompt's default.
            PipeNetworkToolsGlobals.lastSetElevAdj = 0;
            TestDrawing.Answer("0.05");
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                double drop = GenSelectionPrompts.PromptForElevationAdjustment(doc, PromptStrings.PromptEnterStructureDrop + ": ", PipeNetworkToolsGlobals.lastSetElevAdj, false);
                PipeNetworkToolsGlobals.lastSetElevAdj = drop;
                // The drop goes on MH-2 (handle 102), the middle structure of the MH-1 to MH-3
                // run.
                GPN.AddStructureDropXdata(Id(doc, "102"), "102", drop.ToString(), App.appData);
                tr.Commit();
            }
            Assert.Equal(0.05, PipeNetworkToolsGlobals.lastSetElevAdj);
            Assert.Equal("0.05", GPN.XDATAGetStructureDrop(Id(doc, "102"), App.appData));

            // By inverts 97.8 to 96.8 with a common drop of 0.1: MH-2 takes its own 0.05 instead.
            Assert.True(SlopeRun(doc, "Inverts", MultipleSettings(AlignMode.Invert), "97.8", "96.8", "0.1"));
            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105");
            // Both pipes have 0.3 bores, so the gap between centerline ends at MH-2 equals the
            // invert drop.
            Assert.Equal(0.05, p1.EndPoint.Z - p2.StartPoint.Z, 6);
            // The end invert at MH-3 still matches the typed 96.8, so the drop is absorbed
            // upstream and does not move the end.
            Assert.Equal(96.8, Invert(p2, false), 6);
        }

        [Fact]
        public void AssignStructureSkips_FlagsTheStructureWhichTheRunThenPasses()
        {
            Document doc = Start();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                GPN.AddStructureSkipXdata(Id(doc, "102"), App.appData);
                tr.Commit();
            }
            // Only the flagged structure reports the skip; MH-1 stays unflagged.
            Assert.True(GPN.CheckForSkipXData(Id(doc, "102"), App.appData));
            Assert.False(GPN.CheckForSkipXData(Id(doc, "101"), App.appData));

            Assert.True(SlopeRun(doc, "Inverts", MultipleSettings(AlignMode.Invert), "97.8", "96.8", "0.1"));
            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105");
            // Although the common drop is 0.1, the pipes meet at MH-2 with no step, because the
            // skipped structure takes none.
            Assert.Equal(p1.EndPoint.Z, p2.StartPoint.Z, 6);
            Assert.Equal(96.8, Invert(p2, false), 6);
        }

        /// <summary>
        /// Re-creates the single-pipe command's steps with Crown alignment and Promille slopes, to
        /// show which elevation form and slope unit the prompts use.
        /// </summary>
        [Fact]
        public void PipeSlopeSingle_RegradesThePickedPipeBySlopeInTheModesOfTheSettings()
        {
            Document doc = Start();
            SettingsCollection collection = MultipleSettings(AlignMode.Crown, SlopeMode.Promille);
            var section = (SettingsPipeSlopeSingleMultiple)collection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
            var globals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));
            // Both modes resolve to the section's own values, because MultipleSettings was given
            // both.
            AlignMode align = section.AlignModeUseGlobals == true ? globals.AlignPipesMode : section.ElevationMode;
            SlopeMode mode = section.SlopeModeUseGlobals == true ? globals.SlopeMode : section.SlopeMode;

            // PipeSlopeWithProfileBySlope past PromptPipe (which names WPF types): P-1 picked near its start
            // (first the Pipe keyword, which takes the picked pipe's nearer end; Escape at the adjustment adds nothing)
            TestDrawing.Answer("Pipe", "h:104@1,0", "*Cancel*", "98.4", "-5");
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var p = (Pipe)tr.GetObject(Id(doc, "104"), OpenMode.ForRead);
                // The first prompt takes the Pipe keyword and the pick and returns P-1's existing
                // start in Crown form; this shows the keyword path gives the same value as
                // GetPipeStartElevation.
                Assert.Equal(GPN.GetPipeStartElevation(p, align), GenSelectionPrompts.PromptForElevation(doc, "start", 0, align), 6);
                double elev = GenSelectionPrompts.PromptForElevation(doc, "start", GPN.GetPipeStartElevation(p, align), align);
                // The typed 98.4 is a crown elevation. Taking half the 0.3 bore turns it into the
                // centerline 98.25 that StartPoint needs.
                elev = GPN.CalculatePipeInputElevation(p, elev, align);
                var typed = doc.Editor.GetDouble(new Autodesk.AutoCAD.EditorInput.PromptDoubleOptions(PromptStrings.PromptEnterSlope));
                // At Promille, -5 becomes -0.005, rounded to four places.
                double slope = Math.Round(GenMath.ConvertSlopeToDecimal(typed.Value, mode), 4);
                // P-1 has no stored slope and no catalog entry, so both sources answer "n/a" and
                // the typed slope is the one applied.
                Assert.Equal("n/a", GPN.XDATAGetAssociatedPipeSlope(p.ObjectId, App.appData));
                Assert.Equal("n/a", GPN.GetPipeSlopeByCatalogSize(p.ObjectId, collection, App.appData, App.SlopeCatalogPath));
                // The pipe was opened for read, and it must be writable before its points change.
                p.UpgradeOpen();
                // The start is moved first, because SetSlopeHoldStart keeps the start and moves
                // the end; in the other order the slope would hang from the old start.
                p.StartPoint = new Autodesk.AutoCAD.Geometry.Point3d(p.StartPoint.X, p.StartPoint.Y, elev);
                p.SetSlopeHoldStart(slope);
                // Both end structures are passed so each one can follow the moved inverts.
                GPN.UpdateStructures(new ObjectIdCollection(new[] { p.StartStructureId, p.EndStructureId }));
                tr.Commit();
            }

            Pipe p1 = Get<Pipe>(doc, "104");
            Assert.Equal(98.25, p1.StartPoint.Z, 6);   // crown 98.4 less half the 0.3 bore
            Assert.Equal(-0.005, p1.Slope, 6);
            Assert.Equal(Invert(p1, true), Get<Structure>(doc, "101").SumpElevation, 6);   // resized
        }

        [Fact]
        public void PipeSlopeMultiple_RegradesTheRunBySlopeWithTheDropAndResizesTheStructures()
        {
            Document doc = Start();
            // With both modes from the globals, the typed -2 gives the -0.02 slope asserted below,
            // and 0.1 is the drop at MH-2.
            Assert.True(SlopeRun(doc, "Slope", MultipleSettings(), "97.9", "-2", "0.1"));

            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105");
            Assert.Equal(97.9, Invert(p1, true), 6);
            Assert.Equal(-0.02, p1.Slope, 6);
            Assert.Equal(-0.02, p2.Slope, 6);
            Assert.Equal(0.1, p1.EndPoint.Z - p2.StartPoint.Z, 6);
            // resized: the sump (controlled by depth 0) follows the lowest invert in each manhole
            Assert.Equal(Invert(p2, true), Get<Structure>(doc, "102").SumpElevation, 6);
            Assert.Equal(Invert(p2, false), Get<Structure>(doc, "103").SumpElevation, 6);
        }

        [Fact]
        public void BranchingPipeSlopes_TracesARunToEachOpenEndAndAppliesTheAcceptedElevations()
        {
            Document doc = Start(Branched);
            // Alignment is forced to Invert, so run elevations are read and applied as inverts.
            SettingsCollection collection = App.ReadSettings(false);
            var section = (SettingsPipeSlopeSingleMultiple)collection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple)) ?? new SettingsPipeSlopeSingleMultiple();
            var globals = (SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals));
            section.AlignModeUseGlobals = false;
            section.ElevationMode = AlignMode.Invert;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // P-2 is made larger so the runs cross a size change, where centerlines differ but
                // inverts must meet.
                Pipe big = (Pipe)Id(doc, "105").GetObject(OpenMode.ForWrite);
                big.InnerDiameterOrWidth = big.InnerHeight = 0.45;   // P-2 is 450 mm, P-1 and P-3 300 mm
                var runs = new ApplySystemSlopeFromPart(App.appData, collection, section, globals, (LowPartSystemMode)0);
                // MH-3 (handle 103) is the low part the runs are traced up from.
                typeof(ApplySystemSlopeFromPart).GetMethod("ObtainPipeRuns", Hidden).Invoke(runs, new object[] { Id(doc, "103"), false, false, null });

                PipeRun main = Assert.Single(runs.BranchedPipeRuns);
                PipeRun branch = Assert.Single(main.ChildRuns);
                Assert.Equal("MH-3", main.StartPartName);
                Assert.Equal("MH-1", main.EndPartName);
                Assert.Equal("MH-4", branch.EndPartName);
                // P-2's end is drawn at 97.037689; with the 0.45 bore that gives 97.037689 - 0.225
                // = 96.812689.
                Assert.Equal(96.812689, main.LowElevation, 6);   // lowest invert into MH-3
                Assert.Equal(97.8, main.HighElevation, 6);       // invert out of MH-1
                Assert.Equal(97.8, branch.HighElevation, 6);     // invert out of MH-4

                // the dialog's rows as SelectApplyFromLowPoint builds them; the user raises the high ends by 0.3
                var rows = runs.BranchedPipeRuns.Select(pr =>
                {
                    var row = Row(false, pr, globals);
                    row.ChildRuns.AddRange(pr.ChildRuns.Select(c => Row(true, c, globals)));
                    return row;
                }).ToList();
                // Each high end, main run and branch alike, goes from 97.8 to 98.1, the values
                // asserted after processing.
                foreach (PipeRunDisplay row in rows.SelectMany(r => new[] { r }.Concat(r.ChildRuns)))
                    row.ApplyHighElev = row.HighElevation + 0.3;
                var vm = new VmPipeRuns(rows, App.appData, section.SlopeMode, "", "", "");
                // Accept must succeed before the rows' values are copied back.
                Assert.True(vm.Accept());
                // its copy-back loop, then ProcessElevations
                foreach (PipeRunDisplay prds in rows)
                    foreach (PipeRun tmp in runs.PipeRuns.Where(r => r.Name.ToString() == prds.Text))
                    {
                        tmp.LowElevation = prds.ApplyLowElev;
                        tmp.HighElevation = prds.ApplyHighElev;
                        tmp.ApplySlope = prds.ApplySlope;
                    }
                // ProcessElevations reads the accepted elevations from the runs and writes them to
                // the pipes, all inside the open transaction.
                typeof(ApplySystemSlopeFromPart).GetMethod("ProcessElevations", Hidden).Invoke(runs, new object[] { vm });
                tr.Commit();
            }

            // main run MH-3 <- P-2 <- MH-2 <- P-1 <- MH-1, both pipes drawn toward the low point
            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105"), p3 = Get<Pipe>(doc, "106");
            // The low end applied is the row's displayed value, not the exact one: Row rounded
            // 96.812689 to the globals' precision, and 96.81 is what comes back.
            Assert.Equal(96.81, Invert(p2, false), 6);    // the accepted low end at MH-3
            Assert.Equal(98.1, Invert(p1, true), 6);      // the accepted high end at MH-1
            // Inverts, not centerlines, meet at MH-2, even though P-1 is 0.3 and P-2 is 0.45.
            Assert.Equal(Invert(p2, true), Invert(p1, false), 6);   // inverts meet at MH-2 whatever the sizes
            Assert.True(p1.Slope < 0 && p2.Slope < 0);
            // branch MH-2 -> P-3 -> MH-4, drawn away from the low point
            Assert.Equal(97.5, Invert(p3, true), 6);
            Assert.Equal(98.1, Invert(p3, false), 6);
            Assert.True(p3.Slope > 0);
        }

        /// <summary>
        /// Builds a dialog row from a run. The shown function formats each number to the globals'
        /// precision and leading zeros, then parses it back, so rows hold the rounded values the
        /// dialog shows.
        /// </summary>
        private static PipeRunDisplay Row(bool child, PipeRun pr, SettingsGlobals g)
        {
            Func<double, double> shown = v => double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(v, g.Precision), g.LeadingZeros));
            // The slope column is the percent rise over the run's 2D length, |high - low| / length
            // * 100, to match the Percent mode passed in.
            return new PipeRunDisplay(child, SlopeMode.Percent, g.Precision, g.LeadingZeros, null, null, pr.Name, shown(pr.TotalLength2d),
                shown(Math.Abs(pr.HighElevation - pr.LowElevation) / pr.TotalLength2d * 100), shown(pr.LowElevation), shown(pr.HighElevation),
                pr.StartPartName, pr.EndPartName, 0, pr.IsStartPartStructure, pr.IsEndPartStructure);
        }

        [Fact]
        public void InitializeAndTerminate_WriteTheStartupSettingsAndRegisterTheDocumentHandlers()
        {
            TestDrawing.Open();
            // A fresh app object gives the settings folder before the plug-in is loaded.
            var startup = Path.Combine(new SapnApp().appData.AppPath, "StartupSettings.xml");
            // Both settings files are deleted, so the file seen after Initialize must have been
            // written by it.
            File.Delete(startup);
            File.Delete(Path.Combine(Path.GetDirectoryName(startup), "Settings.xml"));
            // The event's backing delegate field is read by reflection to count its subscribers.
            FieldInfo became = AcAp.DocumentManager.GetType().GetField("DocumentBecameCurrent", Hidden);
            // Only handlers from the plug-in's assembly are counted, and an event with no
            // subscribers counts as 0.
            Func<int> handlers = () => ((Delegate)became.GetValue(AcAp.DocumentManager))?.GetInvocationList()
                .Count(d => d.Method.DeclaringType.Assembly == typeof(SapnCommands).Assembly) ?? 0;
            // Earlier tests in the same process may have subscribed already, so the assert
            // compares against this baseline.
            int before = handlers();

            var plugin = new SapnCommands();
            plugin.Initialize();
            Assert.True(File.Exists(startup));
            Assert.Equal(before + 1, handlers());
            // Opening another drawing makes it current, and the plug-in's shared drawing object
            // then holds that drawing's database.
            Document other = TestDrawing.Open();
            Assert.Same(other.Database, ((Drawing)MELMEVEX_PipeNetworkResources.Modules.Globals.Drawing).Database);
            // however many drawing objects the switches made, one of them listens to the document manager
            var activated = (Delegate)AcAp.DocumentManager.GetType().GetField("DocumentActivated", Hidden).GetValue(AcAp.DocumentManager);
            Assert.Single(activated.GetInvocationList(), d => d.Target is Drawing);

            // Deleted again, so what is read next can only come from Terminate.
            File.Delete(startup);
            plugin.Terminate();
            var written = new SettingsCollection(startup);
            written.ReadSettingsFile(startup);
            // Terminate writes exactly one command section, the startup settings.
            Assert.IsType<SettingsPNTStartup>(Assert.Single(written.CommandSettings));
        }

        [Fact]
        public void Settings_SavingTheAcceptedDialogMarksTheDrawingInitialised()
        {
            Start();
            SettingsCollection collection = App.ReadSettings(false);
            ((SettingsGlobals)collection.GetSettingsByType(typeof(SettingsGlobals))).UIDwgInit = true;
            GenSettingsFunctions.SaveSettings(App.appData, collection);

            Assert.True(((SettingsGlobals)App.ReadSettings(false).GetSettingsByType(typeof(SettingsGlobals))).UIDwgInit);
            // Saving also leaves settings in the drawing itself.
            Assert.NotNull(GenSettingsFunctions.ReadSettingsFromDrawing(App.appData));
        }

        [Fact]
        public void ExtendedSettingsManager_ShowsThePaletteBehindTheLicence()
        {
            Start();
            // An earlier test may have left the palette showing, so it is hidden first to make the
            // next assert meaningful.
            if (PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet != null)
                PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet.Visible = false;
            // Run without a licence, the command must not show the palette; a palette that does
            // not exist counts as not visible.
            SapnCommands.SAPExtendedSettingsManagerCommand();
            Assert.False(PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet?.Visible ?? false);

            // Behind the licence check:
            Assert.NotNull(App.ReadSettings(false));
            // These are the steps the command takes after a passed licence check.
            PaletteSetPipeNetworkTools.ShowPNTPalette(App.SlopeCatalogPath);
            PaletteSetPipeNetworkTools.ChangeSlopeAssignmentVisibility(true);
            Assert.True(PaletteSetPipeNetworkTools.PipeNetworkToolsPaletteSet.Visible);
        }

        [Fact]
        public void SlopeCatalog_GivesTheSlopeOfAListedSizeFromTheSettingsFolder()
        {
            // P-1 (300 mm round) and a 450 mm pipe that the catalog does not list
            Document doc = Start(TestDrawing.Example + "\n[Pipe 106]\nNetworkId = 100\nInnerDiameterOrWidth = 0.45\nStartPoint = 0,30,98\nEndPoint = 30,30,97.7\n");
            SettingsCollection collection = MultipleSettings();
            ((SettingsPipeSlopeSingleMultiple)collection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple))).UseCatalog = true;
            // The catalog is written into the settings folder, where App.SlopeCatalogPath leads
            // the lookup.
            string catalog = Path.Combine(App.appData.AppPath, "SlopeCatalog.xml");
            Directory.CreateDirectory(App.appData.AppPath);
            // The catalog lists a single size: a metric round pipe of height 0.3 with slope 0.004.
            File.WriteAllText(catalog, "<SlopeCatalogSettings><SlopeCatalogList><PipeStandardData><Unit>Metric</Unit><PipeShape>Round</PipeShape>" +
                "<PipeHeight>0.3</PipeHeight><PipeSlope>0.004</PipeSlope></PipeStandardData></SlopeCatalogList></SlopeCatalogSettings>");

            // P-1 is 0.3 round and matches the one entry; the 0.45 pipe matches none and gives
            // "n/a".
            Assert.Equal("0.004", GPN.GetPipeSlopeByCatalogSize(Id(doc, "104"), collection, App.appData, App.SlopeCatalogPath));
            Assert.Equal("n/a", GPN.GetPipeSlopeByCatalogSize(Id(doc, "106"), collection, App.appData, App.SlopeCatalogPath));
            // Not in a finally, so a failing assert leaves the catalog for later tests.
            File.Delete(catalog);
        }

        [Fact]
        public void ToggleUpdateIdentifier_WritesTheUpdateStateOfTheStartupSettings()
        {
            Start();
            // The ribbon control the initialise event reports as ready.
            var ribbon = new Autodesk.Windows.RibbonControl();
            // The host's ribbon is ready; the handlers' panels need WPF, which Mono lacks.
            try { Autodesk.AutoCAD.Ribbon.Extensions.RibbonEventManager.RaiseInitializeRibbon(ribbon); }
            catch (AggregateException) { }
            // the tab CreateRibbonContent gets (after the panels, whose images are WPF)
            typeof(SapnCommands).GetMethod("GetRibbonTab", Hidden).Invoke(new SapnCommands(), null);
            // The created tab is the one tab on the ribbon.
            Assert.Equal("SapnRibbon", ribbon.Tabs.Single().Id);
            // Both values are reset, so the toggle below must turn the badges on and stamp the
            // current version.
            SapnCommands.settingsRibbon.ShowCommandUpdates = false;
            SapnCommands.settingsRibbon.RibbonSavedVersion = "";

            new SapnCommands().RibToggleUpdateIdentifier();

            // The settings are read again from disk, so the assert checks what was written, not
            // only the in-memory object.
            var written = new SettingsCollection(SapnCommands.settingsCollection.FileName);
            written.ReadSettingsFile(written.FileName);
            var startup = (SettingsPNTStartup)written.GetSettingsByType(typeof(SettingsPNTStartup));
            Assert.True(startup.ShowCommandUpdates);
            Assert.Equal(SapnCommands.appCommon.software.CurrentVersion.ToString(), startup.RibbonSavedVersion);
        }

        [Theory]
        [InlineData("MELMEVEX_SapnNetworkBorrowLicense")]
        [InlineData("MELMEVEX_SapnNetworkLicenseWhoHas")]
        [InlineData("MELMEVEX_SapnStandaloneHostId")]
        public void LicensingLaunchers_SayWhenTheUtilityIsAbsent(string command)
        {
            TestDrawing.Open();
            // Finds the launcher by its global command name; Single throws if no method or more
            // than one has that name.
            MethodInfo launcher = typeof(SapnCommands).GetMethods().Single(m =>
                m.GetCustomAttribute<Autodesk.AutoCAD.Runtime.CommandMethodAttribute>()?.GlobalName == command);
            // The launcher is static, so it is invoked with a null target and no arguments.
            Assert.Contains(MessageStrings.MessageUnableToLocateExe, Captured(() => launcher.Invoke(null, null)));
        }

        [Fact]
        public void Help_StopsAtTheLicenceThenShowsTheHelpFileOrSaysItIsAbsent()
        {
            Start();
            // Without a licence, AppCodeHelp stops before it looks for or opens the help file.
            string output = Captured(SapnCommands.AppCodeHelp);
            Assert.Contains("no licence", output);
            Assert.DoesNotContain("[help]", output);
            Assert.DoesNotContain("Unable to locate the help file", output);

            // Behind the licence check, as AppCodeHelp goes on: the help file, absent and then present.
            string fileName = SapnCommands.GetHelpFileLocation().LocalPath;
            // The help file is looked up under a Resources folder by a fixed file name.
            Assert.EndsWith(Path.Combine("Resources", "MELMEVEX_SlopeAcrossPipes.html"), fileName);
            MethodInfo box = typeof(MELMEVEX_AppCoreResources.Core.UiUtility).GetMethod("ShowMessageBoxError");
            // The lines AppCodeHelp runs after a passed licence check: an error box if the file is
            // absent, otherwise the host's help viewer.
            Action help = () =>
            {
                if (!File.Exists(fileName))
                {
                    box.Invoke(null, new object[] { "Error", "Unable to locate the help file", fileName, null });
                    return;
                }
                Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(fileName, "");
            };
            // The file does not exist yet, so the error box's text is what gets written.
            Assert.Contains("Unable to locate the help file", Captured(help));
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, "<html></html>");
            try
            {
                Assert.Contains("[help] " + fileName, Captured(help));
            }
            finally
            {
                // Removed even if the assert fails, so the next run starts with the file absent.
                File.Delete(fileName);
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// Each typed value is the same -0.02 in a different unit: -2 percent, -20 promille, -0.02
        /// as a decimal, and -50 in S3M, which also comes out at -0.02 as asserted.
        /// </summary>
        [Theory]
        [InlineData(SlopeMode.Percent, "-2")]
        [InlineData(SlopeMode.Promille, "-20")]
        [InlineData(SlopeMode.Decimal, "-0.02")]
        [InlineData(SlopeMode.S3M, "-50")]
        public void SlopingARun_TakesTheTypedSlopeInTheSlopeModeOfTheSettings(SlopeMode mode, string typed)
        {
            Document doc = Start();
            // A zero drop keeps one slope through MH-2, so both pipes show the converted value.
            Assert.True(SlopeRun(doc, "Slope", MultipleSettings(AlignMode.Invert, mode), "97.9", typed, "0"));
            Assert.Equal(-0.02, Get<Pipe>(doc, "104").Slope, 6);
            Assert.Equal(-0.02, Get<Pipe>(doc, "105").Slope, 6);
        }

        [Theory]
        [InlineData("Slope", "*Cancel*", "-2", "0.1")]
        [InlineData("Inverts", "97.8", "*Cancel*", "0.1")]
        public void SlopingARun_StopsAtACancelledEndElevationInTheInvertMode(string worker, params string[] answers)
        {
            Document doc = Start();
            // A cancelled end elevation makes the worker return false, so the structures are not
            // resized.
            Assert.False(SlopeRun(doc, worker, MultipleSettings(AlignMode.Invert), answers));
            // Both pipes keep their drawn ends, P-1's start at 97.95 and P-2's end at 97.037689,
            // so nothing was applied before the cancel.
            Assert.Equal(97.95, Get<Pipe>(doc, "104").StartPoint.Z, 6);
            Assert.Equal(97.037689, Get<Pipe>(doc, "105").EndPoint.Z, 6);
        }

        [Theory]
        [InlineData(AlignMode.Centerline, 0.0)]
        [InlineData(AlignMode.Crown, 0.5)]
        [InlineData(AlignMode.Invert, -0.5)]
        public void SlopingARunByInverts_MeetsBothEndsInTheAlignModeAcrossASizeChange(AlignMode align, double side)
        {
            // P-2 a 450 mm pipe: the run's ends are given as elevations of the mode on pipes of two sizes
            string text = TestDrawing.Example;
            // Everything from the [Pipe 105] section on is dropped and replaced with a 0.45 P-2
            // between the same structures.
            Document doc = Start(text.Substring(0, text.IndexOf("[Pipe 105]")) + @"[Pipe 105]
NetworkId = 100
InnerDiameterOrWidth = 0.45
InnerHeight = 0.45
StartPoint = 40,0,97.45
EndPoint = 80,10,97.0
StartStructureId = 102
EndStructureId = 103
");
            Assert.True(SlopeRun(doc, "Inverts", MultipleSettings(align), "97.8", "96.8", "0"));
            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105");
            // side turns a centerline Z into the mode's elevation by a multiple of the bore: +0.5
            // for crown, -0.5 for invert, 0 for centerline. With Invert, P-2's end Z of 97.025
            // less 0.225 gives the typed 96.8.
            Assert.Equal(97.8, p1.StartPoint.Z + side * p1.InnerDiameterOrWidth, 6);
            Assert.Equal(96.8, p2.EndPoint.Z + side * p2.InnerDiameterOrWidth, 6);
            // At MH-2 the two pipes meet in the chosen mode, so their centerlines differ whenever
            // the mode is not centerline.
            Assert.Equal(p1.EndPoint.Z + side * p1.InnerDiameterOrWidth, p2.StartPoint.Z + side * p2.InnerDiameterOrWidth, 6);
        }

        [Theory]
        [InlineData("Slope", "97.8", "-2", "0.1")]
        [InlineData("Inverts", "97.8", "96.8", "0.1")]
        public void SlopingARun_TakesTheSlopeAndDropStoredOnItsParts(string worker, params string[] answers)
        {
            Document doc = Start();
            // P-2 gets a stored slope of 0.005 and MH-2 a stored drop of 0.05, and the run should
            // use both in place of the typed values.
            GPN.AddPipeSlopeXdata(Id(doc, "105"), "105", "0.005", App.appData);
            GPN.AddStructureDropXdata(Id(doc, "102"), "102", "0.05", App.appData);

            Assert.True(SlopeRun(doc, worker, MultipleSettings(AlignMode.Invert, SlopeMode.Percent), answers));
            Pipe p1 = Get<Pipe>(doc, "104"), p2 = Get<Pipe>(doc, "105");
            // P-2 takes its stored slope, with the sign of the downhill run.
            Assert.Equal(-0.005, p2.Slope, 6);
            Assert.Equal(0.05, p1.EndPoint.Z - p2.StartPoint.Z, 6);
            // By Slope, P-1 keeps the typed -0.02. By Inverts, P-1 takes whatever fall is left:
            // the total 1.0 from 97.8 to 96.8, less the 0.05 drop and P-2's fall at 0.005 over its
            // 2D length, spread over P-1's 40 units.
            Assert.Equal(worker == "Slope" ? -0.02 : -(1 - 0.05 - 0.005 * p2.Length2D) / 40, p1.Slope, 6);
            if (worker == "Inverts")
                Assert.Equal(96.8, Invert(p2, false), 6);
        }

        #endregion
    }
}
