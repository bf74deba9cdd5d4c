/*
 * Builds runs of pipe-network parts from a chosen low part out to each dead-end structure and
 * open-ended pipe of its network, then writes elevations and slopes onto the pipes of those runs.
 * ObtainPipeRuns must run first. It finds the shortest network path from the low part to each end
 * and hands it to CreateRunOfParts. That method starts a new top-level run, or, when the path
 * reuses a pipe of an earlier run, attaches the new run to that earlier run as a child.
 * CreateBranchedRunOfParts then copies the runs into BranchedPipeRuns, trimming each child of the
 * parts its parent holds. ProcessSlopes and ProcessElevations open pipes for write and walk each
 * run from its low end, carrying the elevation at each joint into the next pipe.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MELMEVEX_Resources.Interfaces;
using FlexLicense;
using Settings;
using PipeNetworkToolsCore.Enums;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static PipeNetworkToolsCore.Classes.AutoCAD;
using PipeNetworkTools;
using static PipeNetworkToolsCore.Classes.Civil3D;
using System.Windows.Forms;

namespace PipeNetworkToolsCore.Objects
{
    public class ApplySystemSlopeFromPart
    {
        private FlexAppData _appData;
        private SettingsCollection _settings;
        private SettingsPipeSlopeSingleMultiple _sapSettings;
        private SettingsServiceConnections _serviceSettings;
        private SettingsGlobals _globalSettings;
        /// <summary>
        /// Chooses which settings type the constructor expects and where the align mode is read
        /// from.
        /// </summary>
        private LowPartSystemMode _lowSystemMode;
        private SlopeAcrossPipesSlopeMode _slopeAcrossPipesSlopeMode;
        private ObjectId _lowPartId;

        /// <summary>
        /// Only ever incremented, so run names stay unique across repeated ObtainPipeRuns calls on
        /// one instance; the first run is named 1.
        /// </summary>
        private int _pipeRunCounter;

        /// <summary>
        /// Top-level runs only, kept sorted by TotalLength2d, shortest first. The list object is
        /// replaced by a sorted copy after every add.
        /// </summary>
        public List<PipeRun> PipeRuns { get; set; }
        /// <summary>
        /// Appended to by CreateBranchedRunOfParts and never cleared here, so each call adds
        /// another full set of copies.
        /// </summary>
        public List<PipeRun> BranchedPipeRuns { get; set; }

        private PipeRun _appliedParts;

        public PipeRun AppliedParts { get => _appliedParts; set => _appliedParts = value; }

        /// <summary>
        /// The lists are created before SetAppData so they exist even if the settings cast there
        /// throws.
        /// </summary>
        public ApplySystemSlopeFromPart(FlexAppData appData, SettingsCollection settings, SettingsBase commandSpecificSettings, SettingsGlobals globalSettings, LowPartSystemMode lowSystemMode)
        {
            PipeRuns = new List<PipeRun>();
            BranchedPipeRuns = new List<PipeRun>();
            AppliedParts = new PipeRun(appData, 0, 0);
            SetAppData(appData, settings, commandSpecificSettings, globalSettings, lowSystemMode);
        }

        private void SetAppData(FlexAppData appData, SettingsCollection settings, SettingsBase commandSpecificSettings, SettingsGlobals globalSettings, LowPartSystemMode lowSystemMode)
        {
            _appData = appData;
            _settings = settings;
            _globalSettings = globalSettings;
            _lowSystemMode = lowSystemMode;

            // Every elevation lookup below reads _sapSettings.AlignModeUseGlobals and
            // ElevationMode; in the service-connections mode they come from its own settings.
            if (_lowSystemMode == LowPartSystemMode.Normal)
            {
                // A settings object of any other type makes this cast throw InvalidCastException,
                // so the mode passed in and the settings type must agree.
                _sapSettings = (SettingsPipeSlopeSingleMultiple)commandSpecificSettings;
            }
            else
            {
                _serviceSettings = (SettingsServiceConnections)commandSpecificSettings;
                _sapSettings = new SettingsPipeSlopeSingleMultiple { AlignModeUseGlobals = _serviceSettings.AlignModeUseGlobals, ElevationMode = _serviceSettings.ElevationMode };
            }
        }

        /// <summary>
        /// Turns one path from the low part into a run: pipes already owned by a top-level run are
        /// left out and make the new run a child of that run, while structures are always kept.
        /// </summary>
        private void CreateRunOfParts(ObjectIdCollection partIdColl, double length)
        {
            _pipeRunCounter++;

            // AddPart sums the lengths of the run's pipes; the path length would count them twice.
            PipeRun pipeRun = new PipeRun(_appData, _pipeRunCounter, 0);
            // Set when any pipe of the path already belongs to a top-level run; decides between
            // attaching as a child and adding as a new run.
            bool branched = false;
            //we have to check if the segment has partially been used already
            var testRun = new PipeRun(_appData, _pipeRunCounter, length);
            // Aliases the current PipeRuns list, so the Add below changes that list before it is
            // sorted into a new one.
            var checkList = PipeRuns;
            foreach (ObjectId id in partIdColl)
            {
                // DoesPipeRunsAlreadyHavePart runs first, so testRun is reassigned even for a
                // shared structure. Example: run 1 is [S0, P1, S1, P2, S2] and the new path is
                // [S0, P1, S1, P3, S3]. P1 is owned, so the path is branched with testRun = run 1,
                // and pipeRun gets S0, S1, P3, S3.
                if (DoesPipeRunsAlreadyHavePart(id, ref testRun) && PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(id))
                {
                    branched = true;
                }
                else if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(id))
                {
                    var pipe = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    // Both end elevations go through ConvertPipeElevationByMode; the global align
                    // mode replaces the command's own mode only when AlignModeUseGlobals is true.
                    pipeRun.AddPart(new PipeInfo(_appData, pipe.ObjectId, pipe.Handle, pipe.Name,
                        pipe.Length2DCenterToCenter, PipeNetworkTools.GenPipeNetworkFunctions.ConvertPipeElevationByMode(id, pipe.StartPoint.Z, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode, false),
                        PipeNetworkTools.GenPipeNetworkFunctions.ConvertPipeElevationByMode(id, pipe.EndPoint.Z, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode, false),
                        pipe.Slope, pipe.StartStructureId, pipe.EndStructureId));
                }
                else
                {
                    var struc = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                    pipeRun.AddPart(new StructureInfo(_appData, struc.ObjectId, struc.Handle, struc.Name));
                }
            }

            //start of pipeRun
            if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(pipeRun.GetParts()[0].Id))
            {
                var pipeObjStart = pipeRun.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                pipeRun.StartPartId = pipeRun.GetParts()[0].Id;
                pipeRun.StartPartName = pipeObjStart.Name;
                pipeRun.IsStartPartStructure = false;
                pipeRun.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeLowElevation(pipeObjStart, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
            }
            else
            {
                var structObjStart = pipeRun.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                pipeRun.StartPartId = pipeRun.GetParts()[0].Id;
                pipeRun.StartPartName = structObjStart.Name;
                pipeRun.IsStartPartStructure = true;
                pipeRun.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjStart.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Min();
            }
            //end of pipeRun
            if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(pipeRun.GetParts()[pipeRun.GetParts().Count - 1].Id))
            {
                var pipeObjEnd = pipeRun.GetParts()[pipeRun.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                pipeRun.EndPartId = pipeRun.GetParts()[pipeRun.GetParts().Count - 1].Id;
                pipeRun.EndPartName = pipeObjEnd.Name;
                pipeRun.IsEndPartStructure = false;
                pipeRun.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeHighElevation(pipeObjEnd, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
            }
            else
            {
                var structObjEnd = pipeRun.GetParts()[pipeRun.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                pipeRun.EndPartId = pipeRun.GetParts()[pipeRun.GetParts().Count - 1].Id;
                pipeRun.EndPartName = structObjEnd.Name;
                pipeRun.IsEndPartStructure = true;
                pipeRun.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjEnd.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Max();
            }

            // Names come from the counter, so normally one run matches. Children are not added to
            // PipeRuns, so their pipes are not seen as used by later paths.
            if (branched)
            {
                foreach (PipeRun run in checkList)
                {
                    if (run.Name == testRun.Name)
                    {
                        run.ChildRuns.Add(pipeRun);
                        run.ChildRuns = run.ChildRuns.OrderBy(x => x.TotalLength2d).ToList();
                    }
                }
                //sort list by length to make sure all is good when writing to documents
                PipeRuns = checkList.OrderBy(x => x.TotalLength2d).ToList();
            }
            else
            {
                checkList.Add(pipeRun);
                //sort list by length to make sure all is good when writing to documents
                PipeRuns = checkList.OrderBy(x => x.TotalLength2d).ToList();
            }
        }

        /// <summary>
        /// Copies each top-level run, with its start and end data recomputed. Each child becomes a
        /// branch holding only the parts its parent lacks. Must run after all paths have gone
        /// through CreateRunOfParts.
        /// </summary>
        private void CreateBranchedRunOfParts()
        {
            foreach (PipeRun run in PipeRuns)
            {
                List<PartInfo> parts = run.GetParts();
                // Same name as the source run, with length 0 so that AddPart builds the total; the
                // PartInfo objects are shared with the source run, not copied.
                PipeRun branchedRunPart = new PipeRun(_appData, run.Name, 0);
                foreach (PartInfo part in parts)
                {
                    branchedRunPart.AddPart(part);
                }

                //start of pipeRun
                if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(branchedRunPart.GetParts()[0].Id))
                {
                    var pipeObjStart = branchedRunPart.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    branchedRunPart.StartPartId = branchedRunPart.GetParts()[0].Id;
                    branchedRunPart.StartPartName = pipeObjStart.Name;
                    branchedRunPart.IsStartPartStructure = false;
                    branchedRunPart.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeLowElevation(pipeObjStart, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
                }
                else
                {
                    var structObjStart = branchedRunPart.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                    branchedRunPart.StartPartId = branchedRunPart.GetParts()[0].Id;
                    branchedRunPart.StartPartName = structObjStart.Name;
                    branchedRunPart.IsStartPartStructure = true;
                    branchedRunPart.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjStart.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Min();
                }
                //end of pipeRun
                if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(branchedRunPart.GetParts()[branchedRunPart.GetParts().Count - 1].Id))
                {
                    var pipeObjEnd = branchedRunPart.GetParts()[branchedRunPart.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    branchedRunPart.EndPartId = branchedRunPart.GetParts()[branchedRunPart.GetParts().Count - 1].Id;
                    branchedRunPart.EndPartName = pipeObjEnd.Name;
                    branchedRunPart.IsEndPartStructure = false;
                    branchedRunPart.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeHighElevation(pipeObjEnd, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
                }
                else
                {
                    var structObjEnd = branchedRunPart.GetParts()[branchedRunPart.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                    branchedRunPart.EndPartId = branchedRunPart.GetParts()[branchedRunPart.GetParts().Count - 1].Id;
                    branchedRunPart.EndPartName = structObjEnd.Name;
                    branchedRunPart.IsEndPartStructure = true;
                    branchedRunPart.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjEnd.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Max();
                }

                // A run with no children goes in as is; otherwise its branches are attached first.
                if (run.ChildRuns.Count == 0)
                {
                    BranchedPipeRuns.Add(branchedRunPart);
                    BranchedPipeRuns = BranchedPipeRuns.OrderBy(x => x.TotalLength2d).ToList();
                }
                else
                {
                    foreach (var childRun in run.ChildRuns)
                    {
                        var childrenBranch = new PipeRun(_appData, 0, 0);
                        childrenBranch.Name = childRun.Name;
                        foreach (var part in childRun.GetParts())
                        {
                            bool contains = false;
                            // A part is dropped if the parent has one with the same Id or the same
                            // Name. The child already lacks the parent's pipes, so this strips the
                            // shared structures, including the junction. Example: parent [S0, P1,
                            // S1, P2, S2] and child [S0, S1, P3, S3] give the branch [P3, S3].
                            foreach (var part2 in parts)
                            {
                                if (part2.Id == part.Id || part2.Name == part.Name)
                                {
                                    contains = true;
                                    break;
                                }
                            }

                            if (!contains)
                            {
                                childrenBranch.AddPart(part);
                            }
                        }

                        //start of pipeRun
                        if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(childrenBranch.GetParts()[0].Id))
                        {
                            var pipeObjStart2 = childrenBranch.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            childrenBranch.StartPartId = childrenBranch.GetParts()[0].Id;
                            childrenBranch.StartPartName = pipeObjStart2.Name;
                            childrenBranch.IsStartPartStructure = false;
                            childrenBranch.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeLowElevation(pipeObjStart2, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
                        }
                        else
                        {
                            var structObjStart2 = childrenBranch.GetParts()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                            childrenBranch.StartPartId = childrenBranch.GetParts()[0].Id;
                            childrenBranch.StartPartName = structObjStart2.Name;
                            childrenBranch.IsStartPartStructure = true;
                            childrenBranch.LowElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjStart2.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Min();
                        }
                        //end of pipeRun
                        if (PipeNetworkTools.GenPipeNetworkFunctions.IsPipe(childrenBranch.GetParts()[childrenBranch.GetParts().Count - 1].Id))
                        {
                            var pipeObjEnd2 = childrenBranch.GetParts()[childrenBranch.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                            childrenBranch.EndPartId = childrenBranch.GetParts()[childrenBranch.GetParts().Count - 1].Id;
                            childrenBranch.EndPartName = pipeObjEnd2.Name;
                            childrenBranch.IsEndPartStructure = false;
                            childrenBranch.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeHighElevation(pipeObjEnd2, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode);
                        }
                        else
                        {
                            var structObjEnd2 = childrenBranch.GetParts()[childrenBranch.GetParts().Count - 1].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                            childrenBranch.EndPartId = childrenBranch.GetParts()[childrenBranch.GetParts().Count - 1].Id;
                            childrenBranch.EndPartName = structObjEnd2.Name;
                            childrenBranch.IsEndPartStructure = true;
                            childrenBranch.HighElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetStructurePipeElevations(structObjEnd2.Id, _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode).Max();
                        }

                        // Branches are kept shortest first, like the runs themselves.
                        branchedRunPart.ChildRuns.Add(childrenBranch);
                        branchedRunPart.ChildRuns = branchedRunPart.ChildRuns.OrderBy(x => x.TotalLength2d).ToList();
                    }
                    BranchedPipeRuns.Add(branchedRunPart);
                    BranchedPipeRuns = BranchedPipeRuns.OrderBy(x => x.TotalLength2d).ToList();
                }

            }
        }

        /// <summary>
        /// Searches top-level runs in their current order and returns the first one holding a part
        /// with this Id. The ref run is left unchanged when nothing matches.
        /// </summary>
        private bool DoesPipeRunsAlreadyHavePart(ObjectId partId, ref PipeRun pipeRun)
        {
            foreach (PipeRun run in PipeRuns)
            {
                foreach (var pR in run.GetParts())
                {
                    if (pR.Id == partId)
                    {
                        pipeRun = run;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// gets paths from a part to other parts in a pipe network
        /// </summary>
        internal void ObtainPipeRuns(ObjectId lowPartId, bool isLowPointPipeObject, bool holdStart = false, PipeRun StarterPipeRun = null)
        {
            // Records the low part of the latest call.
            _lowPartId = lowPartId;
            Autodesk.Civil.DatabaseServices.Network net = null;
            // These lookups are outside the try blocks, so an id that is not a network part ends
            // the call with an exception.
            var netId = (lowPartId.GetDBObject() as Autodesk.Civil.DatabaseServices.Part).NetworkId;
            net = netId.GetDBObject() as Autodesk.Civil.DatabaseServices.Network;
            var structIds = net.GetStructureIds();

            // Structures are taken before pipes, so paths to end structures claim shared pipes
            // first and later paths to open pipes tend to become children.
            foreach (ObjectId id in structIds)
            {
                if (id == lowPartId) { continue; }
                try
                {
                    var structure = id.GetDBObject() as Autodesk.Civil.DatabaseServices.Structure;
                    // A structure with exactly one connected pipe is a dead end and becomes the
                    // target of a run.
                    if (structure.ConnectedPipesCount == 1)
                    {
                        double pathLength = 0;
                        var pathIds = Autodesk.Civil.DatabaseServices.Network.FindShortestNetworkPath(lowPartId, id, ref pathLength);
                        // The target is appended so the run ends at it, which makes it the end
                        // part that CreateRunOfParts reads.
                        pathIds.Add(id);
                        CreateRunOfParts(pathIds, pathLength);
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as no path or a failed cast, skips only this target.
                    continue;
                }
            }

            foreach (ObjectId id in net.GetPipeIds())
            {
                if (id == lowPartId) { continue; }
                try
                {
                    var pipe = id.GetDBObject() as Autodesk.Civil.DatabaseServices.Pipe;
                    // A pipe with neither structure is skipped; a pipe missing exactly one is an
                    // open end and gets a run.
                    if (pipe.EndStructureId == ObjectId.Null && pipe.StartStructureId == ObjectId.Null) { continue; }
                    if (pipe.EndStructureId == ObjectId.Null || pipe.StartStructureId == ObjectId.Null)
                    {
                        double pathLength = 0;
                        var pathIds = Autodesk.Civil.DatabaseServices.Network.FindShortestNetworkPath(lowPartId, id, ref pathLength);
                        pathIds.Add(id);
                        CreateRunOfParts(pathIds, pathLength);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            // Branched copies are built only once every path has been placed.
            CreateBranchedRunOfParts();
        }

        /// <summary>
        /// Shows a blocking message before changing anything, then walks top-level runs only; child
        /// runs are not touched. Pipes are opened ForWrite, so the call must be inside an open
        /// transaction.
        /// </summary>
        internal void ProcessSlopes(Point2d lowPoint)
        {
            MessageBox.Show("Currently does not take into account pipe elevation mode (only works from centerline), does not take into account pipe size, does not take into account assigned structure Drops/skips, and does not give ability to " +
                "do drops in structures...");
            // EndElevation restarts for each run, and each run begins at its own LowElevation.
            for (int i = 0; i < PipeRuns.Count; i++)
            {
                double EndElevation = 0;
                
                PipeRun run = PipeRuns[i];
                // The first pipe's end nearest lowPoint is held; each later pipe holds the end
                // that meets the far end of the pipe before it.
                var pipe1 = run.GetPipes()[0].Id.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                Point2d pt1 = new Point2d(pipe1.StartPoint.X, pipe1.StartPoint.Y);
                Point2d pt2 = new Point2d(pipe1.EndPoint.X, pipe1.EndPoint.Y);
                Point2d testPoint1 = pt1;
                Point2d testPoint2 = pt2;

                //are we going forwards from the pipe?
                if (lowPoint.GetDistanceTo(testPoint1) <= lowPoint.GetDistanceTo(testPoint2))
                {
                    pipe1.StartPoint = new Point3d(pt1.X, pt1.Y, run.LowElevation);
                    // A NaN OverrideSlope means the pipe has no override, so the run's ApplySlope
                    // is used.
                    if (double.IsNaN(run.GetPipes()[0].OverrideSlope))
                    {
                        pipe1.SetSlopeHoldStart(run.ApplySlope);
                    }
                    else
                    {
                        pipe1.SetSlopeHoldStart(run.GetPipes()[0].OverrideSlope);
                    }
                    EndElevation = pipe1.EndPoint.Z;
                }
                else //going backwards from pipe
                {
                    pipe1.EndPoint = new Point3d(pt2.X, pt2.Y, run.LowElevation);
                    if (double.IsNaN(run.GetPipes()[0].OverrideSlope))
                    {
                        pipe1.SetSlopeHoldEnd(run.ApplySlope);
                    }
                    else
                    {
                        pipe1.SetSlopeHoldEnd(run.GetPipes()[0].OverrideSlope);
                    }
                    EndElevation = pipe1.StartPoint.Z;
                }

                // The far end of the first pipe becomes the point that the next pipe must meet.
                Point2d joinPoint = lowPoint.GetDistanceTo(testPoint1) <= lowPoint.GetDistanceTo(testPoint2) ? testPoint2 : testPoint1;
                // Assumes GetPipes lists pipes in path order, each sharing an end with the one
                // before it.
                for (int j = 1; j < run.GetPipes().Count; j++)
                {
                    var pipe = run.GetPipes()[j].Id.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                    testPoint1 = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                    testPoint2 = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                    // Whichever end lies nearer joinPoint takes EndElevation and is held, and the
                    // other end becomes the next joinPoint.
                    if (joinPoint.GetDistanceTo(testPoint1) <= joinPoint.GetDistanceTo(testPoint2))
                    {
                        pipe.StartPoint = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, EndElevation);
                        if (double.IsNaN(run.GetPipes()[j].OverrideSlope))
                        {
                            pipe.SetSlopeHoldStart(run.ApplySlope);
                        }
                        else
                        {
                            pipe.SetSlopeHoldStart(run.GetPipes()[j].OverrideSlope);
                        }
                        EndElevation = pipe.EndPoint.Z;
                        joinPoint = testPoint2;
                    }
                    else //going backwards from pipe
                    {
                        pipe.EndPoint = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, EndElevation);
                        if (double.IsNaN(run.GetPipes()[j].OverrideSlope))
                        {
                            pipe.SetSlopeHoldEnd(run.ApplySlope);
                        }
                        else
                        {
                            pipe.SetSlopeHoldEnd(run.GetPipes()[j].OverrideSlope);
                        }
                        EndElevation = pipe.StartPoint.Z;
                        joinPoint = testPoint1;
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the rise from ApplyLowElev to ApplyHighElev over each chosen run and branch as
        /// one even slope, walking each from its low end.
        /// </summary>
        internal void ProcessElevations(PipeNetworkTools.UI.ViewModels.VmPipeRuns vm)
        {
            // Shared by every row of this call, so a pipe set by one row counts as applied for
            // later rows.
            ObjectIdCollection appliedPipes = new ObjectIdCollection();
            // The dialog's elevations are in the align mode of the settings; the pipes take centreline.
            var alignMode = _sapSettings.AlignModeUseGlobals == true ? _globalSettings.AlignPipesMode : _sapSettings.ElevationMode;
            // Only one level of children is added; FirstOrDefault below prefers a top-level run
            // over a child with the same name.
            var allRuns = PipeRuns.Concat(PipeRuns.SelectMany(x => x.ChildRuns)).ToList();
            foreach(var id in vm.PipeRunObjectIds)
            {
                // Runs and their branches are matched by number to the names of the runs in
                // PipeRuns and their ChildRuns; numbers with no matching run are skipped.
                if(allRuns.Any(x=>x.Name == id.Number))
                {
                    var pipeRun = allRuns.FirstOrDefault(x=>x.Name==id.Number);
                    if(pipeRun != null)
                    {
                        List<PipeInfo> pipes = new List<PipeInfo>();
                        double applied = 0;
                        // Sums the lengths of this run's pipes that earlier rows already set.
                        foreach(var item in pipeRun.GetPipes())
                        {
                            if (appliedPipes.Contains(item.Id))
                            {
                                pipes.Add(item);
                                applied += item.Length2d;
                            }
                        }
                        //sum of length that isn't applied yet
                        double sumOfUnAppliedLength = pipeRun.TotalLength2d - applied;
                        // Example: low 100, high 101.5, TotalLength2d 150, nothing applied, gives
                        // 0.01. If 50 of those units were applied by an earlier row, the divisor
                        // is 100 and the slope is 0.015.
                        double appliedSlope = (id.ApplyHighElev - id.ApplyLowElev) / sumOfUnAppliedLength;

                        // The row's low end is the structure before its first pipe (the low part of
                        // a run, the junction of a branch), or the lower end of a low pipe.
                        var lowPart = pipeRun.GetParts().TakeWhile(x => x.GetType() != typeof(PipeInfo)).LastOrDefault();
                        var firstPipe = pipeRun.GetPipes()[0].Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                        Point3d low = lowPart != null ? (lowPart.Id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure).Position
                            : firstPipe.StartPoint.Z <= firstPipe.EndPoint.Z ? firstPipe.StartPoint : firstPipe.EndPoint;
                        Point2d lowPoint = new Point2d(low.X, low.Y);
                        // The walk begins at the row's low elevation, in align mode.
                        double EndElevation = id.ApplyLowElev;

                        //now set every pipe of the run to the calculated slope, rising away from the low end
                        foreach (var item in pipeRun.GetPipes())
                        {
                            var pipe1 = item.Id.GetObject(OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Pipe;
                            Point2d pt1 = new Point2d(pipe1.StartPoint.X, pipe1.StartPoint.Y);
                            Point2d pt2 = new Point2d(pipe1.EndPoint.X, pipe1.EndPoint.Y);
                            // The end that faces the low point is held at the elevation where the
                            // last pipe ended; EndElevation carries the far end, in the align mode,
                            // into the next pipe.
                            if (lowPoint.GetDistanceTo(pt1) <= lowPoint.GetDistanceTo(pt2))
                            {
                                // CalculatePipeInputElevation turns the align-mode elevation into
                                // the value stored on the pipe's end point.
                                pipe1.StartPoint = new Point3d(pt1.X, pt1.Y, PipeNetworkTools.GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe1, EndElevation, alignMode));
                                pipe1.SetSlopeHoldStart(appliedSlope);
                                EndElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeEndElevation(pipe1, alignMode);
                                lowPoint = pt2;
                            }
                            else //going backwards from pipe
                            {
                                pipe1.EndPoint = new Point3d(pt2.X, pt2.Y, PipeNetworkTools.GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe1, EndElevation, alignMode));
                                // The slope is negated when the pipe is drawn toward the low
                                // point, so the same rise away from the low point holds whichever
                                // way the pipe runs.
                                pipe1.SetSlopeHoldEnd(-appliedSlope);
                                EndElevation = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeStartElevation(pipe1, alignMode);
                                lowPoint = pt1;
                            }
                            // Marks the pipe so later rows exclude its length from their slope
                            // divisor.
                            appliedPipes.Add(item.Id);
                        }
                    }
                }
            }

        }
    }
}
