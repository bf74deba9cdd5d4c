using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using static PipeNetworkTools.GenPipeNetworkFunctions;


namespace TelleRex.Modules
{
    /// <summary>
    /// A static class to swap start and end of pipes across whole networks
    /// </summary>
    public static class SwapStartEndAcrossNetwork
    {
        /// <summary>
        /// Pipes on the current walk; pushed on entry to RecursiveSwap and popped on exit, so it
        /// mirrors the recursion depth.
        /// </summary>
        private static Stack<ObjectId> VisitingPipes;
        /// <summary>
        /// Pipes never to be processed again; it also holds every network pipe outside the
        /// selection, so the walk skips them.
        /// </summary>
        private static Stack<ObjectId> VisitedPipes;
        /// <summary>
        /// Pipes whose ends were swapped; its count is the result, and a pipe in it is never
        /// swapped twice.
        /// </summary>
        private static Stack<ObjectId> SwappedPipes;

        /// <summary>
        /// Swaps the Ends of all pipes in the collection so that they all start or end at the same structure
        /// </summary>
        /// <param name="partIdCollection">The <see cref="ObjectIdCollection"/> of all pipes to swap</param>
        /// <param name="referencePipeId">The <see cref="ObjectId"/> of the start pipe</param>
        /// <param name="referenceStructureId">The <see cref="ObjectId"/> of the structure to swap toward</param>
        /// <param name="endToWorkToward">The <see cref="ConnectorPositionType"/> of the end of pipes to work toward</param>
        /// <returns>The number of parts that were swapped</returns>
        // starts the process of swapping
        // gets called only from outside (everything beginning here)
        public static int SwapPartEnds(ObjectIdCollection partIdCollection, ObjectId referencePipeId, ObjectId referenceStructureId , ConnectorPositionType endToWorkToward)
        {
            // The stacks are static, so each call starts with fresh ones; calls running at the
            // same time would share them.
            VisitingPipes = new Stack<ObjectId>();
            VisitedPipes = new Stack<ObjectId>();
            SwappedPipes = new Stack<ObjectId>();

            // net tools creates a different pipe network than the one selected with partIdCollection
            // this firstly updates the pipe structures so we have a proper list of all pipes
            FilterSelectablePipes(partIdCollection);

            VisitingPipes.Push(referencePipeId);

            using (var tr = Application.DocumentManager.CurrentDocument.TransactionManager.StartOpenCloseTransaction())
            {
                // Opened for write because SwapPipeEnds may disconnect, move and reconnect the
                // pipe inside this transaction.
                Pipe pipe = tr.GetObject(referencePipeId, OpenMode.ForWrite) as Pipe;

                // checks to see if the end reference pipe needs to be swapped
                if (endToWorkToward == ConnectorPositionType.Start)
                {
                    // The reference pipe is swapped when its start sits on the chosen structure,
                    // so that its end faces that structure.
                    if (pipe.StartStructureId == referenceStructureId && !SwappedPipes.Contains(pipe.ObjectId))
                    {
                        if (SwapPipeEnds(pipe))
                        {
                            SwappedPipes.Push(pipe.ObjectId);
                        }
                    }
                }
                else
                {
                    if (pipe.EndStructureId == referenceStructureId && !SwappedPipes.Contains(pipe.ObjectId))
                    {
                        if (SwapPipeEnds(pipe))
                        {
                            SwappedPipes.Push(pipe.ObjectId);
                        }
                    }
                }

                VisitedPipes.Push(referencePipeId);

                // Pipes past the reference pipe's end structure are asked to start there, and
                // pipes past its start structure are asked to end there.
                if (pipe.EndStructureId != ObjectId.Null)
                {
                    foreach (ObjectId connectedPipeId in GetConnectedPipes(pipe.EndStructureId))
                    {
                        if (partIdCollection.Contains(connectedPipeId))
                        {
                            RecursiveSwap(tr, partIdCollection, connectedPipeId, pipe.EndStructureId, ConnectorPositionType.Start);
                        }
                    }
                }

                if (pipe.StartStructureId != ObjectId.Null)
                {
                    foreach (ObjectId connectedPipeId in GetConnectedPipes(pipe.StartStructureId))
                    {
                        if (partIdCollection.Contains(connectedPipeId))
                        {
                            RecursiveSwap(tr, partIdCollection, connectedPipeId, pipe.StartStructureId, ConnectorPositionType.End);
                        }
                    }
                }

                // Every swap made during the walk is saved by this single commit; if an exception
                // escapes first, none of them are kept.
                tr.Commit();
            }

            // The count is read before the stacks are cleared, otherwise it would always be zero.
            int swappedPipesValue = SwappedPipes.Count;

            VisitingPipes.Clear();
            VisitedPipes.Clear();
            SwappedPipes.Clear();
            
            return swappedPipesValue;
        }

