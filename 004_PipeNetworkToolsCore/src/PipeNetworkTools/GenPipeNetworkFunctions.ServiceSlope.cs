/*
 * Sets a service pipe's grade in a Civil 3D pipe network and keeps fixed the end that lies nearer
 * the main pipe. Both objects are read in one open-close transaction on the active drawing. The
 * main object must be exactly a Pipe. Only when the service object is also exactly a Pipe are its
 * connected structure ids gathered, its slope set and those structures passed to UpdateStructures
 * before commit.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PartList = Autodesk.Civil.DatabaseServices.PartList;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MELMEVEX_Logger;
using MELMEVEX_PipeNetworkResources;
namespace PipeNetworkTools
{
    public partial class GenPipeNetworkFunctions 
    {

        public static void SetServiceSlope(ObjectId mainPipeId, ObjectId servicePipeId, double newPipeGrade)
        {
            using (var transaction = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
            {
                var pipeAsEntity = transaction.GetObject(servicePipeId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                var mainPipeEntity = transaction.GetObject(mainPipeId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                // The check is an exact type match, so a subclass of Pipe fails it, and returning
                // here skips Commit.
                if (mainPipeEntity.GetType() != typeof(Pipe)) return;
                var mainPipe = mainPipeEntity as Pipe;
                ObjectIdCollection structureIds = new ObjectIdCollection();
                if (pipeAsEntity.GetType() == typeof(Pipe))
                {
                    var pipe = transaction.GetObject(servicePipeId, OpenMode.ForWrite) as Pipe;
                    // Null ids are skipped, so a pipe end with no structure adds nothing to
                    // update.
                    if (pipe.StartStructureId != ObjectId.Null) structureIds.Add(pipe.StartStructureId);
                    if (pipe.EndStructureId != ObjectId.Null) structureIds.Add(pipe.EndStructureId);
                    double distanceStart = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, pipe.StartPoint);
                    double distanceEnd = GenACADFunctions.DistanceToLine(mainPipe.StartPoint, mainPipe.EndPoint, pipe.EndPoint);
                    // Both distances are measured to the main pipe's line. With start 0.5 and end
                    // 12, the start elevation is held. A tie holds the end.
                    if (distanceStart < distanceEnd)
                    {
                        pipe.SetSlopeHoldStart(newPipeGrade);
                    }
                    else
                    {
                        pipe.SetSlopeHoldEnd(newPipeGrade);
                    }
                    // This runs after the slope change and inside the same transaction, so the
                    // structures see the new pipe geometry before Commit.
                    UpdateStructures(structureIds);
                }
                transaction.Commit();
            }          

        }
    }
}
