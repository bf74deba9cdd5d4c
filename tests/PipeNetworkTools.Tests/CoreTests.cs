extern alias sapn;
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using PipeNetworkTools;
using Xunit;
using AlignMode = Settings.Enums.AlignMode;
using SlopeMode = Settings.Enums.SlopeMode;
using Pipe = Autodesk.Civil.DatabaseServices.Pipe;
using GPN = PipeNetworkTools.GenPipeNetworkFunctions;
using SapnApp = sapn::PipeNetworkTools.PipeNetworkToolsApp;
using SapnCommands = sapn::PipeNetworkTools.PipeNetworkToolsCommands;
using CrossingLabel = PipeNetworkToolsCore.Objects.Labels.CrossingLabel;

namespace PipeNetworkTools.Tests
{
    /// <summary>The core's rules the plug-ins' jobs rest on, on drawings built in the stand-in.</summary>
    public class CoreTests
    {
        // Beside the example network: a rectangular pipe (height 0.6, wall 0.1), a second network whose
        // pipe 201 crosses pipe 104 at (20,0), pipe 202 running beside 104, and the half-circle
        // pipe 203 (anticlockwise) crossing 104 at (35,0).
        private const string Extra = @"
[Pipe 106]
NetworkId = 100
CrossSectionalShape = Rectangular
InnerDiameterOrWidth = 0.9
InnerHeight = 0.6
WallThickness = 0.1
StartPoint = 0,30,50
EndPoint = 30,30,49.7
[Network 200]
Name = Water
[Pipe 201]
NetworkId = 200
InnerDiameterOrWidth = 0.2
StartPoint = 20,-10,99
EndPoint = 20,10,99
[Pipe 202]
NetworkId = 200
InnerDiameterOrWidth = 0.2
StartPoint = 0,5,99
EndPoint = 40,5,99
[Pipe 203]
NetworkId = 200
InnerDiameterOrWidth = 0.2
StartPoint = 30,-5,99
EndPoint = 30,5,99
Bulge = 1
[Pipe 204]
NetworkId = 200
InnerDiameterOrWidth = 0.2
StartPoint = 26,-10,99
EndPoint = 26,10,99
";

        /// <summary>
        /// Appends Extra to the example text, so pipes 106 and 201 to 204 and network 200 sit
        /// beside the example's objects in the built drawing.
        /// </summary>
        private static Document Open() => TestDrawing.Open(TestDrawing.Example + Extra);

        /// <summary>
        /// Each section number in the drawing text becomes a hexadecimal handle, so [Pipe 201] is
        /// found with Id(doc, 0x201); with createIfNotFound false, an unknown handle gives no new
        /// id.
        /// </summary>
        private static ObjectId Id(Document doc, long handle) => doc.Database.GetObjectId(false, new Handle(handle), 0);

