/*
 * Declares an empty public class with only a parameterless constructor.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace PipeNetworkToolsCore
{
    public class _Blank
    {
        public _Blank()
        {
        }
    }
}
