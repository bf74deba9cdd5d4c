/*
 * Reads and writes extended data on the object named by the stored ObjectId, one registered
 * application name at a time. Each public call first makes sure that name exists in the active
 * database's RegAppTable, adding it if missing. It then works through a new RegAppData built from
 * the parent id and the name.
 */
using MELMEVEX_Logger;
using MELMEVEX_Resources;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using System.Collections.Generic;

namespace PipeNetworkToolsCore.Objects
{
    public class XData : IXData
    {
        private ObjectId _parentObjectId;

        public List<IRegAppData> AppData { get; set; }
        public XData(ObjectId parentObjectId)
        {
            _parentObjectId = parentObjectId;
            this.AppData = new List<IRegAppData>();
        }

        public IRegAppData GetAppData(string appId)
        {
            // Null comes back only when the name is still absent from the RegAppTable after the
            // attempt to add it.
            if (VerifyRegAppExists(appId)) { return new RegAppData(_parentObjectId, appId); }
            else return null;
        }

        public void AddAppData(string appId, List<object> data)
        {
            if (VerifyRegAppExists(appId)) { new RegAppData(_parentObjectId, appId).Values = data; }
        }

        public void RemoveAppData(string appId)
        {
            // Removal is done by setting Values to null on the RegAppData for this name.
            if (VerifyRegAppExists(appId)) { new RegAppData(_parentObjectId, appId).Values = null; }
        }

        //Creates the RegApp ID if it does not exist yet and returns True if the ID exists afterwards
        private bool VerifyRegAppExists(string appId)
        {
            bool retVal = false;
            // The transaction is committed so that a newly added record stays in the database. The
            // lambda returns nothing, so the result leaves through the captured retVal.
            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (Transaction tr) =>
            {
                RegAppTable rat = tr.GetObject(AutoCAD.Active.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                retVal = rat.Has(appId);
                if (!retVal)
                {
                    using (RegAppTableRecord rid = new RegAppTableRecord())
                    {
                        rid.Name = appId;
                        // The table was opened for read, so it must be upgraded before Add can
                        // change it.
                        rat.UpgradeOpen();
                        rat.Add(rid);
                        // Registering the new record with the transaction lets it be committed
                        // along with the transaction.
                        tr.AddNewlyCreatedDBObject(rid, true);
                    }
                    // Checks the table again so the result shows whether the add took effect.
                    retVal = rat.Has(appId);
                }
                return;
            });
            return retVal;
        }
    }
}
