/*
 * Wraps an AutoCAD database object by its ObjectId and reads two kinds of stored data from it on
 * demand. Each property read opens the object in its own short transaction on the active database,
 * so nothing is cached between reads. The constructors settle ObjectId first and only then build
 * the XData wrapper from it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Xdata.Basic;
using System;
using System.Collections.Generic;
using PipeNetworkToolsCore.Classes;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Security.Policy;
using MELMEVEX_Logger;
using MELMEVEX_PipeNetworkResources.Modules;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

namespace PipeNetworkToolsCore.Objects
{
    public class DBObject : MelmevexEntity
    {
        public IDBDictionary ExtensionDictionary
        {
            get
            {
                MELMEVEX_Resources.Xdata.Basic.DBDictionary retVal = null;

                // The object is opened for read in a transaction that commits, and the wrapper is
                // built inside it while the object is open.
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    var obj = tr.GetObject(ObjectId, OpenMode.ForRead);

                    retVal = new MELMEVEX_Resources.Xdata.Basic.DBDictionary(obj.ExtensionDictionary);
                });

                return retVal;
            }
        }
        public List<KeyValuePair<string, object>> ResultBufferData
        {
            get
            {
                var retVal = new List<KeyValuePair<string, object>>();

                try
                {
                    AutoCAD.UsingTransactionAbort(AutoCAD.Active.Database, tr =>
                    {
                        // The hard cast throws if the object is not an Xrecord, and the exception
                        // lands in the empty catch below, so such an object yields an empty list.
                        var xRecord = (Xrecord)tr.GetObject(ObjectId, OpenMode.ForRead) as Xrecord;

                        var iterator = xRecord.GetEnumerator();

                        while (iterator.MoveNext())
                        {
                            // Each entry value is split on '='. "Depth=1.5" gives key "Depth" and
                            // the string value "1.5", and "a=b=c" keeps only "b". A value with no
                            // '=' throws at temp[1], and the catch then returns only the pairs
                            // read before it.
                            var temp = iterator.Current.Value.ToString().Split('=');
                            retVal.Add(new KeyValuePair<string, object>(temp[0], temp[1]));
                        }
                    });
                }
                catch (Exception)
                {
                }

                return retVal;
            }
            set { }
        }

        public DBObject(ObjectId dbObjId) : base(dbObjId)
        {
            ObjectId      = dbObjId;
            XData = new XData(ObjectId);
        }
        public DBObject(Autodesk.AutoCAD.DatabaseServices.DBObject dbObj) : base(dbObj.ObjectId)
        {
            ObjectId      = dbObj.ObjectId;
            XData = new XData(ObjectId);
        }
        /// <summary>
        /// The base receives the database argument as passed, and the fallback to the active
        /// database applies only to the handle lookup here. If the handle does not resolve, XData
        /// stays unset.
        /// </summary>
        public DBObject(Handle handle, Database database = null) : base(handle, database)
        {
            if (database == null) database = AutoCAD.Active.Database;

            ObjectId = IdOfHandle(database, handle);

            if(!ObjectId.IsNull) XData = new XData(ObjectId);
        }
        public DBObject()
        {
        }
    }
}
