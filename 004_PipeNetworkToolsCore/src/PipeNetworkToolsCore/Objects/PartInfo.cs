/*
 * Holds an AutoCAD object's id, handle and name, plus a FlexAppData attached later through
 * SetAppData, which replaces any earlier value.
 */
using Autodesk.AutoCAD.DatabaseServices;
using FlexLicense;

namespace PipeNetworkToolsCore.Objects
{

    public class PartInfo
    {
        public ObjectId Id { get; set; }
        public Handle Handle { get; set; }
        public string Name { get; set; }
        public FlexAppData _appData;

        public PartInfo() { }


        public void SetAppData(FlexAppData appData)
        {
            this._appData = appData;
        }
    }

}
