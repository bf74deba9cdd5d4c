/*
 * Reorients a selected set of Civil 3D network pipes so they run in one consistent direction from
 * a reference pipe and structure. SwapPartEnds first pre-marks network pipes outside the selection
 * as visited and fixes the reference pipe. It then walks outward, structure by structure, through
 * RecursiveSwap, reversing each selected pipe that meets the shared structure at the wrong end.
 * SwapPipeEnds does the reversal by exchanging end points and reattaching the structures to the
 * opposite ends. Three static stacks hold the traversal state for a single SwapPartEnds call, and
 * all edits run in one open-close transaction committed at the end.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_Resources.Enums;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TelleRex.Modules
{
    /// <summary>
    /// Holds two static strings read by name; an instance adds nothing because both fields are
    /// static.
    /// </summary>
    public class ExternalApiCodes
    {
        public ExternalApiCodes()
        {
        }

        public static string ExternalApiName = "PipeNetworkTools-PNPT";
        public static string ExteralApiEncryption = "YOUR_API_ENCRYPTION_KEY";
    }

    public static class SwapStartEndAcrossNetwork
    {
        /// <summary>
        /// Pipes on the current recursion path: pushed on entry to RecursiveSwap and popped on
        /// exit.
        /// </summary>
        private static Stack<ObjectId> VisitingPipes;
        /// <summary>
        /// Pipes already handled or excluded. The Contains checks against it keep the walk from
        /// looping around network cycles and from entering unselected pipes.
        /// </summary>
        private static Stack<ObjectId> VisitedPipes;
        /// <summary>
        /// Pipes actually reversed; its count is what SwapPartEnds returns.
        /// </summary>
        private static Stack<ObjectId> SwappedPipes;

        /// <summary>
        /// Returns how many pipes were reversed. Expects partIdCollection to be non-empty, because
        /// its first id chooses the network.
        /// </summary>
        public static int SwapPartEnds(ObjectIdCollection partIdCollection, ObjectId referencePipeId, ObjectId referenceStructureId, ConnectorPositionType endToWorkToward)
        {
            VisitingPipes = new Stack<ObjectId>();
            VisitedPipes = new Stack<ObjectId>();
            SwappedPipes = new Stack<ObjectId>();
            #region Filter Out Selectable Pipe Ids
            // Must run after the stacks are recreated, because it seeds VisitedPipes.
            FilterSelectablePipes(partIdCollection);
            #endregion
            VisitingPipes.Push(referencePipeId);
            using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument.TransactionManager.StartOpenCloseTransaction())
            {
                Pipe referencePipe = tr.GetObject(referencePipeId, OpenMode.ForWrite) as Pipe;
                // In Start mode, the reference pipe is reversed when its start sits on the
                // reference structure, which leaves that structure at its end. In any other mode,
                // it is reversed when its end sits there.
                if (endToWorkToward == ConnectorPositionType.Start)
                {
                    if (referencePipe.StartStructureId == referenceStructureId)
                        if (!SwappedPipes.Contains(referencePipe.ObjectId))
                            if (SwapPipeEnds(referencePipe))
                                SwappedPipes.Push(referencePipe.ObjectId);
                }
                else if (referencePipe.EndStructureId == referenceStructureId)
                {
                    if (!SwappedPipes.Contains(referencePipe.ObjectId))
                        if (SwapPipeEnds(referencePipe))
                            SwappedPipes.Push(referencePipe.ObjectId);
                }
                VisitedPipes.Push(referencePipeId);
                #region Start End
                // EndStructureId is read after the possible reversal. Pipes meeting at that end
                // are walked with Start, so each one is reversed if it ends there.
                if (referencePipe.EndStructureId != ObjectId.Null)
                {
                    List<ObjectId> connectedPipes = PipeNetworkTools.GenPipeNetworkFunctions.GetConnectedPipes(referencePipe.EndStructureId);
                    foreach (ObjectId oId in connectedPipes)
                    {
                        if (partIdCollection.Contains(oId))
                        {
                            RecursiveSwap(tr, partIdCollection, oId, referencePipe.EndStructureId, ConnectorPositionType.Start);
                        }
                    }
                }
                #endregion
                #region End End
                // Pipes at the reference pipe's start structure are walked with End, so each one
                // is reversed if it starts there.
                if (referencePipe.StartStructureId != ObjectId.Null)
                {
                    List<ObjectId> connectedPipes = PipeNetworkTools.GenPipeNetworkFunctions.GetConnectedPipes(referencePipe.StartStructureId);
                    foreach (ObjectId oId in connectedPipes)
                    {
                        if (partIdCollection.Contains(oId))
                        {
                            RecursiveSwap(tr, partIdCollection, oId, referencePipe.StartStructureId, ConnectorPositionType.End);
                        }
                    }
                }
                #endregion
                // Committing applies every reversal made during the walk together.
                tr.Commit();
            }
            // The count is captured before the static stacks are emptied.
            int retVal = SwappedPipes.Count;
            VisitingPipes.Clear();
            VisitedPipes.Clear();
            SwappedPipes.Clear();
            return retVal;
        }
        /// <summary>
        /// Depth-first step: handles one pipe reached through referenceStructureId, then continues
        /// from that pipe's other structure in the same mode. This carries the orientation rule
        /// down each branch.
        /// </summary>
        private static void RecursiveSwap(Transaction tr, ObjectIdCollection partIdCollection, ObjectId pipeId, ObjectId referenceStructureId, ConnectorPositionType end)
        {
            VisitingPipes.Push(pipeId);
            // Skips pipes already handled or pre-marked by FilterSelectablePipes, which ends
            // recursion around loops.
            if (!VisitedPipes.Contains(pipeId))
            {
                VisitedPipes.Push(pipeId);
                Pipe workPipe = tr.GetObject(pipeId, OpenMode.ForWrite) as Pipe;
                if (end == ConnectorPositionType.End)
                {
                    if (workPipe.StartStructureId == referenceStructureId)
                        if (!SwappedPipes.Contains(workPipe.ObjectId))
                            if (SwapPipeEnds(workPipe))
                                SwappedPipes.Push(workPipe.ObjectId);
                }
                else if (workPipe.EndStructureId == referenceStructureId)
                {
                    if (!SwappedPipes.Contains(workPipe.ObjectId))
                        if (SwapPipeEnds(workPipe))
                            SwappedPipes.Push(workPipe.ObjectId);
                }
                // Chooses the far structure: the pipe's end, unless the end is the structure it
                // was reached through. For example, a pipe reached via S1 with start S2 and end S1
                // continues the walk at S2.
                ObjectId referenceStructureId_2 = workPipe.EndStructureId;
                if (referenceStructureId_2 == referenceStructureId)
                    referenceStructureId_2 = workPipe.StartStructureId;
                List<ObjectId> connectedPipes = PipeNetworkTools.GenPipeNetworkFunctions.GetConnectedPipes(referenceStructureId_2);
                foreach (ObjectId oId in connectedPipes)
                {
                    if (partIdCollection.Contains(oId))
                    {
                        RecursiveSwap(tr, partIdCollection, oId, referenceStructureId_2, end);
                    }
                }
            }
            VisitingPipes.Pop();
        }
        /// <summary>
        /// Reverses one pipe in place. Returns true when the entity's exact type is Pipe, and false
        /// otherwise.
        /// </summary>
        private static bool SwapPipeEnds(Entity pipeToSwap)
        {
            bool retVal = false;
            if (pipeToSwap.GetType() == typeof(Pipe))
            {
                Pipe workPipe = (Pipe)pipeToSwap;
                // Both structures are captured before the ends are disconnected, so they can be
                // reattached afterward.
                Structure sStruct = null;
                if (workPipe.StartStructureId != ObjectId.Null | !workPipe.StartStructureId.IsNull)
                    sStruct = workPipe.StartStructureId.GetObject(OpenMode.ForRead) as Structure;
                Structure eStruct = null;
                if (workPipe.EndStructureId != ObjectId.Null  | !workPipe.EndStructureId.IsNull)
                    eStruct = workPipe.EndStructureId.GetObject(OpenMode.ForRead) as Structure;
                // Curved pipes exchange their two points outright, elevations included.
                if (workPipe.SubEntityType == PipeSubEntityType.Curved)
                {
                    Point3d stPnt = workPipe.StartPoint;
                    Point3d endPnt = workPipe.EndPoint;
                    if (!workPipe.EndStructureId.IsNull)
                        workPipe.Disconnect(ConnectorPositionType.End);
                    if (!workPipe.StartStructureId.IsNull)
                        workPipe.Disconnect(ConnectorPositionType.Start);
                    
                    workPipe.StartPoint = endPnt;
                    workPipe.EndPoint = stPnt;
                    retVal = true;
                }
                else
                {
                    Point3d stPnt = workPipe.StartPoint;
                    Point3d endPnt = workPipe.EndPoint;
                    double stDepth = stPnt.Z;
                    double endDepth = endPnt.Z;
                    if (!workPipe.EndStructureId.IsNull)
                        workPipe.Disconnect(ConnectorPositionType.End);
                    if (!workPipe.StartStructureId.IsNull)
                        workPipe.Disconnect(ConnectorPositionType.Start);

                    // Straight pipes exchange only X and Y, and each end keeps its original Z. For
                    // example, start (0,0,10) and end (50,0,8) become start (50,0,10) and end
                    // (0,0,8).
                    workPipe.StartPoint = new Point3d(endPnt.X, endPnt.Y, stDepth);
                    workPipe.EndPoint = new Point3d(stPnt.X, stPnt.Y, endDepth);
                    retVal = true;
                }
                // The old start structure goes on the new end, and the old end structure on the
                // new start. A failed connection is ignored, and that end is left unconnected.
                if (sStruct != null)
                    try
                    {
                        workPipe.ConnectToStructure(ConnectorPositionType.End, sStruct.ObjectId, false);
                    }
                    catch (System.Exception) {
                    }
                if (eStruct != null)
                    try
                    {
                        workPipe.ConnectToStructure(ConnectorPositionType.Start, eStruct.ObjectId, false);
                    }
                    catch (System.Exception) {
                    }
            }
            return retVal;
        }
        /// <summary>
        /// Marks every pipe in the first id's network that is outside pipeCollection as visited. If
        /// no network is found by that name, nothing is marked.
        /// </summary>
        private static void FilterSelectablePipes(ObjectIdCollection pipeCollection)
        {
            string networkName = PipeNetworkTools.GenPipeNetworkFunctions.GetPartNetworkName(pipeCollection[0]);
            ObjectId networkId = PipeNetworkTools.GenPipeNetworkFunctions.GetPipeNetworkIdByName(networkName);
            if (!networkId.IsNull)
            {
                using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument.TransactionManager.StartOpenCloseTransaction())
                {
                    Network network = tr.GetObject(networkId, OpenMode.ForRead) as Network;
                    ObjectIdCollection networkPipeIds = network.GetPipeIds();
                    foreach (ObjectId oId in networkPipeIds)
                    {
                        if (!pipeCollection.Contains(oId))
                        {
                            VisitedPipes.Push(oId);
                        }
                    }
                    // Nothing is modified here, so the transaction is aborted rather than
                    // committed.
                    tr.Abort();
                }
            }
        }
    }
}