        /// <summary>
        /// Offsets from the centreline. Pipe 104 has bore 0.3 and wall 0.03: crown and invert are
        /// ±0.15, top and bottom ±(0.15 + 0.03) = ±0.18. Box pipe 106 gives ±0.3 and ±0.4, from
        /// half its inner height 0.6 plus wall 0.1, so its width 0.9 plays no part.
        /// </summary>
        [Theory]
        [InlineData(0x104, AlignMode.Centerline, 0.0)]
        [InlineData(0x104, AlignMode.Crown, 0.15)]
        [InlineData(0x104, AlignMode.Invert, -0.15)]
        [InlineData(0x104, AlignMode.Top, 0.18)]
        [InlineData(0x104, AlignMode.Bottom, -0.18)]
        [InlineData(0x106, AlignMode.Centerline, 0.0)]
        [InlineData(0x106, AlignMode.Crown, 0.3)]
        [InlineData(0x106, AlignMode.Invert, -0.3)]
        [InlineData(0x106, AlignMode.Top, 0.4)]
        [InlineData(0x106, AlignMode.Bottom, -0.4)]
        public void ElevationsConvertBetweenTheCentrelineAndEachAlignMode(long handle, AlignMode mode, double offset)
        {
            var doc = Open();
            ObjectId id = Id(doc, handle);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var pipe = (Pipe)tr.GetObject(id, OpenMode.ForRead);
                double z = pipe.StartPoint.Z;
                // The slope jobs offer the end elevation in the mode and turn the typed value back
                // into the centreline the pipe is drawn on.
                double shown = GPN.GetPipeStartElevation(pipe, mode);
                // Precision 6 compares to six decimal places, which absorbs floating error in sums
                // such as 50 + 0.4.
                Assert.Equal(z + offset, shown, 6);
                Assert.Equal(pipe.EndPoint.Z + offset, GPN.GetPipeEndElevation(pipe, mode), 6);
                // The inverse of the line above: the value typed in the mode must give back the
                // centreline the pipe is drawn on.
                Assert.Equal(z, GPN.CalculatePipeInputElevation(pipe, shown, mode), 6);
                // The same inverse, with shape, height and wall passed in separately rather than
                // read from the pipe.
                Assert.Equal(z, GPN.ConvertPipeAlignModeElevToCenterLine(pipe.CrossSectionalShape, GPN.GetPipeHeight(pipe), pipe.WallThickness, mode, shown), 6);
                // The branching run takes its ends' elevations (both pipes fall from start to end)
                // and converts through ConvertPipeElevationByMode, as the crossing labels do.
                Assert.Equal(pipe.EndPoint.Z + offset, GPN.GetPipeLowElevation(pipe, mode), 6);
                // The high end is the start only because both test pipes fall from start to end.
                Assert.Equal(shown, GPN.GetPipeHighElevation(pipe, mode), 6);
                // With no target mode, the conversion runs from the centreline to the given mode.
                Assert.Equal(shown, GPN.ConvertPipeElevationByMode(id, z, mode), 6);
                // With both modes given it converts from the first to the second, so mode to
                // Centerline undoes the previous line.
                Assert.Equal(z, GPN.ConvertPipeElevationByMode(id, shown, mode, AlignMode.Centerline), 6);
                Assert.Equal(shown, GPN.ConvertPipeElevationByMode(id, z, AlignMode.Centerline, mode), 6);
            }
        }