        /// <summary>
        /// Recursively visits all pipes in the collection and swaps ends where required
        /// </summary>
        /// <param name="tr">The <see cref="Transaction"/> to utilize</param>
        /// <param name="partIdCollection">The <see cref="ObjectIdCollection"/> of all pipes to swap</param>
        /// <param name="pipeId">The <see cref="ObjectId"/> of the pipe to visit</param>
        /// <param name="referenceStructureId">The <see cref="ObjectId"/> of the structure to swap toward</param>
        /// <param name="end">The <see cref="ConnectorPositionType"/> of the end to work toward</param>
        private static void RecursiveSwap(Transaction tr, ObjectIdCollection partIdCollection, ObjectId pipeId, ObjectId referenceStructureId, ConnectorPositionType end)
        {
            VisitingPipes.Push(pipeId);
            // A pipe may be reached again through another shared structure, as in a loop; visiting
            // it only once keeps the recursion finite.
            if (!VisitedPipes.Contains(pipeId))
            {
                VisitedPipes.Push(pipeId);
                Pipe pipe = tr.GetObject(pipeId, OpenMode.ForWrite) as Pipe;

                if (end == ConnectorPositionType.End)
                {
                    // When end is End, a pipe that starts at the structure it was reached from is
                    // turned so that it ends there.
                    if (pipe.StartStructureId == referenceStructureId && !SwappedPipes.Contains(pipe.ObjectId))
                    {
                        if (SwapPipeEnds(pipe))
                        {
                            SwappedPipes.Push(pipe.ObjectId);
                        }
                    }
                }
                else
                {
                    if (pipe.EndStructureId == referenceStructureId && !SwappedPipes.Contains(pipe.ObjectId))
                    {
                        if (SwapPipeEnds(pipe))
                        {
                            SwappedPipes.Push(pipe.ObjectId);
                        }
                    }
                }

                // The walk goes on from whichever structure of the pipe was not the one it was
                // reached from; the ends may already have been swapped at this point.
                ObjectId nextStructureId = pipe.EndStructureId;
                if (nextStructureId == referenceStructureId)
                {
                    nextStructureId = pipe.StartStructureId;
                }

                foreach (ObjectId connectedPipeId in GetConnectedPipes(nextStructureId))
                {
                    if (partIdCollection.Contains(connectedPipeId))
                    {
                        // The same end is passed down, so the whole branch keeps one direction
                        // relative to the structure it grew from.
                        RecursiveSwap(tr, partIdCollection, connectedPipeId, nextStructureId, end);
                    }
                }
            }
            VisitingPipes.Pop();
        }

