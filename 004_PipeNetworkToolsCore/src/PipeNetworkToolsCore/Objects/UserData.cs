/*
 * Keeps a dictionary of removed crossing labels, keyed by ObjectId, in the active AutoCAD
 * document's UserData hashtable, so each open drawing has its own collection. Both accessors work
 * on whichever document is current at the time of the call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces.Labels;
using System.Collections;
using System.Collections.Generic;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PipeNetworkToolsCore.Objects
{
    public class UserData
    {
        /// <summary>
        /// The getter creates and stores an empty dictionary on first read, so callers get the
        /// stored instance and can change it in place without calling the setter.
        /// </summary>
        public Dictionary<ObjectId, IPipeCrossingLabel> RemovedCrossingLabels
        {
            get
            {
                Hashtable userData = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument.UserData;
                if ((userData[CrossingTablesRemovedLabelsKey] as Dictionary<ObjectId, IPipeCrossingLabel>) == null)
                {
                    userData.Add(CrossingTablesRemovedLabelsKey, new Dictionary<ObjectId, IPipeCrossingLabel>());
                }
                return (userData[CrossingTablesRemovedLabelsKey] as Dictionary<ObjectId, IPipeCrossingLabel>)!;
            }
            set
            {
                Hashtable userData = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.CurrentDocument.UserData;
                // A Hashtable returns null for a missing key, so Add is used only the first time;
                // after that the indexer replaces the stored dictionary.
                if (userData[CrossingTablesRemovedLabelsKey] == null)
                    userData.Add(CrossingTablesRemovedLabelsKey, value);
                else
                    userData[CrossingTablesRemovedLabelsKey] = value;
            }
        }
        /// <summary>
        /// Changing this key leaves dictionaries already stored under the old key unreachable in
        /// open documents.
        /// </summary>
        private string CrossingTablesRemovedLabelsKey = "MelmevexCrossingTablesRemovedLabels";
    }
}