        /// <summary>
        /// side is +1 for Top and -1 for Bottom. With 98.0 as the main pipe's centreline, Top gives
        /// mainElev 98.18, the outside of main's wall. It puts the box pipe's centre at 98.18 - 0.4
        /// = 97.78, so the box's own outer top lines up with it. Bottom gives 97.82 and 98.22.
        /// </summary>
        [Theory]
        [InlineData(AlignMode.Top, 1)]
        [InlineData(AlignMode.Bottom, -1)]
        public void AConnectingPipeMeetsTheMainPipeOnTheOutsideOfEachOwnWall(AlignMode mode, int side)
        {
            var doc = Open();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Main pipe 104 (bore 0.3, wall 0.03), connecting box pipe 106 (height 0.6, wall 0.1).
                var main = (Pipe)tr.GetObject(Id(doc, 0x104), OpenMode.ForRead);
                var connecting = (Pipe)tr.GetObject(Id(doc, 0x106), OpenMode.ForRead);
                double mainElev = 0;
                // mainElev is passed by ref and filled in by the call. The return value is the
                // connecting pipe's centreline.
                double centre = GPN.CalculateConnPipeElevation(main, connecting, 98.0, mode, ref mainElev);
                Assert.Equal(98.0 + side * 0.18, mainElev, 6);
                Assert.Equal(mainElev, centre + side * 0.4, 6);
            }
        }

        /// <summary>
        /// The second identical call shows the depth is measured from the invert each time and is
        /// not added twice.
        /// </summary>
        [Fact]
        public void SumpDepthIsSetBelowTheLowestInvertAndStaysWhenSetAgain()
        {
            var doc = Open();
            var manhole = new ObjectIdCollection(new[] { Id(doc, 0x102) });
            // 96.8 is the lower invert 97.3 minus the depth 0.5.
            GPN.ModifyStructureSumpDepths(manhole, "Depth", 0.5);
            GPN.ModifyStructureSumpDepths(manhole, "Depth", 0.5);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
                // P-2 leaves MH-2 with the lower invert, 97.3.
                Assert.Equal(96.8, ((Autodesk.Civil.DatabaseServices.Structure)tr.GetObject(Id(doc, 0x102), OpenMode.ForRead)).SumpElevation, 6);
        }

        /// <summary>
        /// Pipe 104 falls 0.4 over 40, a decimal slope of 0.01: 1 in percent and 10 in promille.
        /// GetPipeSlope reports this falling pipe as a positive slope.
        /// </summary>
        [Theory]
        [InlineData(SlopeMode.Decimal, 0.01)]
        [InlineData(SlopeMode.Percent, 1.0)]
        [InlineData(SlopeMode.Promille, 10.0)]
        public void SlopeIsTakenFromTheEndElevationsAndSetBackInEachSlopeMode(SlopeMode mode, double shown)
        {
            var doc = Open();
            ObjectId id = Id(doc, 0x104);
            // Pipe 104 falls 0.4 over 40.
            Assert.Equal(shown, GenMath.ConvertDecimalToSlope(GPN.GetPipeSlope(id), mode), 9);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // As the single-pipe job holds the start: a falling pipe's slope is entered negative.
                var pipe = (Pipe)tr.GetObject(id, OpenMode.ForWrite);
                // -2 × shown in the mode is a decimal -0.02. Holding the start at 97.95, the end
                // drops 0.02 × 40 = 0.8, to 97.15.
                pipe.SetSlopeHoldStart(GenMath.ConvertSlopeToDecimal(-2 * shown, mode));
                Assert.Equal(97.95 - 0.8, pipe.EndPoint.Z, 9);
                // Committed so that GetPipeSlope, given only the id, reads the new end elevation.
                tr.Commit();
            }
            // The slope reads back positive, as 2 × shown, even though it was set as a negative
            // value.
            Assert.Equal(2 * shown, GenMath.ConvertDecimalToSlope(GPN.GetPipeSlope(id), mode), 9);
        }

        [Fact]
        public void XdataOfEachKindIsReadBackBesideTheOthersAndUnderItsLegacyName()
        {
            // The plug-in app's appData supplies the AppName that each xdata kind's registered-app
            // name is built from.
            var appData = new SapnApp().appData;
            // Manhole 107 carries a drop under the legacy name "<app>|StructureDrop".
            var doc = TestDrawing.Open(TestDrawing.Example + Extra + "[RegAppTableRecord]\nName = " + appData.AppName
                + "|StructureDrop\n[Structure 107]\nNetworkId = 100\nXData = 1001," + appData.AppName + "|StructureDrop\nXData = 1000,Drop|0.07\n");
            Assert.Equal("0.07", GPN.XDATAGetStructureDrop(Id(doc, 0x107), appData));

            // A drop and a skip on one manhole, a slope and a casing on one pipe.
            ObjectId manhole = Id(doc, 0x102), pipe = Id(doc, 0x105);
            // A drop and a skip written to the same manhole must both survive, so neither write
            // may replace the other's xdata.
            GPN.AddStructureDropXdata(manhole, "102", "0.05", appData);
            GPN.AddStructureSkipXdata(manhole, appData);
            Assert.Equal("0.05", GPN.XDATAGetStructureDrop(manhole, appData));
            Assert.True(GPN.CheckForSkipXData(manhole, appData));

            var start = new Point3d(41, 0.2, 97.4);
            var end = new Point3d(60, 5, 97.2);
            // With nothing written yet, the slope reader gives the string "n/a" while the casing
            // reader gives null.
            Assert.Equal("n/a", GPN.XDATAGetAssociatedPipeSlope(pipe, appData));
            Assert.Null(GPN.XDATAGetAssociatedCasingMethod(pipe, appData));
            GPN.AddPipeSlopeXdata(pipe, "105", "0.02", appData);
            GPN.AddCasingXdata(pipe, "105", "Fixed", "19.6", start, end, appData);
            Assert.True(GPN.CheckForXData(pipe, false, false, false, false, true, appData));
            Assert.Equal("Fixed", GPN.XDATAGetAssociatedCasingMethod(pipe, appData));
            Assert.Equal("19.6", GPN.XDATAGetAssociatedCasingLength(pipe, appData));
            // Point3d equality here is exact, so the stored coordinates must come back unrounded.
            Assert.Equal(start, GPN.XDATAGetAssociatedCasingStart(pipe, appData));
            Assert.Equal(end, GPN.XDATAGetAssociatedCasingEnd(pipe, appData));
            Assert.Equal("0.02", GPN.XDATAGetAssociatedPipeSlope(pipe, appData));
        }

        /// <summary>
        /// Pipe 203's bulge of 1 makes a half circle centred at (30,0) with radius 5. Going
        /// anticlockwise from (30,-5) to (30,5), it passes (35,0), where it meets 104. Pipe 204 at
        /// x = 26 cuts that circle at y = ±3, but those points are on the left half, which the arc
        /// does not include.
        /// </summary>
        [Theory]
        [InlineData(0x104, 0x201, 20.0)]
        [InlineData(0x203, 0x104, 35.0)]
        [InlineData(0x104, 0x105, double.NaN)] // joined at a manhole
        [InlineData(0x104, 0x202, double.NaN)] // side by side
        [InlineData(0x204, 0x203, double.NaN)] // crosses the arc's circle, not the arc
        [InlineData(0x203, 0x204, double.NaN)]
        public void CrossingPointsOfTwoPipesAreFoundInPlan(long first, long second, double x)
        {
            var doc = Open();
            ObjectId a = Id(doc, first), b = Id(doc, second);
            // Both forms the crossing objects call: by ids, and by the core's pipe objects. NaN: no crossing.
            foreach (Point3dCollection points in new[]
            {
                PipeCrossingLabels.GetPipeCrossingPoints(a, b),
                PipeCrossingLabels.GetPipeCrossingPoints(new PipeNetworkToolsCore.Objects.Pipe(a), new PipeNetworkToolsCore.Objects.Pipe(b)),
            })
            {
                // NaN in the data means no crossing is expected in that row.
                if (double.IsNaN(x))
                {
                    Assert.Empty(points);
                    continue;
                }
                // Exactly one point, on pipe 104's line y = 0, at the expected x.
                Assert.Single(points);
                Assert.Equal(x, points[0].X, 6);
                Assert.Equal(0.0, points[0].Y, 6);
            }
        }

        /// <summary>
        /// The first call fills the cache with x = 20. After pipe 201 is moved to x = 25 and
        /// committed, the same pipe objects must give 25, not the cached 20.
        /// </summary>
        [Fact]
        public void CachedCrossingPointsFollowAPipeThatWasMoved()
        {
            var doc = Open();
            var a = new PipeNetworkToolsCore.Objects.Pipe(Id(doc, 0x104));
            var b = new PipeNetworkToolsCore.Objects.Pipe(Id(doc, 0x201));
            Assert.Equal(20.0, PipeCrossingLabels.GetCachedCrossingPoints(a, b)[0].X, 6);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var pipe = (Pipe)tr.GetObject(Id(doc, 0x201), OpenMode.ForWrite);
                pipe.StartPoint = new Point3d(25, -10, 99);
                pipe.EndPoint = new Point3d(25, 10, 99);
                tr.Commit();
            }
            Assert.Equal(25.0, PipeCrossingLabels.GetCachedCrossingPoints(a, b)[0].X, 6);
        }

        [Fact]
        public void APressurePipeIsReadAlongItsVerticalSegmentsUpToItsEnd()
        {
            // 40 long, falling 99 -> 98.8 over its first half and 98.8 -> 98 over its second.
            var doc = TestDrawing.Open(TestDrawing.Example + "[PressurePipe 400]\nInnerDiameter = 0.2\nStartPoint = 0,50,99\nEndPoint = 40,50,98\n" +
                "VerticalSegment = 0.5,99,98.8\nVerticalSegment = 1,98.8,98\n");
            // The pipe is 40 long, so x = 30 is three quarters along: halfway through the second
            // segment, 98.8 + (98 - 98.8) × 0.5 = 98.4.
            var pipe = new PipeNetworkToolsCore.Objects.Pipe(Id(doc, 0x400));
            Assert.Equal(98.4, pipe.GetElevationAtPoint(AlignMode.Invert, new PipeNetworkToolsCore.Objects.Point(30, 50, 0)), 6);
            // a crossing found a hair past the end, as the plan intersection can give
            Assert.Equal(98.0, pipe.GetElevationAtPoint(AlignMode.Invert, new PipeNetworkToolsCore.Objects.Point(40.000001, 50, 0)), 6);
        }

        /// <summary>
        /// The three styles are added to the style collection, and the crossing to the crossings
        /// collection, because the label read back from the Xrecord is checked against those same
        /// styles and that same crossing.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CrossingLabelIsReadBackFromItsXrecord(bool inProfile)
        {
            var doc = TestDrawing.Open(TestDrawing.Example + Extra + "[MLeader 300]\n[ProfileView 301]\nName = PV-1\n[TinSurface 30A]\nName = EG\n[Alignment 30B]\nName = A-1\n");
            // Initialize and the two LoadCollections calls must run before styles and crossings
            // are added, so that those collections exist.
            new SapnCommands().Initialize();
            // As the document handlers do on a drawing switch.
            CysaVia.StylesCollections.LoadCollections();
            CysaVia.CysaVia.LoadCollections();
            var styles = new[] { new CysaVia.CrossingLabelStyle(), new CysaVia.CrossingLabelStyle(), new CysaVia.CrossingLabelStyle() };
            foreach (var style in styles)
                CysaVia.StylesCollections.CrossingLabelStylesCollection.Add(style);
            var crossing = new PipeNetworkToolsCore.Objects.PipeCrossing(Id(doc, 0x104), Id(doc, 0x201));
            CysaVia.CysaVia.CrossingsCollection.Add(crossing);

            // The optional profile-view handle decides where styles[0] goes: to ProfileStyle when
            // a profile view is given, to PlanStyle when it is null. The final argument, 7, is the
            // crossing number.
            var label = new CrossingLabel(Id(doc, 0x300), crossing, styles[0], new Handle(0x30A), new Handle(0x30B), inProfile ? new Handle(0x301) : (Handle?)null, 7)
            {
                ConflictStyle = styles[1],
                ProximityStyle = styles[2],
            };
            // An implicit conversion writes the label into an Xrecord, and the explicit cast
            // rebuilds a new label from it.
            Xrecord record = label;
            var back = (CrossingLabel)record;

            Assert.Equal(Id(doc, 0x300), back.ObjectId);
            // Assert.Same requires the very crossing object from the collection, not an equal
            // copy.
            Assert.Same(crossing, back.PipeCrossing);
            Assert.Equal(styles[0].ID, (inProfile ? back.ProfileStyle : back.PlanStyle).ID);
            Assert.Equal(styles[1].ID, back.ConflictStyle.ID);
            Assert.Equal(styles[2].ID, back.ProximityStyle.ID);
            // With no profile view, the read-back id is ObjectId.Null.
            Assert.Equal(inProfile ? Id(doc, 0x301) : ObjectId.Null, back.ProfileViewId);
            Assert.Equal(Id(doc, 0x30A), back.SurfaceId);
            Assert.Equal(Id(doc, 0x30B), back.AlignmentId);
            Assert.Equal(7, back.CrossingNumber);
        }

        [Theory]
        [InlineData("CR", "Crown")]
        [InlineData("TOP", "Top")]
        [InlineData("BOT", "Bottom")]
        [InlineData("INV", "Invert")] // the invert's abbreviation is not among the global settings
        public void AnOldCrossingLabelIsConvertedToAStyleOfPropertyCodes(string abbreviation, string mode)
        {
            // Pipe 201 (given a part size, no description) crosses over pipe 104; the label's text is the old plain form.
            var doc = TestDrawing.Open(TestDrawing.Example + Extra + "[MLeader 300]\n");
            // Initialize and LoadCollections come before the conversion, which builds a style from
            // property codes.
            new SapnCommands().Initialize();
            CysaVia.StylesCollections.LoadCollections();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                ((Pipe)tr.GetObject(Id(doc, 0x201), OpenMode.ForWrite)).PartSizeName = "200 mm PVC Pipe";
                ((MLeader)tr.GetObject(Id(doc, 0x300), OpenMode.ForWrite)).MText = new MText { Contents = string.Join(Environment.NewLine,
                    "200 mm PVC Pipe " + abbreviation + " 99.10", "300 mm Concrete Pipe " + abbreviation + " 97.75", "Separation: 1.10") };
                // The text gives the higher pipe 201 first, the lower pipe 104 second and the
                // separation last, in the old plain form.
                tr.Commit();
            }
            // as the legacy crossing data is read (CrossingsCollection)
            var crossing = new PipeNetworkToolsCore.Objects.PipeCrossing(Id(doc, 0x104), Id(doc, 0x201));
            // AttemptConvertToStyle is set to true so that ConvertContentToStyle replaces the text
            // with a style.
            var label = new CrossingLabel(Id(doc, 0x300), crossing) { CrossingPipeLabelSettings = new Settings.SettingsCrossingPipeLabel { AttemptConvertToStyle = true } };
            label.ConvertContentToStyle(crossing);

            // The style must keep the text's three lines. Each elevation becomes a Higher or Lower
            // Pipe property in the mode named by the abbreviation, and the separation becomes a
            // Separation Distance property.
            string[] lines = label.Style.LabelContent.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(3, lines.Length);
            Assert.Contains(abbreviation + " <[Higher Pipe " + mode + " Elevation(", lines[0]);
            Assert.Contains(abbreviation + " <[Lower Pipe " + mode + " Elevation(", lines[1]);
            Assert.StartsWith("Separation: <[Separation Distance(", lines[2]);
        }

        [Theory]
        [InlineData("FS")]
        [InlineData("FSI")]
        public void AStationFormatTokenIsReadBackAsWritten(string token)
        {
            string code = "<[Station(" + token + ")]>";
            // Code must give back the token exactly as it appears in the code string, with FSI not
            // shortened to FS or changed otherwise.
            Assert.Equal(code, new TelleRex.Objects.Labels.Property(1234.5, code).Code);
        }

        /// <summary>What ProxyApiCaller runs: a public static method of this (another) assembly.</summary>
        public static void WriteDomainName(string path) => File.WriteAllText(path, AppDomain.CurrentDomain.FriendlyName);

        /// <summary>
        /// The called method writes the friendly name of the domain it runs in to the file. So the
        /// file reading "CoreTestsDomain" shows the call ran in the domain that was asked for, not
        /// in the test's own.
        /// </summary>
        [Fact]
        public void ProxyApiCallerRunsAStaticMethodOfAnotherAssemblyInItsOwnDomain()
        {
            // GetTempFileName creates an empty file and returns its path. The file is deleted once
            // the test has read it.
            string path = Path.GetTempFileName();
            TelleRex.ApiCaller.ProxyApiCaller.Call("CoreTestsDomain", "PipeNetworkTools.Tests", typeof(CoreTests).FullName, nameof(WriteDomainName), new object[] { path });
            Assert.Equal("CoreTestsDomain", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