        /// <summary>
        /// Swaps the ends of the referenced pipe
        /// </summary>
        /// <param name="pipeToSwap">The <see cref="Pipe"/> to swap the ends of</param>
        /// <returns>True for swapped, False for not swapped</returns>
        // this does the actual swapping of a single part
        private static bool SwapPipeEnds(Autodesk.AutoCAD.DatabaseServices.Entity pipeToSwap)
        {
            bool ret = false;

            // An exact type check; any other entity, including a type derived from Pipe, is left
            // alone and false is returned.
            if (pipeToSwap.GetType() == typeof(Pipe))
            {
                Pipe pipe = (Pipe)pipeToSwap;

                Structure startStrucutre = null;
                if (pipe.StartStructureId != ObjectId.Null || !pipe.StartStructureId.IsNull)
                {
                    // Both structures are read before disconnecting, because the connection ids
                    // are no longer available on the pipe afterwards.
                    startStrucutre = pipe.StartStructureId.GetObject(OpenMode.ForRead) as Structure;
                }

                Structure endStructure = null;
                if (pipe.EndStructureId != ObjectId.Null || !pipe.EndStructureId.IsNull)
                {
                    endStructure = pipe.EndStructureId.GetObject(OpenMode.ForRead) as Structure;
                }

                // determine if swap points or swaps points and elevations

                if (pipe.SubEntityType == PipeSubEntityType.Curved)
                {
                    // check for structures and disconnect them
                    Point3d startPoint = pipe.StartPoint;
                    // For this subtype the whole points are swapped, so each elevation moves along
                    // with its end.
                    Point3d endPoint = pipe.EndPoint;

                    if (!pipe.EndStructureId.IsNull)
                    {
                        // The pipe is disconnected first so that its points can be moved freely.
                        pipe.Disconnect(ConnectorPositionType.End);
                    }
                    if (!pipe.StartStructureId.IsNull)
                    {
                        pipe.Disconnect(ConnectorPositionType.Start);
                    }

                    // swap the points
                    pipe.StartPoint = endPoint;
                    pipe.EndPoint = startPoint;

                    ret = true;
                }
                else
                {
                    // collect start and end information
                    Point3d startPoint = pipe.StartPoint;
                    Point3d endPoint = pipe.EndPoint;

                    double startZ = startPoint.Z;
                    double endZ = endPoint.Z;

                    // check for structures and disconnect them
                    if (!pipe.EndStructureId.IsNull)
                    {
                        pipe.Disconnect(ConnectorPositionType.End);
                    }
                    if (!pipe.StartStructureId.IsNull)
                    {
                        pipe.Disconnect(ConnectorPositionType.Start);
                    }

                    // swap the points and invert elevations
                    pipe.StartPoint = new Point3d(endPoint.X, endPoint.Y, startZ);
                    // Here X and Y are swapped but each Z stays with its end. For example, start
                    // (0,0,10) and end (5,0,8) become start (5,0,10) and end (0,0,8).
                    pipe.EndPoint = new Point3d(startPoint.X, startPoint.Y, endZ);

                    ret = true;
                }

                // reconnect the structures
                if (startStrucutre != null)
                {
                    try
                    {
                        // The old start structure is reattached at the new end, and the old end
                        // structure at the new start.
                        pipe.ConnectToStructure(ConnectorPositionType.End, startStrucutre.ObjectId, false);
                    }
                    catch (Exception)
                    {

                    }
                }

                if (endStructure != null)
                {
                    try
                    {
                        pipe.ConnectToStructure(ConnectorPositionType.Start, endStructure.ObjectId, false);
                    }
                    catch (Exception) 
                    {

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Filters the pipes to visit them only once
        /// </summary>
        /// <param name="pipeCollection">The <see cref="ObjectIdCollection"/> of <see cref="Pipe"/>s</param>
        // updates the list of parts to take into consideration that net tools can generate a network that doesn't match
        private static void FilterSelectablePipes(ObjectIdCollection pipeCollection)
        {
            // Uses the first id, so an empty collection throws here; only that one network is
            // taken into account.
            ObjectId networkId = GetPipeNetworkIdByName(GetPartNetworkName(pipeCollection[0]));
            if (!networkId.IsNull)
            {
                using (var tr = Application.DocumentManager.CurrentDocument.TransactionManager.StartOpenCloseTransaction())
                {
                    // get entire network and push the pipes that don't match into the filter
                    Network pipeNetwork = tr.GetObject(networkId, OpenMode.ForRead) as Network;

                    foreach (var pipeId in pipeNetwork.GetPipeIds())
                    {
                        if (!pipeCollection.Contains(pipeId))
                        {
                            VisitedPipes.Push(pipeId);
                        }
                    }
                    // Read-only work, so the transaction is aborted and nothing is changed.
                    tr.Abort();
                }
            }
        }
    }
}
