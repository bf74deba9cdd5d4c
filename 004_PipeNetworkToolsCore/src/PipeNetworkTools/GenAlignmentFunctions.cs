using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using MELMEVEX_PipeNetworkResources.Localization;
using PipeNetworkToolsCore.Classes;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace PipeNetworkTools
{
    /// <summary>
    /// Alignment helpers over the active drawing: names, ids, handles, station and offset, and the
    /// alignment handle kept in a label's xdata.
    /// </summary>
    public class GenAlignmentFunctions
    {
        /// <summary>
        /// Sorted names of the drawing's alignments; with includeSelect the "_" + select-prompt
        /// item is added as in the surface list.
        /// </summary>
        public static List<string> GetListOfAlignmentsInDwg(bool includeSelect = false)
        {
            List<string> retLst = Civil3D.AlignmentNames();
            if (includeSelect)
            {
                retLst.Add("_" + PromptStrings.PromptSelectAlignment);
                retLst.Sort();
            }
            return retLst;
        }

        /// <summary>
        /// Id of the alignment with the name (exact, case-sensitive); found is set true on a match
        /// and left as it is otherwise, so the caller starts it at false.
        /// </summary>
        public static ObjectId GetAlignIdByName(string name, ref bool found)
        {
            ObjectId retId = ObjectId.Null;
            if (string.IsNullOrEmpty(name))
            {
                return retId;
            }
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in CivilApplication.ActiveDocument.GetAlignmentIds())
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is Alignment align && align.Name == name)
                    {
                        retId = id;
                        found = true;
                        break;
                    }
                }
            }
            return retId;
        }

        /// <summary>Hex handle text of the alignment, as Handle.ToString writes it; null for a null id.</summary>
        public static string GetAlignmentHandle(ObjectId alignId)
        {
            return alignId.IsNull ? null : alignId.Handle.ToString();
        }

        /// <summary>
        /// Station and offset of the point on the alignment (positive offset = right side). A point
        /// beyond the alignment's ends, or an unreadable alignment, gives NaN for both.
        /// </summary>
        public static void GetAlignmentStationAtPoint(ObjectId alignId, Point3d point, ref double station, ref double offset)
        {
            var stationOffset = new PipeNetworkToolsCore.Objects.Alignment(alignId).StationOffsetAtPoint(new PipeNetworkToolsCore.Objects.Point(point));
            station = stationOffset.Item1;
            offset = stationOffset.Item2;
        }

        /// <summary>
        /// The alignment handle stored in the entity's xdata under the app name as "ALIGN|handle";
        /// the last such entry wins. Null when there is none.
        /// </summary>
        public static string XDATAGetAssociatedAlignHandle(ObjectId objId, string appName)
        {
            string alignHandle = null;
            if (objId.IsNull)
            {
                return null;
            }
            using (Transaction tr = objId.Database.TransactionManager.StartOpenCloseTransaction())
            {
                var ent = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                using (ResultBuffer rb = ent?.GetXDataForApplication(appName))
                {
                    if (rb == null)
                    {
                        return null;
                    }
                    foreach (TypedValue value in rb)
                    {
                        string text = value.Value?.ToString() ?? "";
                        if (value.TypeCode == (short)DxfCode.ExtendedDataAsciiString && text.StartsWith("ALIGN|"))
                        {
                            alignHandle = text.Substring("ALIGN|".Length);
                        }
                    }
                }
            }
            return alignHandle;
        }
    }
}
