/*
 * Implements interactive Civil 3D commands that rewrite pipe end elevations and slopes, for a
 * single pipe or for a collected run, and a dialog-driven command that applies slopes to runs
 * found from a low point. Single-pipe commands take a pick in plan or on a profile-view part, hold
 * the pipe end nearest the click, prompt for elevations or a slope, and write the pipe inside one
 * transaction. The multi-pipe command works out which end of the run is free from the first two
 * pipes, then walks the collection in order, chaining each pipe's held elevation from the previous
 * pipe's far end plus or minus a structure drop. Preset slopes from pipe XDATA or the catalog
 * replace the entered or calculated slope wherever they are numeric. State passes between methods
 * through static fields (cursor position, cached elevations, slope, drop, counters and a shared
 * id), which each command resets before or after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

// autocad using statements
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

// civil 3d using statements
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

// app specific using statements
using Settings;
using FlexLicense;

using MELMEVEX_PipeNetworkResources.Localization;
using PipeNetworkToolsCore;
using PipeNetworkToolsCore.Objects;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// alias when needed
using Exception = System.Exception;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Pipe = Autodesk.Civil.DatabaseServices.Pipe;
using Structure = Autodesk.Civil.DatabaseServices.Structure;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using ProfileView = Autodesk.Civil.DatabaseServices.ProfileView;
using Form = System.Windows.Forms.Form;
using Path = System.IO.Path;
using ListBox = System.Windows.Forms.ListBox;
using Button = System.Windows.Forms.Button;
using PipeNetworkTools.UI.Views;
using PipeNetworkTools.UI.ViewModels;
using PipeNetworkToolsCore.Enums;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_AppCoreResources.UI;

namespace PipeNetworkTools
{
    /// <summary>
    /// All members are static, so every command shares the fields declared in this class; a command
    /// must set or reset the fields it reads before relying on them, as each entry point below does
    /// at its start.
    /// </summary>
    public static class SlopeAcrossPipes
    {
        /// <summary>
        /// Last cursor position reported by the plan point monitors; read right after a pick to
        /// know where the user clicked, and set back to the origin when a command starts.
        /// </summary>
        private static Point3d m_cursorPos = Point3d.Origin;

        #region Slope Single Pipes
        /// <summary>
        /// Single-pipe command driven by a slope: the user picks a pipe, the end nearest the click
        /// is held, its elevation is prompted with the current value as default, then a slope is
        /// prompted with the current slope as default. A numeric preset slope overrides the entered
        /// one, and when their sizes differ the user chooses between them before the held end's Z
        /// is set and the slope is applied from that end.
        /// </summary>
        public static void PipeSlopeWithProfileBySlope(Settings.Enums.AlignMode alignMode, Settings.Enums.SlopeMode slopeMode, FlexAppData appData, SettingsCollection settingsCollection, string rootCatalogPath)
        {
            //Drawing variables and System Settings retrieved
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Cleared so a value from an earlier command is never used as this command's default;
            // it stays NaN if every lookup below fails.
            curStartInv = double.NaN;
            m_cursorPos = Point3d.Origin;
            // Id returned by the selection prompt; it may be the pipe itself or a profile-view
            // part that stands for it.
            ObjectId partId = ObjectId.Null;

            // Id of the pipe that is finally opened for write; for a profile-view pick it is
            // resolved from the network by name.
            ObjectId pipeId = ObjectId.Null;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // The monitor must be running while the pick is made so that m_cursorPos holds the
                // click location once the prompt returns.
                StartPointMonitor(doc.Editor);

                Point2d clickPt = Point2d.Origin;
                Pipe p = null;
                Point2d tempPt1 = Point2d.Origin;
                Point2d tempPt2 = Point2d.Origin;
                // True means the pipe start is held and its elevation is the one prompted; false
                // means the end is held.
                bool holdStart = true;
                // Current slope of the picked pipe, negated when the end is held, used as the
                // default of the slope prompt.
                double retSlop = double.NaN;
                bool selectPipe = true;

                // Loops only when a profile-view part turns out to stand for a structure; every
                // other outcome ends the loop after one pass.
                while (selectPipe)
                {
                    PromptHelperData pmptData = new PromptHelperData()
                    {
                        doc = doc,
                        prmptStrg = Environment.NewLine + PromptStrings.PromptSelectPipeEndForHold + ": ",
                        settings = false,
                        SettingsType = typeof(SettingsPipeSlopeSingleMultiple),
                        settingsCollection = settingsCollection
                    };

                    // A null id is handled as a cancel and ends the command.
                    partId = GenSelectionPrompts.PromptPipe(pmptData);
                    if (partId == ObjectId.Null)
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                        return;
                    }

                    // Stopped as soon as a pick succeeds so later cursor moves no longer overwrite
                    // the click position read next.
                    StopPointMonitor(doc.Editor);

                    // Only X and Y of the monitored point are kept, since distances to pipe ends
                    // below are measured in plan or in the profile view's own drawing space.
                    clickPt = new Point2d(m_cursorPos.X, m_cursorPos.Y);

                    // Per-pick values are reset on every pass so nothing from a rejected structure
                    // pick carries into the next attempt.
                    p = null;
                    tempPt1 = Point2d.Origin;
                    tempPt2 = Point2d.Origin;
                    holdStart = true;
                    retSlop = double.NaN;
                    selectPipe = false;

                    Entity en = null;
                    try
                    {
                        // A failed open leaves en null, in which case neither branch below runs
                        // and the loop ends with no pipe chosen.
                        en = partId.GetObject(OpenMode.ForRead) as Entity;
                    }
                    catch (Exception)
                    {
                    }

                    if (en != null)
                    {
                        // Exact type comparison is used, so only parts whose runtime type is
                        // precisely ProfileViewPart or Pipe reach these branches.
                        if (en.GetType() == typeof(ProfileViewPart))
                        {
                            ProfileViewPart pvp = (ProfileViewPart)en;

                            // ModelPartId is the plan part that this profile-view part draws.
                            Entity refObj = pvp.ModelPartId.GetObject(OpenMode.ForRead) as Entity;
                            // Structures are rejected with a message and the prompt is shown
                            // again, with the point monitor restarted so the next click is
                            // tracked.
                            if (refObj.GetType() == typeof(Structure))
                            {
                                doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                                selectPipe = true;
                                StartPointMonitor(doc.Editor);
                            }
                            else if (refObj.GetType() == typeof(Pipe))
                            {
                                Pipe pipe = (Pipe)refObj;

                                // The plan pipe is looked up again from its network id and name;
                                // pipeId is set before the type check so it names whatever this
                                // lookup returned.
                                ObjectId entId = GenPipeNetworkFunctions.GetPipeOrStructureID(pipe.NetworkId, pipe.Name);
                                try
                                {
                                    Entity checkEnt = entId.GetObject(OpenMode.ForRead) as Entity;
                                    pipeId = entId;
                                    if (checkEnt.GetType() == typeof(Pipe))
                                    {
                                        try
                                        {
                                            p = entId.GetObject(OpenMode.ForRead) as Pipe;
                                            Point2d tempPt1a = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                            Point2d tempPt2a = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                            tempPt1 = tempPt1a;
                                            tempPt2 = tempPt2a;

                                            // In a profile view the click is not in plan space, so
                                            // it is turned into a station on the view's alignment
                                            // and then into a plan point that can be compared with
                                            // the pipe ends.
                                            ObjectId profileViewId = GenPipeNetworkFunctions.GetProfileViewId(clickPt);
                                            try
                                            {
                                                ProfileView profileView = profileViewId.GetObject(OpenMode.ForRead) as ProfileView;
                                                double station = double.NaN;
                                                double elevation = double.NaN;

                                                // Station and elevation at the clicked XY are
                                                // written into the two ref variables; only the
                                                // station is used below.
                                                profileView.FindStationAndElevationAtXY(clickPt.X, clickPt.Y, ref station, ref elevation);

                                                ObjectId alignmentId = profileView.AlignmentId;
                                                try
                                                {
                                                    Alignment alignment = alignmentId.GetObject(OpenMode.ForRead) as Alignment;

                                                    double x = double.NaN;
                                                    double y = double.NaN;

                                                    // PointLocation with offset 0 gives the plan point
                                                    // on the alignment centerline at that station.
                                                    alignment.PointLocation(station, 0, ref x, ref y);
                                                    Point2d stationPoint = new Point2d(x, y);
                                                    Point2d p1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                                    Point2d p2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                                    // The end nearer to the station point is held.
                                                    // Example: station point (100, 50), start (98, 50),
                                                    // end (150, 50) gives distances 2 and 50, so the
                                                    // start is held and curStartInv takes the start
                                                    // elevation in alignMode.
                                                    if (stationPoint.GetDistanceTo(p1) < stationPoint.GetDistanceTo(p2))
                                                    {
                                                        curStartInv = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignMode);
                                                        holdStart = true;
                                                    }
                                                    else
                                                    {
                                                        curStartInv = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignMode);
                                                        holdStart = false;
                                                    }
                                                    // The slope is used as is when holding the start and
                                                    // negated when holding the end. Example: a pipe
                                                    // slope of 0.02 gives a default of -0.02 when the
                                                    // end is held.
                                                    if (holdStart)
                                                        retSlop = p.Slope;
                                                    else
                                                        retSlop = -1 * p.Slope;
                                                }
                                                catch (System.Exception) { }
                                            }
                                            catch (System.Exception) { }
                                        }
                                        catch (System.Exception) { }
                                    }
                                }
                                catch (System.Exception) { }
                            }
                        }
                        else if (en.GetType() == typeof(Pipe))
                        {
                            // A plan pick already is the pipe, so the selected id is used
                            // directly.
                            pipeId = partId;
                            try
                            {
                                p = pipeId.GetObject(OpenMode.ForRead) as Pipe;
                                Point2d tempPt1a = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                Point2d tempPt2a = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                tempPt1 = tempPt1a;
                                tempPt2 = tempPt2a;

                                // In plan the click is compared with the pipe ends directly; equal
                                // distances fall to the else branch and hold the end.
                                if (clickPt.GetDistanceTo(tempPt1) < clickPt.GetDistanceTo(tempPt2))
                                {
                                    curStartInv = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignMode);
                                    holdStart = true;
                                    retSlop = p.Slope;
                                }
                                else
                                {
                                    curStartInv = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignMode);
                                    holdStart = false;
                                    retSlop = -1 * p.Slope;
                                }
                            }
                            catch (System.Exception) { }
                        }
                    }
                }

                // The current elevation of the held end, in alignMode, becomes the default of the
                // elevation prompt.
                double preset = curStartInv;

                // The click location is handed to GenSelectionPrompts through its static field
                // right before its elevation prompt is shown.
                GenSelectionPrompts.m_cursorPos = new Point3d(clickPt.X, clickPt.Y, 0);
                // The keyword text (start or end, lower-cased) tells the user which end is being
                // set.
                double tempElev = GenSelectionPrompts.PromptForElevation(doc, (holdStart ? Keywords.KeywordStart : Keywords.KeywordEnd).ToLower(), preset, alignMode);

                // These two returns are what this method handles as a cancel; either one skips to
                // the cancel message at the end.
                if ((tempElev != -10000d) &&
                    (tempElev != -20000d))
                {
                    string kWord = holdStart ? Keywords.KeywordStart : Keywords.KeywordEnd;

                    // The message reports the value as the user typed it, before it is converted
                    // to the pipe's own elevation.
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevEnteredForPipeAlignMode, Math.Round(tempElev, 4), kWord, Formatting.ConvertMode(alignMode).ToLowerInvariant()));

                    // Converts the elevation entered in alignMode into the value written to the
                    // pipe end's Z below.
                    tempElev = GenPipeNetworkFunctions.CalculatePipeInputElevation(p, tempElev, alignMode);

                    double enteredSlope = double.NaN;

                    // The current slope is converted to the display mode and rounded to four
                    // places so the prompt default matches what the user sees.
                    double dsiredSlop = Math.Round(GenMath.ConvertDecimalToSlope(retSlop, slopeMode), 4);

                    PromptDoubleOptions pDopts = new PromptDoubleOptions(Environment.NewLine + PromptStrings.PromptEnterSlope + " (" + slopeMode.ToString() + "): ");

                    pDopts.DefaultValue = dsiredSlop;

                    // Any status other than OK, including a keyword or cancel, goes to the cancel
                    // branch and writes nothing.
                    PromptDoubleResult pDres = doc.Editor.GetDouble(pDopts);

                    if (pDres.Status == PromptStatus.OK)
                    {
                        // The typed value is converted back to a decimal slope and rounded to four
                        // places, the same form as the preset slope it is compared with.
                        enteredSlope = Math.Round(GenMath.ConvertSlopeToDecimal(pDres.Value, slopeMode), 4);
                        // XDATA on the pipe is consulted first; the text "n/a" means no value is
                        // stored there, and only then is the slope looked up from the catalog by
                        // pipe size.
                        string slopeStrePartDef = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(p.ObjectId, appData);
                        if (slopeStrePartDef == "n/a")
                        {
                            slopeStrePartDef = GenPipeNetworkFunctions.GetPipeSlopeByCatalogSize(p.ObjectId, settingsCollection, appData, rootCatalogPath);
                        }
                        double desiredSlope = enteredSlope;
                        // A numeric preset replaces the entered slope but takes the entered
                        // slope's sign. Example: entered -0.015 with preset "0.01" gives -0.01. A
                        // non-numeric preset keeps the entered slope and adds one to the shared
                        // updatedPipeCnt.
                        if (GenMath.IsNumeric(slopeStrePartDef))
                        {
                            if (enteredSlope > 0)
                                desiredSlope = Convert.ToDouble(slopeStrePartDef);
                            else
                                desiredSlope = -1 * Convert.ToDouble(slopeStrePartDef);
                            // The preset is reported multiplied by 100 regardless of slopeMode.
                            doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeUpdatedToPresetSlopeValue, p.Name, Math.Round(desiredSlope * 100, 4)));
                        }
                        else
                        {
                            desiredSlope = enteredSlope;
                            updatedPipeCnt++;
                        }

                        // The choice prompt only appears when the sizes differ, e.g. entered 0.015
                        // against an assigned 0.01; equal sizes go straight to writing.
                        if (Math.Abs(enteredSlope) != Math.Abs(desiredSlope))
                        {
                            doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageAssignedSlopeIsValue, Math.Round(GenMath.ConvertDecimalToSlope(desiredSlope, slopeMode), 4)));
                            doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageEnteredSlopeIsValue, Math.Round(GenMath.ConvertDecimalToSlope(enteredSlope, slopeMode), 4)));

                            PromptKeywordOptions keyOpts = new PromptKeywordOptions(string.Empty);
                            keyOpts.Message = Environment.NewLine + PromptStrings.PromptEnteredSlopeNoMatchAssignedSlopeContinue;

                            keyOpts.Keywords.Add(Keywords.KeywordEntered);
                            keyOpts.Keywords.Add(Keywords.KeywordAssigned);

                            // Assigned is made the default whenever it is in the list; otherwise
                            // the first keyword's display name is used.
                            if (GenSelectionPrompts.CheckKeyWordListForValue(keyOpts.Keywords, Keywords.KeywordAssigned))
                                keyOpts.Keywords.Default = Keywords.KeywordAssigned;
                            else
                                keyOpts.Keywords.Default = keyOpts.Keywords[0].DisplayName;

                            // With AllowNone false, pressing Enter alone does not return an empty
                            // answer; the user must pick a keyword or cancel.
                            keyOpts.AllowNone = false;
                            PromptResult res = doc.Editor.GetKeywords(keyOpts);

                            if (res.StringResult == Keywords.KeywordAssigned)
                            {
                                // if the user wants to use the existing slope

                                // entered slope will be replaced with assigned slope
                                if (enteredSlope < 0)
                                    enteredSlope = desiredSlope;
                                else
                                    enteredSlope = desiredSlope * -1;

                                // preserve the actual desired value
                                if (desiredSlope < 0)
                                    enteredSlope = desiredSlope * -1;
                                else
                                    enteredSlope = desiredSlope;
                            }
                            // desiredSlope is what is written, so the entered choice sets it back.
                            if (res.StringResult == Keywords.KeywordEntered)
                                desiredSlope = enteredSlope;
                        }

                        Pipe wP = null;
                        try
                        {
                            // Opened for write inside a try: any failure while writing returns
                            // without committing, and the using block then disposes the
                            // transaction so nothing is saved.
                            wP = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                            if (holdStart)
                            {
                                // The held end's Z is written before the slope is set, so the
                                // slope is applied from the new elevation and the other end moves
                                // to match.
                                Point3d p1 = new Point3d(wP.StartPoint.X, wP.StartPoint.Y, tempElev);
                                wP.StartPoint = p1;

                                wP.SetSlopeHoldStart(desiredSlope);
                            }
                            else
                            {
                                Point3d p1 = new Point3d(wP.EndPoint.X, wP.EndPoint.Y, tempElev);
                                wP.EndPoint = p1;

                                wP.SetSlopeHoldEnd(desiredSlope);
                            }
                            // The written slope is shown in the display mode to four places; only
                            // Percent mode gets a percent sign.
                            string strSlope = Math.Round(GenMath.ConvertDecimalToSlope(desiredSlope, slopeMode), 4).ToString();
                            if (slopeMode == Settings.Enums.SlopeMode.Percent)
                                strSlope += "%";

                            string invertStr = holdStart ? Keywords.KeywordStart : Keywords.KeywordEnd;

                            // Connected structures are only updated when the pipe reports
                            // connected parts; each end's structure id is added only when it is
                            // not null.
                            if (wP.ConnectedPartCount > 0)
                            {
                                ObjectIdCollection structIdsToProcess = new ObjectIdCollection();
                                if (wP.StartStructureId != ObjectId.Null) structIdsToProcess.Add(wP.StartStructureId);
                                if (wP.EndStructureId != ObjectId.Null) structIdsToProcess.Add(wP.EndStructureId);
                                if (structIdsToProcess.Count > 0)
                                {
                                    // Structures at both ends are updated so they follow the new
                                    // pipe elevations before the transaction is committed.
                                    GenPipeNetworkFunctions.UpdateStructures(structIdsToProcess);
                                    doc.Editor.WriteMessage(Environment.NewLine
                                        + string.Format(MessageStrings.MessagePipeSlopeAndStructuresUpdated, strSlope, invertStr));
                                }
                                else
                                {
                                    doc.Editor.WriteMessage(Environment.NewLine
                                        + string.Format(MessageStrings.MessagePipeSlopeUpdated, strSlope, invertStr));
                                }
                            }
                            else
                            {
                                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeSlopeUpdated, strSlope, invertStr));
                            }

                            // Commit is the only path that saves the edits; every other return
                            // leaves the transaction uncommitted.
                            tr.Commit();
                            return;
                        }
                        catch (System.Exception)
                        {
                            return;
                        }

                    }
                    else
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                        return;
                    }
                }
                // Reached when the elevation prompt returned one of the cancel values.
                doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                return;
            }
        }

        /// <summary>
        /// Current elevation of the held or start end in alignMode, shared between commands and
        /// used as a prompt default.
        /// </summary>
        private static double curStartInv;
        /// <summary>
        /// Single-pipe command driven by elevations: the user picks a pipe, both end elevations are
        /// prompted with the held end first, the slope implied by them is compared with any preset
        /// slope, and either both elevations are written directly or the held end's elevation is
        /// kept and the preset slope applied from it.
        /// </summary>
        public static void PipeSlopeWithProfileByElevation(Settings.Enums.AlignMode alignmode, Settings.Enums.SlopeMode slopeMode, FlexAppData appData, SettingsCollection settingsCollection, string rootCatalogPath)
        {
            m_cursorPos = Point3d.Origin;
            curStartInv = double.NaN;
            // Both cached elevations are cleared so only values read from the newly picked pipe
            // serve as defaults.
            curEndInv = double.NaN;
            ObjectId partId = ObjectId.Null;

            ObjectId pipeId = ObjectId.Null;
            //Drawing global variables and System Settings retrieved
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                StartPointMonitor(doc.Editor);

                Point2d clickPt = Point2d.Origin;
                Pipe p = null;
                bool holdStart = true;
                Point2d tempPt1 = Point2d.Origin;
                Point2d tempPt2 = Point2d.Origin;
                bool selectPipe = true;

                // Repeats only when a profile-view part stands for a structure; any other pick
                // ends the loop after one pass.
                while (selectPipe)
                {
                    PromptHelperData pmptData = new PromptHelperData()
                    {
                        doc = doc,
                        prmptStrg = Environment.NewLine + PromptStrings.PromptSelectPipeEndForMod + ": ",
                        settings = false,
                        SettingsType = typeof(SettingsPipeSlopeSingleMultiple),
                        settingsCollection = settingsCollection
                    };

                    partId = GenSelectionPrompts.PromptPipe(pmptData);

                    // A null id ends the command; the monitor is stopped here as well so it does
                    // not stay attached.
                    if (partId == ObjectId.Null)
                    {
                        StopPointMonitor(doc.Editor);

                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled + " ");
                        tr.Dispose();
                        return;
                    }

                    StopPointMonitor(doc.Editor);

                    clickPt = new Point2d(m_cursorPos.X, m_cursorPos.Y);

                    p = null;
                    holdStart = true;
                    tempPt1 = Point2d.Origin;
                    tempPt2 = Point2d.Origin;
                    selectPipe = false;

                    // Opens in this method are not wrapped in try blocks, so an exception leaves
                    // the command and the using block disposes the uncommitted transaction.
                    Entity en = partId.GetObject(OpenMode.ForRead) as Entity;
                    if (en.GetType() == typeof(ProfileViewPart))
                    {
                        ProfileViewPart pvp = (ProfileViewPart)en;

                        Entity refObj = pvp.ModelPartId.GetObject(OpenMode.ForRead) as Entity;
                        if (refObj.GetType() == typeof(Structure))
                        {
                            doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe + " ");
                            selectPipe = true;
                            StartPointMonitor(doc.Editor);
                        }
                        else if (refObj.GetType() == typeof(Pipe))
                        {
                            Pipe pipe = (Pipe)refObj;

                            // The plan pipe is resolved from its network and name, as in the
                            // slope-driven command.
                            ObjectId entId = GenPipeNetworkFunctions.GetPipeOrStructureID(pipe.NetworkId, pipe.Name);
                            Entity checkEnt = entId.GetObject(OpenMode.ForRead) as Entity;
                            pipeId = entId;
                            if (checkEnt.GetType() == typeof(Pipe))
                            {
                                p = entId.GetObject(OpenMode.ForRead) as Pipe;
                                Point2d tempPt1a = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                Point2d tempPt2a = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                tempPt1 = tempPt1a;
                                tempPt2 = tempPt2a;

                                // The click in the profile view is turned into a station and then
                                // into a plan point on the alignment, so it can be compared with
                                // the plan ends of the pipe.
                                ObjectId profileViewId = GenPipeNetworkFunctions.GetProfileViewId(clickPt);
                                ProfileView profileView = profileViewId.GetObject(OpenMode.ForRead) as ProfileView;
                                double station = 0;
                                double elevation = 0;

                                profileView.FindStationAndElevationAtXY(clickPt.X, clickPt.Y, ref station, ref elevation);

                                ObjectId alignmentId = profileView.AlignmentId;
                                Alignment alignment = alignmentId.GetObject(OpenMode.ForRead) as Alignment;

                                double x = 0;
                                double y = 0;

                                alignment.PointLocation(station, 0, ref x, ref y);
                                Point2d stationPoint = new Point2d(x, y);
                                Point2d p1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                Point2d p2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                // Both end elevations are read in alignmode so each prompt below
                                // gets its own default.
                                curStartInv = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignmode);
                                curEndInv = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignmode);

                                // The end nearer the station point is held; a tie holds the end.
                                if (stationPoint.GetDistanceTo(p1) < stationPoint.GetDistanceTo(p2))
                                {
                                    holdStart = true;
                                }
                                else
                                {
                                    holdStart = false;
                                }
                            }
                        }
                    }
                    else if (en.GetType() == typeof(Pipe))
                    {
                        pipeId = partId;
                        p = pipeId.GetObject(OpenMode.ForRead) as Pipe;
                        Point2d tempPt1a = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        Point2d tempPt2a = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                        tempPt1 = tempPt1a;
                        tempPt2 = tempPt2a;

                        curStartInv = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignmode);
                        curEndInv = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignmode);

                        // In plan the click is compared with the ends directly; a tie holds the
                        // end.
                        if (clickPt.GetDistanceTo(tempPt1) < clickPt.GetDistanceTo(tempPt2))
                        {
                            holdStart = true;
                        }
                        else
                        {
                            holdStart = false;
                        }
                    }
                }

                double tempElevA = 0;
                double tempElevB = 0;
                // The held end is prompted first, then the other end; a cancel value from either
                // prompt ends the command with nothing written.
                if (holdStart)
                {
                    tempElevA = GenSelectionPrompts.PromptForElevation(doc, "start", curStartInv, alignmode);

                    if (tempElevA == -10000d || tempElevA == -20000d)
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled + " ");
                        tr.Dispose();
                        return;
                    }
                    tempElevB = GenSelectionPrompts.PromptForElevation(doc, "end", curEndInv, alignmode);
                    if (tempElevB == -10000d || tempElevB == -20000d)
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled + " ");
                        tr.Dispose();
                        return;
                    }

                }
                else
                {
                    tempElevB = GenSelectionPrompts.PromptForElevation(doc, "end", curEndInv, alignmode);
                    if (tempElevB == -10000d || tempElevB == -20000d)
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled + " ");
                        tr.Dispose();
                        return;
                    }
                    tempElevA = GenSelectionPrompts.PromptForElevation(doc, "start", curStartInv, alignmode);
                    if (tempElevA == -10000d || tempElevA == -20000d)
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled + " ");
                        tr.Dispose();
                        return;
                    }
                }

                // Both elevations are converted to the values written to the pipe ends, and unlike
                // the slope-driven command the messages report the converted values.
                if (holdStart)
                {
                    tempElevA = GenPipeNetworkFunctions.CalculatePipeInputElevation(p, tempElevA, alignmode);
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevEnteredForPipeAlignMode, Math.Round(tempElevA, 4), Keywords.KeywordStart.ToLower(), alignmode));

                    tempElevB = GenPipeNetworkFunctions.CalculatePipeInputElevation(p, tempElevB, alignmode);
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevEnteredForPipeAlignMode, Math.Round(tempElevB, 4), Keywords.KeywordEnd.ToLower(), alignmode));
                }
                else
                {
                    tempElevB = GenPipeNetworkFunctions.CalculatePipeInputElevation(p, tempElevB, alignmode);
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevEnteredForPipeAlignMode, Math.Round(tempElevB, 4), Keywords.KeywordEnd.ToLower(), alignmode));

                    tempElevA = GenPipeNetworkFunctions.CalculatePipeInputElevation(p, tempElevA, alignmode);
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevEnteredForPipeAlignMode, Math.Round(tempElevA, 4), Keywords.KeywordStart.ToLower(), alignmode));
                }

                // 0 writes both prompted elevations as they are; 1 keeps the held end's elevation
                // and applies the assigned slope from it.
                int USERES = 0;
                // The calculated slope is never negative because of Math.Abs. Example: elevations
                // 100.50 and 100.00 on a 25-unit pipe give 0.5 / 25 = 0.02. A zero plan length
                // gives Infinity or NaN under double division.
                double enteredSlope = Math.Abs(tempElevA - tempElevB) / p.Length2DCenterToCenter;

                // Preset lookup order is XDATA first, then the catalog when XDATA holds "n/a".
                string slopeStrePartDef = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(p.ObjectId, appData);
                if (slopeStrePartDef == "n/a")
                {
                    slopeStrePartDef = GenPipeNetworkFunctions.GetPipeSlopeByCatalogSize(p.ObjectId, settingsCollection, appData, rootCatalogPath);
                }
                double desiredSlope = enteredSlope;
                // Because enteredSlope is never negative, a preset keeps its own sign for any
                // positive slope and is negated only when both elevations are equal and the slope
                // is 0.
                if (GenMath.IsNumeric(slopeStrePartDef))
                {
                    if (enteredSlope > 0)
                        desiredSlope = Convert.ToDouble(slopeStrePartDef);
                    else
                        desiredSlope = -1 * Convert.ToDouble(slopeStrePartDef);
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeUpdatedToPresetSlopeValue, p.Name, Math.Round(desiredSlope * 100, 4)));
                }
                else
                {
                    desiredSlope = enteredSlope;
                }

                if (Math.Abs(enteredSlope) != desiredSlope)
                {
                    // Both slopes are shown in the display mode so the user can compare them
                    // before choosing.
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageAssignedSlopeIsValue, GenMath.ConvertDecimalToSlope(desiredSlope, slopeMode)));
                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageEnteredSlopeIsValue, GenMath.ConvertDecimalToSlope(enteredSlope, slopeMode)));

                    PromptKeywordOptions keyOpts = new PromptKeywordOptions(string.Empty);
                    keyOpts.Message = Environment.NewLine + PromptStrings.PromptEnteredSlopeNoMatchAssignedSlopeContinue;

                    // Assigned is listed first and made the default when present, so pressing the
                    // default keeps the preset slope.
                    keyOpts.Keywords.Add(Keywords.KeywordAssigned);
                    keyOpts.Keywords.Add(Keywords.KeywordCalculated);

                    if (GenSelectionPrompts.CheckKeyWordListForValue(keyOpts.Keywords, Keywords.KeywordAssigned))
                        keyOpts.Keywords.Default = Keywords.KeywordAssigned;
                    else
                        keyOpts.Keywords.Default = keyOpts.Keywords[0].DisplayName;

                    keyOpts.AllowNone = false;
                    PromptResult res = doc.Editor.GetKeywords(keyOpts);

                    if (res.StringResult == Keywords.KeywordAssigned)
                    {
                        USERES = 1;// use size assigned in pipe network

                        // With enteredSlope never negative, this always ends with enteredSlope
                        // equal to the magnitude of desiredSlope; the sign is chosen later from
                        // the relative end elevations.
                        if (enteredSlope < 0)
                            if (desiredSlope < 0)
                                enteredSlope = desiredSlope;
                            else
                                enteredSlope = desiredSlope * -1;
                        else if (desiredSlope < 0)
                            enteredSlope = desiredSlope * -1;
                        else
                            enteredSlope = desiredSlope;
                    }
                    if (res.StringResult == Keywords.KeywordCalculated)
                    {
                        USERES = 0;
                    }
                }


                // The pipe is reopened for write through the id resolved during selection.
                Pipe pWrite = pipeId.GetObject(OpenMode.ForWrite) as Pipe;
                if (holdStart)
                {
                    // Calculated mode writes both ends exactly as entered, so the resulting slope
                    // is whatever those elevations imply.
                    if (USERES == 0)
                    {
                        Point3d pA = new Point3d(pWrite.StartPoint.X, pWrite.StartPoint.Y, tempElevA);
                        pWrite.StartPoint = pA;
                        Point3d pB = new Point3d(pWrite.EndPoint.X, pWrite.EndPoint.Y, tempElevB);
                        pWrite.EndPoint = pB;
                    }
                    else
                    {
                        // Assigned mode with the start held: only the start elevation is written,
                        // then the slope is applied from the start.
                        Point3d pA = new Point3d(pWrite.StartPoint.X, pWrite.StartPoint.Y, tempElevA);
                        pWrite.StartPoint = pA;

                        // A start higher than the end gets the negated slope. Example: start
                        // 101.00, end 100.00 and assigned 0.01 give SetSlopeHoldStart(-0.01).
                        if (tempElevA > tempElevB)
                            pWrite.SetSlopeHoldStart(-1 * enteredSlope);
                        else
                            pWrite.SetSlopeHoldStart(enteredSlope);
                    }
                }
                else
                {
                    if (USERES == 0)
                    {
                        Point3d pA = new Point3d(pWrite.StartPoint.X, pWrite.StartPoint.Y, tempElevA);
                        pWrite.StartPoint = pA;

                        Point3d pB = new Point3d(pWrite.EndPoint.X, pWrite.EndPoint.Y, tempElevB);
                        pWrite.EndPoint = pB;
                    }
                    else
                    {
                        // Assigned mode with the end held: only the end elevation is written, then
                        // the slope is applied from the end.
                        Point3d pB = new Point3d(pWrite.EndPoint.X, pWrite.EndPoint.Y, tempElevB);
                        pWrite.EndPoint = pB;
                        // An end higher than the start gets the negated slope, mirroring the
                        // start-held case.
                        if (tempElevB > tempElevA)
                            pWrite.SetSlopeHoldEnd(-1 * enteredSlope);
                        else
                            pWrite.SetSlopeHoldEnd(enteredSlope);
                    }
                }
                // Both end structure ids are added whenever the pipe reports connected parts, and
                // UpdateStructures is then called on them before the message.
                if (pWrite.ConnectedPartCount > 0)
                {
                    ObjectIdCollection structIdsToProcess = new ObjectIdCollection();
                    structIdsToProcess.Add(pWrite.StartStructureId);
                    structIdsToProcess.Add(pWrite.EndStructureId);
                    if (structIdsToProcess.Count > 0)
                    {
                        GenPipeNetworkFunctions.UpdateStructures(structIdsToProcess);
                        doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessagePipeElevsStructsUpdated + "... ");
                    }
                    else
                        doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessagePipeElevsUpdated + "... ");
                }
                else
                    doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessagePipeElevsUpdated + "... ");

                // Commit saves the new pipe elevations and the structure updates together.
                tr.Commit();
                return;
            }
        }
        #endregion

        #region Slope Multiple Pipes
        /// <summary>
        /// Multi-pipe command: collects a pipe run, stops if any part is on a locked layer,
        /// highlights the run, and requires at least two pipes. It works out which end of the first
        /// pipe is free and the current slope of the first pipe, then hands off to the slope-driven
        /// or elevation-driven walk chosen in the command settings. Afterwards the whole run's
        /// structures are updated when any pipe took the entered or calculated slope, and the
        /// shared static values are cleared.
        /// </summary>
        public static void MultiplePrompt(SettingsCollection settingsCollection, FlexAppData appData, string rootCatalogPath)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                bool isStrtStructSelected = false;
                // Filled by CollectPipeRun through the ref argument; the total used later is
                // recomputed from the collection instead.
                double partsLength = 0;

                // A null collection means nothing was collected and leads to the final else
                // branch.
                ObjectIdCollection prmptStgs = GenPipeNetworkFunctions.CollectPipeRun(ref partsLength);

                if (prmptStgs != null)
                {
                    bool proceed = true;

                    // The lock check runs before any highlighting; a locked layer clears
                    // highlights and ends the command.
                    if (GenACADFunctions.IsLayerLocked(doc, prmptStgs))
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);

                        doc.Editor.WriteMessage(Environment.NewLine + ErrorMessages.ErrorNetworkOnLockedLayer);
                        tr.Dispose();
                        return;
                    }

                    // An empty collection clears highlights and ends; otherwise only the run's
                    // parts stay highlighted while the user is prompted.
                    if (prmptStgs.Count > 0)
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        GenACADFunctions.HighlightSelectedEntities(tr, GenPipeNetworkFunctions.GetPartIDs(prmptStgs));
                    }
                    else
                    {
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        tr.Dispose();
                        return;
                    }

                    // Counts pipes only, since the collection also holds structures; a run needs
                    // more than one pipe for the hold-end logic below.
                    int x = 0;
                    foreach (ObjectId id in prmptStgs)
                    {
                        Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                        if (en.GetType() == typeof(Pipe))
                        {
                            x++;
                        }
                    }

                    if (x > 1)
                    {
                        // Stored in the static field that AutoCalculatePipeSlope divides by.
                        totalLength = GenPipeNetworkFunctions.GetTotalPipeLength(prmptStgs);
                        doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageTotalPipeLengthRun + ": " + Math.Round(totalLength, 4).ToString());

                        bool holdStart = true;
                        int pipeCnt = 0;
                        int strtStructPos = 0;
                        Point2d prevP1 = Point2d.Origin;
                        Point2d prevP2 = Point2d.Origin;
                        Point2d curP1 = Point2d.Origin;
                        Point2d curP2 = Point2d.Origin;
                        int sposcnt = 0;
                        int pscnt = 0;
                        ObjectId startStrct = ObjectId.Null;
                        ObjectId endStrct = ObjectId.Null;

                        // First pass over the run in collection order: the first pipe's ends go to
                        // prevP1/prevP2 and the second pipe's to curP1/curP2, and strtStructPos
                        // records where the first pipe sits. The first two structures in
                        // collection order replace the first pipe's own start and end structure
                        // ids.
                        foreach (ObjectId id in prmptStgs)
                        {
                            Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                            if (en.GetType() == typeof(Pipe))
                            {
                                Pipe p = (Pipe)en;
                                if (pipeCnt == 0)
                                {
                                    Point2d pt1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                    Point2d pt2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                                    startStrct = p.StartStructureId;
                                    endStrct = p.EndStructureId;

                                    prevP1 = pt1;
                                    prevP2 = pt2;

                                    strtStructPos = pscnt;
                                }

                                if (pipeCnt == 1)
                                {
                                    Point2d pt1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                    Point2d pt2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                    curP1 = pt1;
                                    curP2 = pt2;
                                }

                                pipeCnt++;
                            }

                            if (en.GetType() == typeof(Structure))
                            {
                                if (sposcnt == 0)
                                {
                                    startStrct = id;
                                    sposcnt++;
                                }
                                else if (sposcnt == 1)
                                {
                                    endStrct = id;
                                    sposcnt++;
                                }
                            }
                            pscnt++;
                        }

                        // Second pass looks only at the first pipe and compares its connected
                        // structures with the two found above to set pickDir; if none of the four
                        // tests match, pickDir keeps whatever value it already holds.
                        pipeCnt = 0;
                        foreach (ObjectId id in prmptStgs)
                        {
                            Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                            if (en.GetType() == typeof(Pipe))
                            {
                                Pipe p = (Pipe)en;
                                if (pipeCnt == 0)
                                {
                                    if (p.StartStructureId == startStrct && p.EndStructureId == endStrct)
                                        pickDir = FlowDirectionType.StartToEnd;
                                    if (p.StartStructureId != startStrct && p.EndStructureId == endStrct)
                                        pickDir = FlowDirectionType.StartToEnd;
                                    if (p.StartStructureId == endStrct && p.EndStructureId == startStrct)
                                        pickDir = FlowDirectionType.EndToStart;
                                    if (p.StartStructureId == endStrct && p.EndStructureId != startStrct)
                                        pickDir = FlowDirectionType.EndToStart;
                                }
                                pipeCnt++;
                            }
                        }

                        // dA is the shortest distance from the first pipe's end point to either
                        // end of the second pipe, dB the same from its start point. Example: first
                        // pipe (0,0)-(10,0) and second (10,0)-(20,0) give dA 0 and dB 10, so the
                        // start is held as the free end of the run. Equal distances leave
                        // holdStart true.
                        double dA = prevP2.GetDistanceTo(curP1);
                        if (prevP2.GetDistanceTo(curP2) < dA)
                            dA = prevP2.GetDistanceTo(curP2);

                        double dB = prevP1.GetDistanceTo(curP1);
                        if (prevP1.GetDistanceTo(curP2) < dB)
                            dB = prevP1.GetDistanceTo(curP2);

                        if (dA < dB)
                        {
                            holdStart = true;
                        }
                        else if (dB < dA)
                        {
                            holdStart = false;
                        }

                        // current slope of the first pipe in the picked direction
                        Pipe firstPipe = prmptStgs[strtStructPos].GetObject(OpenMode.ForRead) as Pipe;
                        // The first pipe's Slope becomes the default as is when the pipe rises
                        // along pickDir and negated otherwise. Example: StartToEnd with start Z
                        // 100 and end Z 99 negates it.
                        if (pickDir == FlowDirectionType.StartToEnd)
                        {
                            if (firstPipe.StartPoint.Z <= firstPipe.EndPoint.Z)
                                slopeValue = firstPipe.Slope;
                            else
                                slopeValue = -1 * firstPipe.Slope;
                        }
                        else if (pickDir == FlowDirectionType.EndToStart)
                        {
                            if (firstPipe.EndPoint.Z <= firstPipe.StartPoint.Z)
                                slopeValue = firstPipe.Slope;
                            else
                                slopeValue = -1 * firstPipe.Slope;
                        }

                        // The command settings decide the mode; if Multi_kWord matches neither
                        // keyword, proceed stays true and the transaction commits with no pipe
                        // changed.
                        SettingsPipeSlopeSingleMultiple settings = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
                        if (settings.Multi_kWord == Keywords.KeywordSlope)
                        {
                            // Each helper runs its own transaction nested inside this one, so its
                            // commit only becomes permanent when this outer transaction commits
                            // below.
                            proceed = SlopeAcrossPipesBySlope(doc, proceed, isStrtStructSelected, holdStart, prmptStgs, settingsCollection, appData, rootCatalogPath);
                        }
                        else if (settings.Multi_kWord == Keywords.KeywordElevations)
                        {
                            proceed = SlopeAcrossPipesByInverts(doc, proceed, isStrtStructSelected, holdStart, prmptStgs, settingsCollection, appData, rootCatalogPath);
                        }

                        // proceed is false whenever a helper saw a cancel or a conflict; the outer
                        // transaction is then disposed so nested edits are discarded.
                        if (proceed)
                        {
                            GenACADFunctions.UnhighlightAllEntities(tr);
                            tr.Commit();
                        }
                        else
                        {
                            doc.Editor.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                            GenACADFunctions.UnhighlightAllEntities(tr);
                            tr.Dispose();
                        }
                    }
                    else
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionMustHaveMultiplePipes + " ");
                        GenACADFunctions.UnhighlightAllEntities(tr);
                        tr.Dispose();
                    }
                }
                else
                {
                    GenACADFunctions.UnhighlightAllEntities(tr);
                    tr.Dispose();
                }

                // updatedPipeCnt counts pipes that took the entered or calculated slope rather
                // than a preset; when every pipe had a preset, no final structure update or
                // summary is written.
                if ((prmptStgs != null) && updatedPipeCnt > 0 && prmptStgs.Count > 0)
                {
                    // Runs on the whole collection after the outer transaction has ended, and its
                    // return value is the structure count shown in the summary.
                    updatedStrctCnt = GenPipeNetworkFunctions.UpdateStructures(prmptStgs);
                    doc.Editor.WriteMessage(
                        Environment.NewLine + string.Format(
                              MessageStrings.MessagePipeSlopeUpdatedStructuresAdjusted,
                              updatedPipeCnt, Math.Round(slopeValue * 100, 4), updatedStrctCnt));
                }

                // Shared values are cleared so the next command starts from NaN or zero; pickDir
                // is not reset here.
                slopeValue = double.NaN;
                jumpValue = double.NaN;
                promptCancel = false;

                updatedPipeCnt = 0;
                updatedStrctCnt = 0;
                totalLength = 0;
                pipeId = ObjectId.Null;

                return;
            }
        }

        /// <summary>
        /// Slope-driven walk of a run. The user gives the elevation of the first pipe's free end
        /// and a slope, then a structure drop; each structure sets the rise used for the next pipe
        /// and each pipe gets either the entered slope or its preset. The first pipe is anchored at
        /// the entered elevation, and every later pipe is anchored at the previous pipe's far-end
        /// elevation shifted by that rise. Returns false on any cancel.
        /// </summary>
        private static bool SlopeAcrossPipesBySlope(Document doc, bool proceed, bool protstructsel, bool holdStrt, ObjectIdCollection partIDColl, SettingsCollection settingsCollection, FlexAppData appData, string rootCatalogPath)
        {
            Point2d refPt = Point2d.Origin;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                SettingsPipeSlopeSingleMultiple settings = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));

                // The default is the current elevation of the first pipe's free end in the
                // settings' elevation mode; the first pipe's inner size is passed along with it.
                double firstPipeElev = GetFirstPipeElevation(partIDColl, settings.ElevationMode);
                firstPipeElev = PromptForInvert(doc, protstructsel, firstPipeElev, GetFirstPipeInnerDia(partIDColl), settings.ElevationMode, Keywords.KeywordStart.ToLower());

                // These are the values PromptForInvert returns for a cancelled prompt or a
                // cancelled keyword pick.
                if ((firstPipeElev != -10000d) && (firstPipeElev != -20000d))
                    proceed = true;
                else
                    proceed = false;

                if (proceed)
                {
                    // The prompted elevation is in the display mode and is converted back to the
                    // first pipe's own input elevation once it is known not to be a cancel.
                    firstPipeElev = ConvertPromptStartInvertByFirstPipe(partIDColl, firstPipeElev, settings.ElevationMode);
                    // The current slopeValue set by MultiplePrompt is the default; a null answer
                    // is handled as a cancel.
                    string slopeStr = GenSelectionPrompts.PromptForSlope(doc, PromptStrings.PromptEnterSlope + ": ", settings.SlopeMode, false, slopeValue, false);
                    if (slopeStr == null)
                        promptCancel = true;
                    else
                        promptCancel = false;

                    // double.TryParse writes 0 into slopeValue when the text is null or not a
                    // number.
                    double.TryParse(slopeStr, out slopeValue);

                    if (!promptCancel)
                    {
                        // A drop of 0 is the default; the value compared below is handled as a
                        // cancel.
                        jumpValue = GenSelectionPrompts.PromptForElevationAdjustment(doc, PromptStrings.PromptEnterStructureDrop + ": ", 0, false);
                        if (jumpValue == -9.99999999e+08)
                            promptCancel = true;

                        if (!promptCancel)
                        {
                            bool firstPipePass = true;
                            double prevElev = 0;
                            double prevPipeRise = 0;

                            // Parts are processed in collection order, which is the order the run
                            // was collected in; the rise set by a structure stays in effect for
                            // every following pipe until the next structure changes it.
                            foreach (ObjectId id in partIDColl)
                            {
                                Entity en = id.GetObject(OpenMode.ForRead) as Entity;

                                // With NullJump off only structures set the rise, and null
                                // structures set it to 0 so no drop is added across them. With it
                                // on, every part, pipes included, runs the XDATA drop lookup and
                                // null structures get no special case.
                                if (!settings.NullJump)
                                {
                                    if (en.GetType() == typeof(Structure))
                                    {
                                        Structure str = id.GetObject(OpenMode.ForRead) as Structure;
                                        if (str.PartType == PartType.StructNull)
                                        {
                                            prevPipeRise = 0;
                                        }
                                        else
                                        {
                                            // A non-zero drop stored on the structure wins; a zero
                                            // falls back to the prompted drop. Example: stored
                                            // "0.05" gives a rise of 0.05, stored "0" with a
                                            // prompted 0.03 gives 0.03.
                                            double structDrop = Convert.ToDouble(GenPipeNetworkFunctions.XDATAGetStructureDrop(id, appData));
                                            if (structDrop != 0)
                                                prevPipeRise = structDrop;
                                            else
                                                prevPipeRise = jumpValue;
                                        }
                                    }
                                }
                                else
                                {
                                    double structDrop = Convert.ToDouble(GenPipeNetworkFunctions.XDATAGetStructureDrop(id, appData));
                                    if (structDrop != 0)
                                        prevPipeRise = structDrop;
                                    else
                                        prevPipeRise = jumpValue;
                                }

                                if (en.GetType() == typeof(Pipe))
                                {
                                    Pipe pipe = id.GetObject(OpenMode.ForWrite) as Pipe;

                                    string presetSlope = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(id, appData);
                                    if (presetSlope == "n/a")
                                    {
                                        presetSlope = GenPipeNetworkFunctions.GetPipeSlopeByCatalogSize(id, settingsCollection, appData, rootCatalogPath);
                                    }

                                    // A numeric preset replaces the entered slope and takes its
                                    // sign; otherwise the entered slope is used and the pipe is
                                    // counted in updatedPipeCnt for the final summary.
                                    double desiredSlope = slopeValue;
                                    if (GenMath.IsNumeric(presetSlope))
                                    {
                                        if (slopeValue > 0)
                                            desiredSlope = Convert.ToDouble(presetSlope);
                                        else
                                            desiredSlope = -1 * Convert.ToDouble(presetSlope);
                                        doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeUpdatedToPresetSlopeValue, pipe.Name, Math.Round(desiredSlope * 100, 4)));
                                    }
                                    else
                                    {
                                        desiredSlope = slopeValue;
                                        updatedPipeCnt++;
                                    }

                                    // The first pipe is anchored at the prompted elevation on the
                                    // end chosen by holdStrt; its far end's elevation and plan
                                    // point then seed the chain for the next pipe.
                                    if (firstPipePass)
                                    {
                                        if (holdStrt)
                                        {
                                            Point3d pt = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, firstPipeElev);
                                            pipe.StartPoint = pt;
                                            pipe.SetSlopeHoldStart(desiredSlope);
                                            // Read back after SetSlopeHoldStart so prevElev is the
                                            // far end's new elevation in the elevation mode, not
                                            // the old one.
                                            prevElev = GenPipeNetworkFunctions.GetPipeEndElevation(pipe, settings.ElevationMode);
                                            refPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                        }
                                        else
                                        {
                                            Point3d pt = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, firstPipeElev);
                                            pipe.EndPoint = pt;
                                            pipe.SetSlopeHoldEnd(desiredSlope);
                                            prevElev = GenPipeNetworkFunctions.GetPipeStartElevation(pipe, settings.ElevationMode);
                                            refPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                        }
                                        firstPipePass = false;
                                    }
                                    else
                                    {
                                        Point2d stpt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                        Point2d edpt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                        // Each later pipe picks its held end from refPt, the
                                        // previous pipe's far end in plan, via HoldStart.
                                        holdStrt = GenPipeNetworkFunctions.HoldStart(refPt, stpt, edpt);
                                        if (holdStrt)
                                        {
                                            // The previous far-end elevation is converted into
                                            // this pipe's own end value, then shifted by the rise:
                                            // down for a negative slope and up otherwise. Example
                                            // in centerline mode: previous end 100.00, rise 0.03,
                                            // slope -0.01 gives 99.97.
                                            double dv = 0;
                                            if (desiredSlope < 0)
                                                dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) - prevPipeRise;
                                            else
                                                dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) + prevPipeRise;

                                            // The held end's Z is set before the slope so the
                                            // slope is applied from the chained elevation.
                                            Point3d pt = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, dv);
                                            pipe.StartPoint = pt;
                                            pipe.SetSlopeHoldStart(desiredSlope);
                                            prevElev = GenPipeNetworkFunctions.GetPipeEndElevation(pipe, settings.ElevationMode);
                                            refPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                        }
                                        else
                                        {
                                            double dv = 0;
                                            if (desiredSlope < 0)
                                                dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) - prevPipeRise;
                                            else
                                                dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) + prevPipeRise;

                                            Point3d pt = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, dv);
                                            pipe.EndPoint = pt;
                                            pipe.SetSlopeHoldEnd(desiredSlope);
                                            prevElev = GenPipeNetworkFunctions.GetPipeStartElevation(pipe, settings.ElevationMode);
                                            refPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                        }
                                    }
                                }
                            }
                            // Commits the nested transaction; the edits last only if
                            // MultiplePrompt then commits the outer one.
                            tr.Commit();
                        }
                        else
                        {
                            tr.Dispose();
                            proceed = false;
                        }
                    }
                    else
                    {
                        tr.Dispose();
                        proceed = false;
                    }
                }
                else
                {
                    tr.Dispose();
                    proceed = false;
                }
            }
            return proceed;
        }

        /// <summary>
        /// Elevation-driven walk of a run. The user gives elevations for both free ends of the run
        /// and a structure drop; a single slope is then computed that spans the run after
        /// subtracting drops, size changes and preset pipe rises. A conflict with a preset slope
        /// stops the command; otherwise pipes are walked in collection order exactly as in the
        /// slope-driven walk. Returns false on cancel or conflict.
        /// </summary>
        private static bool SlopeAcrossPipesByInverts(Document doc, bool proceed, bool protstructsel, bool holdStrt, ObjectIdCollection partIDColl, SettingsCollection settingsCollection, FlexAppData appData, string rootCatalogPath)
        {
            SettingsPipeSlopeSingleMultiple settings = (SettingsPipeSlopeSingleMultiple)settingsCollection.GetSettingsByType(typeof(SettingsPipeSlopeSingleMultiple));
            Point2d refPt = Point2d.Origin;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Defaults are the current elevations of the run's two free ends; the end pipe
                // sizes are looked up beside them.
                double firstPipeElev = GetFirstPipeElevation(partIDColl, settings.ElevationMode);
                double lastPipeElev = GetLastPipeElevation(partIDColl, settings.ElevationMode);
                double firstPipeDia = GetFirstPipeInnerDia(partIDColl);
                double lastPipeDia = GetLastPipeInnerDia(partIDColl);

                firstPipeElev = PromptForInvert(doc, protstructsel, firstPipeElev, firstPipeDia, settings.ElevationMode, Keywords.KeywordStart);
                // The last end is only prompted if the first was not cancelled; a cancel on either
                // sets proceed false.
                if ((firstPipeElev != -10000d) && (firstPipeElev != -20000d))
                {
                    lastPipeElev = PromptForInvert(doc, protstructsel, lastPipeElev, lastPipeDia, settings.ElevationMode, Keywords.KeywordEnd);
                    if ((lastPipeElev != -10000d) && (lastPipeElev != -20000d))
                        proceed = true;
                    else
                        proceed = false;
                }
                else
                {
                    proceed = false;
                }

                if (proceed)
                {
                    // Both prompted elevations are converted to the end pipes' own input
                    // elevations once neither is a cancel.
                    firstPipeElev = ConvertPromptStartInvertByFirstPipe(partIDColl, firstPipeElev, settings.ElevationMode);
                    lastPipeElev = ConvertPromptEndInvertByLastPipe(partIDColl, lastPipeElev, settings.ElevationMode);
                    // Interior structure counts exclude the first and last positions of the
                    // collection; the null count is 0 when NullJump is on.
                    int numOfStruct = GetNumberofStructuresMinusEndStructures(partIDColl);
                    int numOfNullStructs = GetNumberofNullStructuresMinusEndStructures(partIDColl, settings.NullJump);

                    jumpValue = GenSelectionPrompts.PromptForElevationAdjustment(doc, PromptStrings.PromptEnterStructureDrop + ": ", 0, false);
                    if (jumpValue == -9.99999999e+08)
                        promptCancel = true;

                    if (!promptCancel)
                    {
                        // Half the spread of distinct pipe sizes in the run, used by
                        // AutoCalculatePipeSlope in invert and crown modes.
                        double diaDif = GetSizeChange(partIDColl);
                        // totalLength is the static value set by MultiplePrompt before this method
                        // is called.
                        slopeValue = AutoCalculatePipeSlope(partIDColl, diaDif, firstPipeElev, lastPipeElev, numOfStruct, numOfNullStructs, jumpValue, totalLength, settings.ElevationMode, appData);

                        // This value marks a conflict with a preset slope; the message differs by
                        // whether catalog slopes are in use, and returning here disposes the
                        // nested transaction without committing.
                        if (slopeValue == -20000d)
                        {
                            if (settings.UseCatalog)
                            {
                                doc.Editor.WriteMessage(Environment.NewLine + ErrorMessages.ErrorStartEndElevationsConflictAssignedSlopesAndSizes + " ");
                                proceed = false;
                                return proceed;
                            }
                            doc.Editor.WriteMessage(Environment.NewLine + ErrorMessages.ErrorStartEndElevationsConflictAssignedSlopes + " ");
                            proceed = false;
                            return proceed;
                        }

                        // The calculated slope is not signed by direction, so it is negated when
                        // the last end is lower. Example: first 100.00, last 99.00 negates it.
                        if (lastPipeElev - firstPipeElev < 0)
                            slopeValue = slopeValue * -1;

                        bool firstPipePass = true;
                        double prevElev = 0;
                        double prevPipeRise = 0;

                        foreach (ObjectId id in partIDColl)
                        {
                            Entity en = id.GetObject(OpenMode.ForRead) as Entity;

                            // Same rise rules as the slope-driven walk, with one addition: a
                            // structure carrying the skip XDATA gets a rise of 0 instead of the
                            // prompted drop.
                            if (!settings.NullJump)
                            {
                                if (en.GetType() == typeof(Structure))
                                {
                                    Structure str = id.GetObject(OpenMode.ForWrite) as Structure;
                                    if (str.PartType == PartType.StructNull)
                                    {
                                        prevPipeRise = 0;
                                    }
                                    else
                                    {
                                        double structDrop = Convert.ToDouble(GenPipeNetworkFunctions.XDATAGetStructureDrop(id, appData));
                                        if (structDrop != 0)
                                            prevPipeRise = structDrop;
                                        else if (GenPipeNetworkFunctions.CheckForSkipXData(id, appData))
                                            prevPipeRise = 0;
                                        else
                                            prevPipeRise = jumpValue;
                                    }
                                }
                            }
                            else
                            {
                                double structDrop = Convert.ToDouble(GenPipeNetworkFunctions.XDATAGetStructureDrop(id, appData));
                                if (structDrop != 0)
                                    prevPipeRise = structDrop;
                                else if (GenPipeNetworkFunctions.CheckForSkipXData(id, appData))
                                    prevPipeRise = 0;
                                else
                                    prevPipeRise = jumpValue;
                            }

                            if (en.GetType() == typeof(Pipe))
                            {
                                Pipe pipe = id.GetObject(OpenMode.ForWrite) as Pipe;

                                string presetSlope = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(id, appData);
                                if (presetSlope == "n/a")
                                {
                                    presetSlope = GenPipeNetworkFunctions.GetPipeSlopeByCatalogSize(id, settingsCollection, appData, rootCatalogPath);
                                }

                                double desiredSlope = slopeValue;
                                if (GenMath.IsNumeric(presetSlope))
                                {
                                    // Here a preset slope's sign comes from comparing the two
                                    // prompted end elevations rather than from the sign of
                                    // slopeValue.
                                    if (firstPipeElev < lastPipeElev)
                                        desiredSlope = Convert.ToDouble(presetSlope);
                                    else
                                        desiredSlope = -1 * Convert.ToDouble(presetSlope);
                                    doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeUpdatedToPresetSlopeValue, pipe.Name, Math.Round(desiredSlope * 100, 4)));
                                }
                                else
                                {
                                    desiredSlope = slopeValue;
                                    updatedPipeCnt++;
                                }

                                // The anchoring and chaining below follow the slope-driven walk
                                // step for step: first pipe at the prompted elevation, each later
                                // pipe at the previous far end shifted by the current rise.
                                if (firstPipePass)
                                {
                                    if (holdStrt)
                                    {
                                        Point3d pt = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, firstPipeElev);
                                        pipe.StartPoint = pt;
                                        pipe.SetSlopeHoldStart(desiredSlope);
                                        prevElev = GenPipeNetworkFunctions.GetPipeEndElevation(pipe, settings.ElevationMode);
                                        refPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                    }
                                    else
                                    {
                                        Point3d pt = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, firstPipeElev);
                                        pipe.EndPoint = pt;
                                        pipe.SetSlopeHoldEnd(desiredSlope);
                                        prevElev = GenPipeNetworkFunctions.GetPipeStartElevation(pipe, settings.ElevationMode);
                                        refPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                    }
                                    firstPipePass = false;
                                }
                                else
                                {
                                    Point2d stpt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                    Point2d edpt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                    holdStrt = GenPipeNetworkFunctions.HoldStart(refPt, stpt, edpt);
                                    if (holdStrt)
                                    {
                                        double dv = 0;
                                        if (desiredSlope < 0)
                                            dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) - prevPipeRise;
                                        else
                                            dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) + prevPipeRise;

                                        Point3d pt = new Point3d(pipe.StartPoint.X, pipe.StartPoint.Y, dv);
                                        pipe.StartPoint = pt;
                                        pipe.SetSlopeHoldStart(desiredSlope);
                                        prevElev = GenPipeNetworkFunctions.GetPipeEndElevation(pipe, settings.ElevationMode);
                                        refPt = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                                    }
                                    else
                                    {
                                        double dv = 0;
                                        if (desiredSlope < 0)
                                            dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) - prevPipeRise;
                                        else
                                            dv = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, prevElev, settings.ElevationMode) + prevPipeRise;

                                        Point3d pt = new Point3d(pipe.EndPoint.X, pipe.EndPoint.Y, dv);
                                        pipe.EndPoint = pt;
                                        pipe.SetSlopeHoldEnd(desiredSlope);
                                        prevElev = GenPipeNetworkFunctions.GetPipeStartElevation(pipe, settings.ElevationMode);
                                        refPt = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                                    }
                                }
                            }
                        }
                        // Commits the nested transaction; it only lasts if the outer transaction
                        // in MultiplePrompt commits.
                        tr.Commit();
                    }
                    else
                    {
                        tr.Dispose();
                        proceed = false;
                    }
                }
                else
                {
                    tr.Dispose();
                    proceed = false;
                }
            }
            return proceed;
        }

        /// <summary>
        /// Sums the half-differences between neighbouring distinct inner sizes after sorting, which
        /// equals half of largest minus smallest. Example: sizes 0.30, 0.45 and 0.60 give 0.075 +
        /// 0.075 = 0.15. Circular pipes use InnerDiameterOrWidth and other shapes InnerHeight; with
        /// no pipes or only one size the result is 0.
        /// </summary>
        private static double GetSizeChange(ObjectIdCollection partIdColl)
        {
            double sizeChange = 0;
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                List<double> sizes = new List<double>();
                foreach (ObjectId id in partIdColl)
                {
                    Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe pipe = (Pipe)en;
                        if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                        {
                            // Duplicate sizes are added once, so repeated sizes and their order in
                            // the run do not change the result.
                            if (!sizes.Contains(pipe.InnerDiameterOrWidth))
                                sizes.Add(pipe.InnerDiameterOrWidth);
                        }
                        else if (!sizes.Contains(pipe.InnerHeight))
                        {
                            sizes.Add(pipe.InnerHeight);
                        }
                    }
                }
                sizes.Sort();
                for (int i = 0; i <= sizes.Count - 1; i++)
                {
                    if (i + 1 <= sizes.Count - 1)
                        sizeChange += Math.Abs(sizes[i] / 2 - sizes[i + 1] / 2);
                }
            }
            return sizeChange;
        }

        /// <summary>
        /// Finds the free end of the first pipe in collection order by checking which of its ends
        /// is farther from the second pipe, and returns that end's elevation in alignMode. If the
        /// two distances are equal, 0 is returned.
        /// </summary>
        private static double GetFirstPipeElevation(ObjectIdCollection partIDColl, Settings.Enums.AlignMode alignMode)
        {
            double elev = 0;
            int pipeCnt = 0;
            int firstPipePos = 0;
            Point2d prevP1 = Point2d.Origin;
            Point2d prevP2 = Point2d.Origin;
            Point2d curP1 = Point2d.Origin;
            Point2d curP2 = Point2d.Origin;
            int pos = 0;

            foreach (ObjectId id in partIDColl)
            {
                Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe p = (Pipe)en;
                    if (pipeCnt == 0)
                    {
                        prevP1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        prevP2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                        firstPipePos = pos;
                    }
                    if (pipeCnt == 1)
                    {
                        curP1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        curP2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                    }
                    pipeCnt++;
                }
                pos++;
            }

            // dA is the gap from the first pipe's end point to the second pipe, dB from its start
            // point; the smaller one marks the connected end, so the opposite end is read.
            double dA = prevP2.GetDistanceTo(curP1);
            if (prevP2.GetDistanceTo(curP2) < dA)
                dA = prevP2.GetDistanceTo(curP2);

            double dB = prevP1.GetDistanceTo(curP1);
            if (prevP1.GetDistanceTo(curP2) < dB)
                dB = prevP1.GetDistanceTo(curP2);

            if (dA < dB)
            {
                Pipe pipe = partIDColl[firstPipePos].GetObject(OpenMode.ForRead) as Pipe;
                elev = CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, alignMode);
            }
            else if (dB < dA)
            {
                Pipe pipe = partIDColl[firstPipePos].GetObject(OpenMode.ForRead) as Pipe;
                elev = CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, alignMode);
            }
            return elev;
        }

        /// <summary>
        /// Returns the inner diameter (circular) or inner height (other shapes) of the first pipe
        /// in collection order, or 0 when the collection holds no pipe.
        /// </summary>
        private static double GetFirstPipeInnerDia(ObjectIdCollection partIDColl)
        {
            double dia = 0;
            int pipeCnt = 0;
            for (int i = 0; i <= partIDColl.Count - 1; i++)
            {
                Entity en = partIDColl[i].GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe pipe = (Pipe)en;
                    if (pipeCnt == 0)
                    {
                        if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                            dia = pipe.InnerDiameterOrWidth;
                        else
                            dia = pipe.InnerHeight;
                    }
                    pipeCnt++;
                }
            }
            return dia;
        }

        /// <summary>
        /// Prompts for an end elevation with the current value, rounded to four places, as the
        /// default. A typed value is returned as is; a cancel or any non-OK status returns -10000.
        /// The one keyword offered, Profile when protStructSel is true and Pipe otherwise, switches
        /// to reading the elevation from a profile-view point or from a nearby pipe end instead.
        /// </summary>
        private static double PromptForInvert(Document doc, bool protStructSel, double curStrtInv, double pipeDia, Settings.Enums.AlignMode alignmode, string pipeEnd)
        {
            double elev = 0;
            double preset = Math.Round(curStrtInv, 4);

            // pipeEnd and the mode name fill the placeholders of the localized prompt text.
            PromptDoubleOptions pDopts = new PromptDoubleOptions(Environment.NewLine + string.Format(PromptStrings.PromptEnterPipeEndElevation, pipeEnd, alignmode.ToString() + ": "));
            if (protStructSel)
                pDopts.Keywords.Add(Keywords.KeywordProfile);
            else
                pDopts.Keywords.Add(Keywords.KeywordPipe);
            pDopts.AppendKeywordsToMessage = true;
            pDopts.DefaultValue = preset;

            PromptDoubleResult pDres = doc.Editor.GetDouble(pDopts);
            if (pDres.Status == PromptStatus.OK)
            {
                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevationEnteredForPipeEndElevation, Math.Round(pDres.Value, 4), pipeEnd, alignmode) + "... ");
                elev = pDres.Value;
            }
            else
            {
                elev = -10000d;
            }

            // For a keyword, elev was first set to -10000 by the else branch above and is now
            // replaced by the keyword prompt's result, which carries that prompt's own cancel
            // value when it was cancelled.
            if (pDres.Status == PromptStatus.Keyword)
            {
                double kwElev = 0;
                if (pDres.StringResult == Keywords.KeywordProfile)
                {
                    kwElev = PromptForProfileView(doc, alignmode);
                    // The profile path reports a value only when it is neither -10000 nor -20000,
                    // since it returns -20000 on cancel.
                    if ((kwElev != -10000d) && (kwElev != -20000d))
                        doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevationEnteredForPipeEndElevation, Math.Round(kwElev, 4), pipeEnd, alignmode) + "... ");
                }
                else if (pDres.StringResult == Keywords.KeywordPipe)
                {
                    kwElev = PromptForNearbyPipeElev(doc, alignmode);
                    if (kwElev != -10000d)
                        doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageElevationEnteredForPipeEndElevation, Math.Round(kwElev, 4), pipeEnd, alignmode) + "... ");
                }
                elev = kwElev;
            }
            return elev;
        }

        /// <summary>
        /// Lets the user pick a profile view and then a point inside it, returning the elevation at
        /// that point. A cancelled view pick or point pick returns -20000. Points outside the
        /// view's station or elevation range are rejected with a message and the point prompt is
        /// shown again.
        /// </summary>
        private static double PromptForProfileView(Document doc, Settings.Enums.AlignMode alignmode)
        {
            double elev = 0;
            bool isSelected = false;

            PromptEntityOptions entOpts = new PromptEntityOptions(Environment.NewLine + PromptStrings.PromptSelectProfileView);
            entOpts.AppendKeywordsToMessage = true;
            entOpts.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotProfileView);
            entOpts.AddAllowedClass(typeof(ProfileView), false);
            entOpts.AllowNone = true;

            PromptEntityResult entRes = doc.Editor.GetEntity(entOpts);
            if (entRes.Status == PromptStatus.OK)
                isSelected = true;
            else
                isSelected = false;

            if (isSelected)
            {
                // The view's id goes into the shared pipeId field because ed_PVIEWPointMonitor
                // reads it to show the live elevation tooltip.
                pipeId = entRes.ObjectId;
                StartPVIEWPointMonitor(doc.Editor);
                ProfileView profileView = entRes.ObjectId.GetObject(OpenMode.ForRead) as ProfileView;
                while (true)
                {
                    PromptPointOptions ptOpts = new PromptPointOptions(Environment.NewLine + string.Format(PromptStrings.PromptSelectPointInProfileView, Keywords.KeywordStart.ToLower(), alignmode));
                    ptOpts.AppendKeywordsToMessage = true;
                    ptOpts.AllowNone = false;

                    // Any non-OK status leaves the loop, which leads to the -20000 cancel value.
                    PromptPointResult ptRes = doc.Editor.GetPoint(ptOpts);
                    if (ptRes.Status != PromptStatus.OK)
                        break;

                    double station = 0;
                    double elevation = 0;
                    profileView.FindStationAndElevationAtXY(ptRes.Value.X, ptRes.Value.Y, ref station, ref elevation);

                    // Both bounds are strict, so a point exactly on the view's edge is rejected.
                    // The message names the horizontal axis for a station outside the range and
                    // the vertical axis for an elevation outside it.
                    if (profileView.StationStart < station && station < profileView.StationEnd)
                    {
                        if (profileView.ElevationMin < elevation && elevation < profileView.ElevationMax)
                        {
                            elev = elevation;
                            // The tooltip monitor is removed before returning so it no longer
                            // reads pipeId on later cursor moves.
                            StopPVIEWPointMonitor(doc.Editor);
                            return elev;
                        }
                        doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageSelectedPointOutsideProfileView, Keywords.KeywordVertical));
                    }
                    else
                    {
                        doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessageSelectedPointOutsideProfileView, Keywords.KeywordHorizontal));
                    }
                }
                elev = -20000d;
                StopPVIEWPointMonitor(doc.Editor);
            }
            else
            {
                elev = -20000d;
            }
            return elev;
        }

        /// <summary>
        /// Converts an elevation given in alignMode into the first pipe's own end value; later
        /// pipes are visited but not used. With no pipe in the collection the value is returned
        /// unchanged.
        /// </summary>
        private static double ConvertPromptStartInvertByFirstPipe(ObjectIdCollection partIDColl, double elev, Settings.Enums.AlignMode alignMode)
        {
            int pipeCnt = 0;
            for (int i = 0; i <= partIDColl.Count - 1; i++)
            {
                Entity en = partIDColl[i].GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe pipe = (Pipe)en;
                    if (pipeCnt == 0)
                        elev = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, elev, alignMode);
                    pipeCnt++;
                }
            }
            return elev;
        }

        /// <summary>
        /// Start elevation of the pipe expressed in alignMode through CalculatePipeOutputElevation.
        /// </summary>
        private static double GetPipeStartElevation(Pipe pipe, Settings.Enums.AlignMode alignMode)
        {
            return CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, alignMode);
        }

        /// <summary>
        /// End elevation of the pipe expressed in alignMode through CalculatePipeOutputElevation.
        /// </summary>
        private static double GetPipeEndElevation(Pipe pipe, Settings.Enums.AlignMode alignMode)
        {
            return CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, alignMode);
        }

        /// <summary>
        /// Turns a pipe end's Z into the elevation of the chosen alignment: unchanged for
        /// centerline, plus half the inner size for crown, minus half for invert. Circular pipes
        /// use InnerDiameterOrWidth, others InnerHeight. Example: a circular 0.6 pipe at Z 100.0
        /// gives crown 100.3 and invert 99.7. A mode other than these three leaves 0.
        /// </summary>
        private static double CalculatePipeOutputElevation(Pipe pipe, double outputElev, Settings.Enums.AlignMode alignmode)
        {
            double elev = 0;
            if (pipe.CrossSectionalShape == SweptShapeType.Circular)
            {
                if (alignmode == Settings.Enums.AlignMode.Centerline)
                    elev = outputElev;
                if (alignmode == Settings.Enums.AlignMode.Crown)
                    elev = outputElev + pipe.InnerDiameterOrWidth / 2;
                if (alignmode == Settings.Enums.AlignMode.Invert)
                    elev = outputElev - pipe.InnerDiameterOrWidth / 2;
            }
            else
            {
                if (alignmode == Settings.Enums.AlignMode.Centerline)
                    elev = outputElev;
                if (alignmode == Settings.Enums.AlignMode.Crown)
                    elev = outputElev + pipe.InnerHeight / 2;
                if (alignmode == Settings.Enums.AlignMode.Invert)
                    elev = outputElev - pipe.InnerHeight / 2;
            }
            return elev;
        }

        /// <summary>
        /// Mirror of GetFirstPipeElevation walking the collection from its last index: the last
        /// pipe's ends are compared with the pipe before it, and the elevation of its free end is
        /// returned in alignmode, or 0 when the two distances are equal.
        /// </summary>
        private static double GetLastPipeElevation(ObjectIdCollection partIDColl, Settings.Enums.AlignMode alignmode)
        {
            double elev = 0;
            int pipeCnt = 0;
            int lastPipePos = 0;
            Point2d prevP1 = Point2d.Origin;
            Point2d prevP2 = Point2d.Origin;
            Point2d curP1 = Point2d.Origin;
            Point2d curP2 = Point2d.Origin;

            for (int i = partIDColl.Count - 1; i >= 0; i--)
            {
                Entity en = partIDColl[i].GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe p = (Pipe)en;
                    if (pipeCnt == 0)
                    {
                        prevP1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        prevP2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                        lastPipePos = i;
                    }
                    if (pipeCnt == 1)
                    {
                        curP1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        curP2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                    }
                    pipeCnt++;
                }
            }

            double dA = prevP2.GetDistanceTo(curP1);
            if (prevP2.GetDistanceTo(curP2) < dA)
                dA = prevP2.GetDistanceTo(curP2);

            double dB = prevP1.GetDistanceTo(curP1);
            if (prevP1.GetDistanceTo(curP2) < dB)
                dB = prevP1.GetDistanceTo(curP2);

            // When the last pipe's end point is nearer the previous pipe, its start is the free
            // end and is read; the other way round the end is read.
            if (dA < dB)
            {
                Pipe pipe = partIDColl[lastPipePos].GetObject(OpenMode.ForRead) as Pipe;
                elev = CalculatePipeOutputElevation(pipe, pipe.StartPoint.Z, alignmode);
            }
            else if (dB < dA)
            {
                Pipe pipe = partIDColl[lastPipePos].GetObject(OpenMode.ForRead) as Pipe;
                elev = CalculatePipeOutputElevation(pipe, pipe.EndPoint.Z, alignmode);
            }
            return elev;
        }

        /// <summary>
        /// Inner diameter (circular) or inner height of the last pipe in collection order, found by
        /// walking backward; 0 when there is no pipe.
        /// </summary>
        private static double GetLastPipeInnerDia(ObjectIdCollection partIDColl)
        {
            double dia = 0;
            int pipeCnt = 0;
            for (int i = partIDColl.Count - 1; i >= 0; i--)
            {
                Entity en = partIDColl[i].GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe pipe = (Pipe)en;
                    if (pipeCnt == 0)
                    {
                        if (pipe.CrossSectionalShape == SweptShapeType.Circular)
                            dia = pipe.InnerDiameterOrWidth;
                        else
                            dia = pipe.InnerHeight;
                    }
                    pipeCnt++;
                }
            }
            return dia;
        }

        /// <summary>
        /// Converts an elevation given in alignmode into the last pipe's own end value, found by
        /// walking backward; unchanged when there is no pipe.
        /// </summary>
        private static double ConvertPromptEndInvertByLastPipe(ObjectIdCollection partIDColl, double elev, Settings.Enums.AlignMode alignmode)
        {
            int pipeCnt = 0;
            for (int i = partIDColl.Count - 1; i >= 0; i--)
            {
                Entity en = partIDColl[i].GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Pipe))
                {
                    Pipe pipe = (Pipe)en;
                    if (pipeCnt == 0)
                        elev = GenPipeNetworkFunctions.CalculatePipeInputElevation(pipe, elev, alignmode);
                    pipeCnt++;
                }
            }
            return elev;
        }

        /// <summary>
        /// Counts structures that are not at the first or last index of the collection. Example:
        /// [S, P, S, P, S] gives 1. Only positions are excluded, so a run that starts with a pipe
        /// counts a structure at index 1.
        /// </summary>
        private static int GetNumberofStructuresMinusEndStructures(ObjectIdCollection partIDColl)
        {
            int structCnt = 0;
            int pos = 0;
            foreach (ObjectId id in partIDColl)
            {
                Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                if (en.GetType() == typeof(Structure) && !(pos == 0 || pos == partIDColl.Count - 1))
                    structCnt++;
                pos++;
            }
            return structCnt;
        }

        /// <summary>
        /// Counts null structures at interior positions; when jumpAcrossNulls is true the count is
        /// 0, so null structures get no separate allowance in the slope calculation.
        /// </summary>
        private static int GetNumberofNullStructuresMinusEndStructures(ObjectIdCollection partIDColl, bool jumpAcrossNulls)
        {
            int nullCnt = 0;
            if (!jumpAcrossNulls)
            {
                int pos = 0;
                foreach (ObjectId id in partIDColl)
                {
                    Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                    if (en.GetType() == typeof(Structure) && !(pos == 0 || pos == partIDColl.Count - 1))
                    {
                        Structure str = id.GetObject(OpenMode.ForWrite) as Structure;
                        if (str.PartType == PartType.StructNull)
                            nullCnt++;
                    }
                    pos++;
                }
            }
            else
            {
                nullCnt = 0;
            }
            return nullCnt;
        }

        /// <summary>
        /// Computes the one slope that, with drops and preset pipes held fixed, carries a run from
        /// startinv to endinv. Pipes whose XDATA slope is numeric contribute length times slope to
        /// presetRise and their length to presetLength; structures with a numeric drop add it to
        /// presetRise. The remaining rise is spread over the remaining length. Returns -20000 when
        /// any preset slope is greater than the result.
        /// </summary>
        private static double AutoCalculatePipeSlope(ObjectIdCollection partIdColl, double pipeElevChangeDueToSizeChanges, double startinv, double endinv, int structCnt, int nullStructCnt, double jumpValue, double totalLength, Settings.Enums.AlignMode alignmode, FlexAppData appData)
        {
            double slope = 0;
            double rise = 0;
            double presetRise = 0;
            double presetLength = 0;
            int dropStructCnt = 0;
            int skipStructCnt = 0;
            List<double> presetSlopes = new List<double>();

            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in partIdColl)
                {
                    Entity en = id.GetObject(OpenMode.ForRead) as Entity;
                    if (en.GetType() == typeof(Pipe))
                    {
                        Pipe pipe = (Pipe)en;
                        string pipeSlope = GenPipeNetworkFunctions.XDATAGetAssociatedPipeSlope(id, appData);
                        if (GenMath.IsNumeric(pipeSlope))
                        {
                            // Only XDATA presets count here; catalog slopes are not part of this
                            // sum.
                            presetRise += pipe.Length2DCenterToCenter * Convert.ToDouble(pipeSlope);
                            presetLength += pipe.Length2DCenterToCenter;
                            presetSlopes.Add(Convert.ToDouble(pipeSlope));
                        }
                    }
                    if (en.GetType() == typeof(Structure))
                    {
                        string structDrop = GenPipeNetworkFunctions.XDATAGetStructureDrop(id, appData);
                        if (GenMath.IsNumeric(structDrop))
                        {
                            presetRise += Convert.ToDouble(structDrop);
                            dropStructCnt++;
                        }
                        // Structures with skip XDATA are counted so the prompted drop is not
                        // charged for them.
                        if (GenPipeNetworkFunctions.CheckForSkipXData(id, appData))
                        {
                            skipStructCnt++;
                        }
                    }
                }

                // The rise is the elevation gap, corrected for size changes (added in invert mode,
                // subtracted in crown mode, ignored for centerline), minus preset rises and the
                // prompted drop at each interior structure that is not null, not given its own
                // drop and not skipped. Example in invert mode: 100 to 98, size change 0.15, three
                // such structures with a drop of 0.03 and no presets give 2 + 0.15 - 0.09 = 2.06.
                switch (alignmode)
                {
                    case Settings.Enums.AlignMode.Invert:
                        rise = Math.Abs(startinv - endinv) + pipeElevChangeDueToSizeChanges - (presetRise + (structCnt - (nullStructCnt + dropStructCnt + skipStructCnt)) * jumpValue);
                        break;
                    case Settings.Enums.AlignMode.Centerline:
                        rise = Math.Abs(startinv - endinv) - (presetRise + (structCnt - (nullStructCnt + dropStructCnt + skipStructCnt)) * jumpValue);
                        break;
                    case Settings.Enums.AlignMode.Crown:
                        rise = Math.Abs(startinv - endinv) - pipeElevChangeDueToSizeChanges - (presetRise + (structCnt - (nullStructCnt + dropStructCnt + skipStructCnt)) * jumpValue);
                        break;
                }
            }

            // Continuing the example with totalLength 100 and no preset length gives 2.06 / 100 =
            // 0.0206. When totalLength equals presetLength the divisor is 0 and double division
            // gives Infinity or NaN.
            slope = rise / Math.Abs(totalLength - presetLength);

            // a preset slope steeper than the calculated slope cannot be met
            bool conflict = false;
            // Compares signed values, so a preset of 0.03 against a calculated 0.0206 marks a
            // conflict.
            foreach (double presetSlope in presetSlopes)
            {
                if (slope < presetSlope)
                    conflict = true;
            }
            if (conflict)
                slope = -20000d;

            return slope;
        }

        /// <summary>
        /// Lets the user pick a pipe in plan or on a profile view and returns the elevation, in
        /// alignmode, of the pipe end nearest the click. A structure picked through a profile view
        /// is rejected and the pick repeats; a cancelled pick returns -10000, and a pick that
        /// matches neither branch returns 0.
        /// </summary>
        private static double PromptForNearbyPipeElev(Document doc, Settings.Enums.AlignMode alignmode)
        {
            double elev = 0;
            Point2d tempPt1 = Point2d.Origin;
            Point2d tempPt2 = Point2d.Origin;

            while (true)
            {
                m_cursorPos = Point3d.Origin;
                // Restarted on every pass so each attempt tracks its own click location in
                // m_cursorPos.
                StartPipePointMonitor(doc.Editor);

                PromptEntityOptions entOpts = new PromptEntityOptions(Environment.NewLine + string.Format(PromptStrings.PromptSelectPipeToInheritElev, alignmode));
                entOpts.AppendKeywordsToMessage = true;
                entOpts.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                entOpts.AddAllowedClass(typeof(Pipe), false);
                entOpts.AddAllowedClass(typeof(ProfileViewPart), false);
                entOpts.AllowNone = false;

                PromptEntityResult entRes = doc.Editor.GetEntity(entOpts);
                if (entRes.Status != PromptStatus.OK)
                    break;

                StopPipePointMonitor(doc.Editor);
                Point2d clickPt = new Point2d(m_cursorPos.X, m_cursorPos.Y);
                Pipe p = null;

                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    ObjectId partId = entRes.ObjectId;
                    Entity en = partId.GetObject(OpenMode.ForRead) as Entity;
                    if (en.GetType() == typeof(ProfileViewPart))
                    {
                        partId = ((ProfileViewPart)en).ModelPartId;
                        Entity refObj = partId.GetObject(OpenMode.ForRead) as Entity;
                        if (refObj.GetType() == typeof(Structure))
                        {
                            doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                            // continue leaves the using block, so the transaction for this attempt
                            // is disposed before the pick is prompted again.
                            continue;
                        }
                        if (refObj.GetType() == typeof(Pipe))
                        {
                            Pipe pipe = (Pipe)refObj;
                            ObjectId entId = GenPipeNetworkFunctions.GetPipeOrStructureID(pipe.NetworkId, pipe.Name);
                            Entity checkEnt = entId.GetObject(OpenMode.ForRead) as Entity;
                            if (checkEnt.GetType() == typeof(Pipe))
                            {
                                p = entId.GetObject(OpenMode.ForRead) as Pipe;
                                tempPt1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                tempPt2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                // As in the single-pipe commands, the profile click is mapped to a
                                // station and then to a plan point on the alignment to find the
                                // nearer pipe end.
                                ObjectId profileViewId = GenPipeNetworkFunctions.GetProfileViewId(clickPt);
                                ProfileView profileView = profileViewId.GetObject(OpenMode.ForRead) as ProfileView;
                                double station = 0;
                                double elevation = 0;
                                profileView.FindStationAndElevationAtXY(clickPt.X, clickPt.Y, ref station, ref elevation);

                                ObjectId alignmentId = profileView.AlignmentId;
                                Alignment alignment = alignmentId.GetObject(OpenMode.ForRead) as Alignment;
                                double x = 0;
                                double y = 0;
                                alignment.PointLocation(station, 0, ref x, ref y);

                                Point2d stationPoint = new Point2d(x, y);
                                Point2d p1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                                Point2d p2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                                if (stationPoint.GetDistanceTo(p1) < stationPoint.GetDistanceTo(p2))
                                    elev = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignmode);
                                else
                                    elev = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignmode);
                            }
                        }
                    }
                    else if (en.GetType() == typeof(Pipe))
                    {
                        partId = entRes.ObjectId;
                        p = partId.GetObject(OpenMode.ForRead) as Pipe;
                        tempPt1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                        tempPt2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);

                        // A plan pick compares the click with the pipe ends directly; a tie picks
                        // the end.
                        if (clickPt.GetDistanceTo(tempPt1) < clickPt.GetDistanceTo(tempPt2))
                            elev = GenPipeNetworkFunctions.GetPipeStartElevation(p, alignmode);
                        else
                            elev = GenPipeNetworkFunctions.GetPipeEndElevation(p, alignmode);
                    }
                }
                return elev;
            }
            elev = -10000d;
            return elev;
        }

        /// <summary>
        /// Current end elevation in alignMode, used as the default for the end prompt of the
        /// elevation-driven single-pipe command.
        /// </summary>
        private static double curEndInv;

        /// <summary>
        /// Structure drop entered for the run; the value -9.99999999e+08 from the prompt is handled
        /// as a cancel, and it is cleared to NaN after each multi-pipe command.
        /// </summary>
        private static double jumpValue;
        /// <summary>
        /// Run slope: the default of the slope prompt, the slope applied to pipes without a preset,
        /// and the value shown multiplied by 100 in the final summary.
        /// </summary>
        public static double slopeValue;
        /// <summary>
        /// Direction set from the first pipe's connections, used only to sign the default slope in
        /// MultiplePrompt; it is not reset between commands.
        /// </summary>
        static FlowDirectionType pickDir = FlowDirectionType.StartToEnd;

        /// <summary>
        /// Pipes that took the entered or calculated slope; zero skips the final structure update
        /// and summary, and it is reset only at the end of MultiplePrompt.
        /// </summary>
        static int updatedPipeCnt = 0;
        static int updatedStrctCnt = 0;
        /// <summary>
        /// Set when the slope or drop prompt was cancelled and cleared at the end of
        /// MultiplePrompt.
        /// </summary>
        public static bool promptCancel = false;
        /// <summary>
        /// Shared id: the single-pipe commands store the target pipe here, while
        /// PromptForProfileView stores a profile view id that the tooltip monitor reads.
        /// </summary>
        private static ObjectId pipeId = ObjectId.Null;
        /// <summary>
        /// Total plan length of the collected run, set by MultiplePrompt and used as the divisor in
        /// AutoCalculatePipeSlope.
        /// </summary>
        private static double totalLength = 0;
        #endregion

        #region APPLY SYSTEM SLOPE

        /// <summary>
        /// Starts from a low part picked by the user, gathers the pipe runs that climb from it, and
        /// shows them in a modal grid with length, slope and low and high elevations. After the
        /// dialog is accepted, the edited low and high elevations and slopes are copied back onto
        /// the matching runs and applied by ProcessElevations, then the transaction is committed.
        /// </summary>
        public static void SelectApplyFromLowPoint(FlexAppData appData, SettingsCollection settings, SettingsGlobals globalSettings, SettingsBase commandSettings, PipeNetworkToolsCore.Enums.LowPartSystemMode lowPartMode)
        {
            // The slope and single/multiple settings supply the slope mode and alignment mode,
            // unless they defer to the global settings.
            Settings.SettingsPipeSlopeSingleMultiple settings2 = (Settings.SettingsPipeSlopeSingleMultiple)settings.GetSettingsByType(typeof(Settings.SettingsPipeSlopeSingleMultiple));

            curStartInv = double.NaN;
            m_cursorPos = Point3d.Origin;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                StartPointMonitor(doc.Editor);

                PromptStatus ps = PromptStatus.None;
                ObjectId objId = GenSelectionPrompts.PromptPipeStructure(doc, "Select Network low point (Structure or select Pipe by low end):", out ps);


                // A null id ends the command without changes.
                if (objId == ObjectId.Null)
                {
                    doc.Editor.WriteMessage(Environment.NewLine + "Nothing selected, exiting command... ");
                    tr.Dispose();
                    return;
                }

                Point2d clickPt = new Point2d(0, 0);

                ApplySystemSlopeFromPart poPipeRuns = new ApplySystemSlopeFromPart(appData, settings, commandSettings, globalSettings, lowPartMode);
                List<PipeRunDisplay> piprunDisp = new List<PipeRunDisplay>();
                Entity en = objId.GetObject(OpenMode.ForRead) as Entity;

                // For a pipe, the end nearest the click decides whether processing starts from the
                // pipe's start or end; a structure is passed on with both flags false.
                if (en.GetType() == typeof(Pipe))
                {
                    StopPointMonitor(doc.Editor);
                    Point2d clickPnt = new Point2d(m_cursorPos.X, m_cursorPos.Y);
                    Pipe p = (Pipe)en;
                    Point2d pt1 = new Point2d(p.StartPoint.X, p.StartPoint.Y);
                    Point2d pt2 = new Point2d(p.EndPoint.X, p.EndPoint.Y);
                    Point2d initPt1 = pt1;
                    Point2d initPt2 = pt2;
                    bool isStart = false;//default - if we clicked close to start, prepare to use sump elev

                    // A tie counts as the start.
                    if (clickPnt.GetDistanceTo(initPt1) <= clickPnt.GetDistanceTo(initPt2))
                    {
                        isStart = true;
                    }
                    else
                    {
                        isStart = false;
                    }

                    poPipeRuns.ObtainPipeRuns(objId, true, isStart, null);
                }
                else
                {
                    Structure s = (Structure)en;
                    Point2d plotPt = new Point2d(s.Position.X, s.Position.Y);
                    poPipeRuns.ObtainPipeRuns(objId, false, false, null);
                }

                // Builds one display row per branched run, with each pipe shown together with the
                // structures at both of its ends and each structure shown alone.
                for (int z = 0; z < poPipeRuns.BranchedPipeRuns.Count(); z++)
                {
                    PipeRun pr = poPipeRuns.BranchedPipeRuns[z];

                    ObjectIdCollection partIds = new ObjectIdCollection();

                    List<PartInfoDisplay> itemList = new List<PartInfoDisplay>();

                    for (int cnt = 0; cnt < pr.GetParts().Count(); cnt++)
                    {
                        partIds.Add(pr.GetParts()[cnt].Id);

                        if (pr.GetParts()[cnt].GetType() == typeof(PipeInfo))
                        {
                            PipeInfo pi = (PipeInfo)pr.GetParts()[cnt];
                            // The connected structures are looked up inside the run by the pipe's
                            // start and end structure ids.
                            StructureInfo structA = GetPipeInfoConnectedStructureInfo(pr, pi, true);
                            StructureInfo structB = GetPipeInfoConnectedStructureInfo(pr, pi, false);

                            StructureInfoDisplay structInfdispA = new StructureInfoDisplay(structA.Handle.ToString(), structA.Name);
                            StructureInfoDisplay structInfdispB = new StructureInfoDisplay(structB.Handle.ToString(), structB.Name);

                            PipeInfoDisplay pInfdDisp = new PipeInfoDisplay(pi.Handle.ToString(), pi.Name, pi.Length2d, pi.ElevStart, pi.ElevEnd, pi.AppliedSlope, structInfdispA, structInfdispB);
                            itemList.Add(pInfdDisp);

                        }
                        else
                        {
                            // get struct
                            StructureInfoDisplay structInfdispA = new StructureInfoDisplay(pr.GetParts()[cnt].Handle.ToString(), pr.GetParts()[cnt].Name);
                            itemList.Add(structInfdispA);
                        }
                    }

                    // The slope mode comes from the global settings when the command is set to use
                    // them.
                    var descentSlope = settings2.SlopeModeUseGlobals == true ? globalSettings.SlopeMode : settings2.SlopeMode;

                    // Average slope over the run. Example: high 102, low 100 and length 200 give
                    // 0.01, shown as 0.01 in Decimal, 1 in Percent and 10 in Promille after
                    // rounding to the global precision. A zero run length gives Infinity or NaN.
                    double valA = System.Math.Abs(pr.HighElevation - pr.LowElevation) / pr.TotalLength2d;
                    switch (descentSlope)
                    {
                        case Settings.Enums.SlopeMode.Decimal:
                            valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA, globalSettings.Precision), globalSettings.LeadingZeros));
                            break;
                        case Settings.Enums.SlopeMode.Percent:
                            valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA * 100, globalSettings.Precision), globalSettings.LeadingZeros));
                            break;
                        case Settings.Enums.SlopeMode.Promille:
                            valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA * 1000, globalSettings.Precision), globalSettings.LeadingZeros));
                            break;
                    }

                    // false marks a top-level run; child rows below are created with true and
                    // added under it.
                    PipeRunDisplay prd = new PipeRunDisplay(false, descentSlope, globalSettings.Precision, globalSettings.LeadingZeros, partIds, itemList,
                        pr.Name, double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr.TotalLength2d, globalSettings.Precision), globalSettings.LeadingZeros)), double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA, globalSettings.Precision), globalSettings.LeadingZeros)),
                        double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr.LowElevation, globalSettings.Precision), globalSettings.LeadingZeros)),
                        double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr.HighElevation, globalSettings.Precision), globalSettings.LeadingZeros)),
                        pr.StartPartName, pr.EndPartName, pr.GetStructures().Count, pr.IsStartPartStructure, pr.IsEndPartStructure);

                    // Child runs repeat the same row building and slope scaling as their parent
                    // run.
                    foreach (PipeRun pr2 in pr.ChildRuns)
                    {
                        ObjectIdCollection partIds2 = new ObjectIdCollection();

                        List<PartInfoDisplay> itemList2 = new List<PartInfoDisplay>();

                        for (int cnt = 0; cnt < pr2.GetParts().Count(); cnt++)
                        {
                            partIds2.Add(pr2.GetParts()[cnt].Id);

                            if (pr2.GetParts()[cnt].GetType() == typeof(PipeInfo))
                            {
                                PipeInfo pi = (PipeInfo)pr2.GetParts()[cnt];
                                StructureInfo structA = GetPipeInfoConnectedStructureInfo(pr2, pi, true);
                                StructureInfo structB = GetPipeInfoConnectedStructureInfo(pr2, pi, false);

                                StructureInfoDisplay structInfdispA = new StructureInfoDisplay(structA.Handle.ToString(), structA.Name);
                                StructureInfoDisplay structInfdispB = new StructureInfoDisplay(structB.Handle.ToString(), structB.Name);

                                PipeInfoDisplay pInfdDisp = new PipeInfoDisplay(pi.Handle.ToString(), pi.Name, pi.Length2d, pi.ElevStart, pi.ElevEnd, pi.AppliedSlope, structInfdispA, structInfdispB);
                                itemList2.Add(pInfdDisp);

                            }
                            else
                            {
                                // get struct
                                StructureInfoDisplay structInfdispA = new StructureInfoDisplay(pr2.GetParts()[cnt].Handle.ToString(), pr2.GetParts()[cnt].Name);
                                itemList2.Add(structInfdispA);
                            }
                        }

                        valA = System.Math.Abs(pr2.HighElevation - pr2.LowElevation) / pr2.TotalLength2d;
                        switch (descentSlope)
                        {
                            case Settings.Enums.SlopeMode.Decimal:
                                valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA, globalSettings.Precision), globalSettings.LeadingZeros));
                                break;
                            case Settings.Enums.SlopeMode.Percent:
                                valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA * 100, globalSettings.Precision), globalSettings.LeadingZeros));
                                break;
                            case Settings.Enums.SlopeMode.Promille:
                                valA = double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA * 1000, globalSettings.Precision), globalSettings.LeadingZeros));
                                break;
                        }

                        PipeRunDisplay prd2 = new PipeRunDisplay(true, descentSlope, globalSettings.Precision, globalSettings.LeadingZeros, partIds2, itemList2,
                        pr2.Name, double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr2.TotalLength2d, globalSettings.Precision), globalSettings.LeadingZeros)), double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(valA, globalSettings.Precision), globalSettings.LeadingZeros)),
                        double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr2.LowElevation, globalSettings.Precision), globalSettings.LeadingZeros)),
                        double.Parse(Formatting.LeadingDigits(Formatting.CorrectPrecision(pr2.HighElevation, globalSettings.Precision), globalSettings.LeadingZeros)),
                        pr2.StartPartName, pr2.EndPartName, pr2.GetStructures().Count, pr2.IsStartPartStructure, pr2.IsEndPartStructure);
                        prd.ChildRuns.Add(prd2);
                        // Set only when at least one child row exists, so runs without branches
                        // show no child list.
                        prd.DisplayChildRuns = true;
                    }

                    piprunDisp.Add(prd);
                }


                // Column headers name the slope mode and the alignment mode that apply, the global
                // ones when the command uses globals.
                string spllope = string.Format(UIStrings.DataGridColumnHeaderSlope, settings2.SlopeModeUseGlobals == true ? globalSettings.SlopeMode.ToString() : settings2.SlopeMode.ToString());
                string lowelevation = string.Format(UIStrings.DataGridColumnHeaderLowElevation, settings2.AlignModeUseGlobals == true ? globalSettings.AlignPipesMode.ToString() : settings2.ElevationMode.ToString());
                string highelevation = string.Format(UIStrings.DataGridColumnHeaderHighElevation, settings2.AlignModeUseGlobals == true ? globalSettings.AlignPipesMode.ToString() : settings2.ElevationMode.ToString());
                VmPipeRuns vmpipeRuns = new VmPipeRuns(piprunDisp, appData, settings2.SlopeMode, spllope, highelevation, lowelevation);
                vmpipeRuns.MenuVisibility = false;

                UcPipeRuns UcPipeRuns = new UcPipeRuns();
                UcPipeRuns.DataContext = vmpipeRuns;
                Dlg_Container Dlg = new Dlg_Container(UcPipeRuns, vmpipeRuns);
                // The modal dialog blocks until closed; a result of false returns before anything
                // is written, and the using block disposes the uncommitted transaction.
                Application.ShowModalWindow(Application.MainWindow.Handle, Dlg, true);


                if (Dlg.DialogResult == false)
                    return;

                // Each top-level display row is matched to the runs by name, and every run with
                // that name receives the row's edited low elevation, high elevation and slope.
                for (int c = 0; c < piprunDisp.Count; c++)
                {
                    PipeRunDisplay prds = piprunDisp[c];
                    for (int c2 = 0; c2 < poPipeRuns.PipeRuns.Count; c2++)
                    {
                        PipeRun tmp = poPipeRuns.PipeRuns[c2];
                        if (tmp.Name.ToString() == prds.Text)
                        {
                            tmp.LowElevation = prds.ApplyLowElev;
                            tmp.HighElevation = prds.ApplyHighElev;
                            tmp.ApplySlope = prds.ApplySlope;
                        }
                    }
                }

                // Processing receives the view model as well, after the edited values have been
                // copied onto the runs.
                poPipeRuns.ProcessElevations(vmpipeRuns);

                tr.Commit();

            }
        }

        /// <summary>
        /// Linear search of the run's structures for the pipe's start or end structure id. When
        /// none matches, the last structure examined is returned, and null when the run holds no
        /// structure.
        /// </summary>
        internal static StructureInfo GetPipeInfoConnectedStructureInfo(PipeRun pipeRun, PipeInfo pipeInfo, bool start)
        {
            StructureInfo structInfo = null;

            for (int b = 0; b < pipeRun.GetStructures().Count; b++)
            {
                structInfo = pipeRun.GetStructures()[b];

                if (start)
                {
                    if (structInfo.Id == pipeInfo.StructStart)
                        break;
                }
                else
                {
                    if (structInfo.Id == pipeInfo.StructEnd)
                        break;
                }
            }

            return structInfo;
        }
        #endregion
        #region COMMON FUNCTIONS

        /// <summary>
        /// Attaches the plan handler that records the cursor position into m_cursorPos while the
        /// user picks.
        /// </summary>
        private static void StartPointMonitor(Editor ed)
        {
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);
        }

        /// <summary>
        /// Detaches the same handler so later cursor moves stop overwriting the recorded click.
        /// </summary>
        private static void StopPointMonitor(Editor ed)
        {
            ed.PointMonitor -= ed_PointMonitor;
        }

        /// <summary>
        /// Runs on every cursor move while attached, so m_cursorPos ends up holding the last point
        /// reported before the pick completed.
        /// </summary>
        private static void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            m_cursorPos = e.Context.ComputedPoint;
        }


        /// <summary>
        /// Attaches the tooltip handler that shows the profile-view elevation under the cursor;
        /// pipeId must already hold the view's id.
        /// </summary>
        private static void StartPVIEWPointMonitor(Editor ed)
        {
            ed.PointMonitor += new PointMonitorEventHandler(ed_PVIEWPointMonitor);
        }

        private static void StopPVIEWPointMonitor(Editor ed)
        {
            ed.PointMonitor -= ed_PVIEWPointMonitor;
        }

        /// <summary>
        /// On each cursor move, opens the profile view stored in pipeId in a short transaction and
        /// appends a tooltip: the elevation rounded to four places when the point is strictly
        /// inside the view's station and elevation ranges, and an outside-the-view notice
        /// otherwise.
        /// </summary>
        private static void ed_PVIEWPointMonitor(object sender, PointMonitorEventArgs e)
        {
            Document doc = ((Editor)sender).Document;
            try
            {
                double station = 0;
                double elev = 0;
                string message = null;
                using (Transaction tr1 = doc.TransactionManager.StartTransaction())
                {
                    ProfileView PV = pipeId.GetObject(OpenMode.ForRead) as ProfileView;

                    Point3d pt = e.Context.ComputedPoint;

                    PV.FindStationAndElevationAtXY(pt.X, pt.Y, ref station, ref elev);

                    // The single & evaluates both comparisons, which gives the same true or false
                    // result as && here.
                    if (PV.StationStart < station & station < PV.StationEnd)
                    {
                        if (PV.ElevationMin < elev & elev < PV.ElevationMax)
                        {
                            message = Keywords.KeywordElevation + ": " + Math.Round(elev, 4);
                        }
                        else
                        {
                            message = Keywords.KeywordElevation + ": " + MessageStrings.MessageOutsideProfileView;
                        }
                    }
                    else
                    {
                        message = Keywords.KeywordElevation + ": " + MessageStrings.MessageOutsideProfileView;
                    }
                    tr1.Commit();
                }

                e.AppendToolTipText(message);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Attaches the handler used while picking a pipe to inherit an elevation from.
        /// </summary>
        private static void StartPipePointMonitor(Editor ed)
        {
            ed.PointMonitor += new PointMonitorEventHandler(ed_PipePointMonitor);
        }

        private static void StopPipePointMonitor(Editor ed)
        {
            ed.PointMonitor -= ed_PipePointMonitor;
        }

        /// <summary>
        /// Records the cursor position like ed_PointMonitor, but as a separate handler so it can be
        /// detached on its own.
        /// </summary>
        private static void ed_PipePointMonitor(object sender, PointMonitorEventArgs e)
        {
            m_cursorPos = e.Context.ComputedPoint;
        }

        public static bool InstallCatalog(string fileName)
        {
            return false;
        }
        #endregion
    }
}
