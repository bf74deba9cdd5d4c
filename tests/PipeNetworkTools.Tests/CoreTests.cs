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
";

        private static Document Open() => TestDrawing.Open(TestDrawing.Example + Extra);

        private static ObjectId Id(Document doc, long handle) => doc.Database.GetObjectId(false, new Handle(handle), 0);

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
                Assert.Equal(z + offset, shown, 6);
                Assert.Equal(pipe.EndPoint.Z + offset, GPN.GetPipeEndElevation(pipe, mode), 6);
                Assert.Equal(z, GPN.CalculatePipeInputElevation(pipe, shown, mode), 6);
                // The branching run and the crossing labels convert through ConvertPipeElevationByMode.
                Assert.Equal(shown, GPN.ConvertPipeElevationByMode(id, z, mode), 6);
                Assert.Equal(z, GPN.ConvertPipeElevationByMode(id, shown, mode, AlignMode.Centerline), 6);
                Assert.Equal(shown, GPN.ConvertPipeElevationByMode(id, z, AlignMode.Centerline, mode), 6);
            }
        }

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
                pipe.SetSlopeHoldStart(GenMath.ConvertSlopeToDecimal(-2 * shown, mode));
                Assert.Equal(97.95 - 0.8, pipe.EndPoint.Z, 9);
                tr.Commit();
            }
            Assert.Equal(2 * shown, GenMath.ConvertDecimalToSlope(GPN.GetPipeSlope(id), mode), 9);
        }

        [Fact]
        public void XdataOfSlopeDropSkipAndCasingIsReadBack()
        {
            var doc = Open();
            var appData = new SapnApp().appData;
            ObjectId pipe = Id(doc, 0x104), other = Id(doc, 0x105), manhole = Id(doc, 0x102);

            Assert.Equal("n/a", GPN.XDATAGetAssociatedPipeSlope(pipe, appData));
            GPN.AddPipeSlopeXdata(pipe, "104", "0.02", appData);
            Assert.Equal("0.02", GPN.XDATAGetAssociatedPipeSlope(pipe, appData));
            Assert.Equal("n/a", GPN.XDATAGetAssociatedPipeSlope(other, appData));

            Assert.Null(GPN.XDATAGetStructureDrop(manhole, appData));
            Assert.False(GPN.CheckForSkipXData(manhole, appData));
            GPN.AddStructureDropXdata(manhole, "102", "0.05", appData);
            GPN.AddStructureSkipXdata(manhole, appData);
            Assert.Equal("0.05", GPN.XDATAGetStructureDrop(manhole, appData));
            Assert.True(GPN.CheckForSkipXData(manhole, appData));
            Assert.False(GPN.CheckForSkipXData(Id(doc, 0x101), appData));

            var start = new Point3d(41, 0.2, 97.4);
            var end = new Point3d(60, 5, 97.2);
            GPN.AddCasingXdata(other, "105", "Fixed", "19.6", start, end, appData);
            Assert.True(GPN.CheckForXData(other, false, false, false, false, true, appData));
            Assert.Equal("Fixed", GPN.XDATAGetAssociatedCasingMethod(other, appData));
            Assert.Equal("19.6", GPN.XDATAGetAssociatedCasingLength(other, appData));
            Assert.Equal(start, GPN.XDATAGetAssociatedCasingStart(other, appData));
            Assert.Equal(end, GPN.XDATAGetAssociatedCasingEnd(other, appData));
            // The slope stays beside the casing.
            Assert.Equal("0.02", GPN.XDATAGetAssociatedPipeSlope(pipe, appData));
        }

        [Theory]
        [InlineData(0x104, 0x201, 20.0, 0.0)]
        [InlineData(0x104, 0x203, 35.0, 0.0)]
        [InlineData(0x104, 0x105, double.NaN, 0.0)] // joined at a manhole
        [InlineData(0x104, 0x202, double.NaN, 0.0)] // side by side
        public void CrossingPointsOfTwoPipesAreFoundInPlan(long first, long second, double x, double y)
        {
            var doc = Open();
            ObjectId a = Id(doc, first), b = Id(doc, second);
            // Both forms the crossing objects call: by ids, and by the core's pipe objects.
            foreach (Point3dCollection points in new[]
            {
                PipeCrossingLabels.GetPipeCrossingPoints(a, b),
                PipeCrossingLabels.GetPipeCrossingPoints(new PipeNetworkToolsCore.Objects.Pipe(a), new PipeNetworkToolsCore.Objects.Pipe(b)),
            })
            {
                if (double.IsNaN(x))
                {
                    Assert.Empty(points);
                    continue;
                }
                Assert.Single(points);
                Assert.Equal(x, points[0].X, 6);
                Assert.Equal(y, points[0].Y, 6);
            }
            // The helper curves are gone again.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId e in (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                    Assert.False(tr.GetObject(e, OpenMode.ForRead) is Line || tr.GetObject(e, OpenMode.ForRead) is Arc);
            }
        }

        [Fact]
        public void Dbg()
        {
            var doc = Open();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var p = (Pipe)tr.GetObject(Id(doc, 0x203), OpenMode.ForRead);
                var c = p.Curve2d;
                Console.WriteLine($"DBG {p.SubEntityType} {c.StartPoint} {c.EvaluatePoint(0.5)} {c.EndPoint}");
                var arcId = GenACADFunctions.AddArcBy3Pts(new Point3d(c.StartPoint.X, c.StartPoint.Y, 0), new Point3d(c.EvaluatePoint(0.5).X, c.EvaluatePoint(0.5).Y, 0), new Point3d(c.EndPoint.X, c.EndPoint.Y, 0));
                var arc = (Arc)tr.GetObject(arcId, OpenMode.ForWrite);
                Console.WriteLine($"DBG arc {arc.Center} {arc.Radius} {arc.StartAngle} {arc.EndAngle} {arc.StartPoint} {arc.EndPoint}");
                var lineId = GenACADFunctions.AddLine(new Point3d(0,0,0), new Point3d(40,0,0));
                var line = (Line)tr.GetObject(lineId, OpenMode.ForWrite);
                var pts = new Point3dCollection();
                line.IntersectWith(arc, Intersect.OnBothOperands, pts, IntPtr.Zero, IntPtr.Zero);
                foreach (Point3d q in pts) Console.WriteLine($"DBG pt {q}");
            }
        }

        [Fact]
        public void ProxyApiCallerRunsAStaticMethodOfAnotherAssemblyInItsOwnDomain()
        {
            string path = Path.GetTempFileName();
            var stamp = new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            TelleRex.ApiCaller.ProxyApiCaller.Call("CoreTestsDomain", "mscorlib", "System.IO.File", "SetLastWriteTimeUtc", new object[] { path, stamp });
            Assert.Equal(stamp, File.GetLastWriteTimeUtc(path));
            File.Delete(path);
        }
    }
}
