/*
 * Declares EventMods, naming four event kinds: saved, added, removed, closed.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace PipeNetworkToolsCore.Objects
{

    public enum EventMods
    {
        Saved,
        Added,
        Removed,
        Closed
    }

}
