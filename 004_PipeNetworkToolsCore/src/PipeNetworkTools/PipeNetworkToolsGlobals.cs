using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace PipeNetworkTools
{
    /// <summary>
    /// Provides global state and utility methods for managing pipe network tools within an AutoCAD Civil 3D
    /// environment.
    /// </summary>
    /// <remarks>The PipeNetworkToolsGlobals class centralizes access to commonly used state related to
    /// pipe network operations, such as the currently selected pipe network, profile part collections, and mouse cursor
    /// position. It also exposes a mechanism to respond to point monitor events, enabling real-time tracking of cursor
    /// movement within the AutoCAD editor. All members are static, allowing access from anywhere within a Civil 3D
    /// plugin or command context. This class is intended for use by code that integrates with the Autodesk Civil 3D API
    /// and manages pipe network workflows.</remarks>
    public static class PipeNetworkToolsGlobals
    {
        /// <summary>
        /// Holds all profile part objects in one collection, for batch working.
        /// </summary>
        public static ObjectIdCollection profPartIdColl;
        /// <summary>
        /// Gets or sets the last set elevation adjustment value.
        /// </summary>
        public static double lastSetElevAdj = 0;  //stores the latest elevation adjustment made through pressureprofile XData
        /// <summary>
        /// Gets or sets the identifier of the currently selected pipe network.
        /// </summary>
        public static ObjectId selNetworkId = ObjectId.Null;
        /// <summary>
        /// Gets or sets the current position of the cursor in 3D space.
        /// </summary>
        public static Point3d m_cursorPos;
        /// <summary>
        /// Generic selection variable, used for handling alerts on struct/pipe vs pipe/toolbars usability
        /// </summary>
        public static SelectionSet acSSet = null;

        //Settings UI
        /// <summary>
        /// Retains index of last tab selected in Settings UI
        /// </summary>
        public static int SettingsLastTabUsedIndex = 0;

        /// <summary>
        /// Starts monitoring point input events in the specified editor.
        /// </summary>
        /// <remarks>Call this method to enable real-time tracking of pointer input within the editor. To
        /// stop monitoring, call  <see cref="StopPointMonitor(Editor)"/>. This method should be paired with a
        /// corresponding  stop call to ensure proper cleanup of event handlers.</remarks>
        /// <param name="ed">The editor instance on which to monitor point picking events. Cannot be null.</param>
        public static void StartPointMonitor(Editor ed)
        {
            // Calling this twice subscribes the handler twice, and each Stop call removes only one
            // subscription.
            ed.PointMonitor += ed_PointMonitor;
        }

        /// <summary>
        /// Stops monitoring point selection events in the specified editor.
        /// </summary>
        /// <remarks>Call this method to remove the point monitor event handler when point monitoring is
        /// no longer needed. This helps prevent resource leaks and unintended behavior when working with the
        /// editor.</remarks>
        /// <param name="ed">The editor instance on which to stop point monitoring. Cannot be null.</param>
        public static void StopPointMonitor(Editor ed)
        {
            // Removing a handler that is not subscribed is harmless; this does nothing in that
            // case.
            ed.PointMonitor -= ed_PointMonitor;
        }

        /// <summary>
        /// Handles point monitor events from the editor, updating the cursor position with the latest computed point.
        /// </summary>
        /// <param name="sender">The source of the event, typically the editor instance.</param>
        /// <param name="e">The event data containing information about the point monitor event, including the computed cursor position.
        /// </param>
        public static void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // ComputedPoint is in the current UCS when one is active, so m_cursorPos holds the
            // most recent point tracked before any pick; it keeps its last value after monitoring
            // stops.
            m_cursorPos = e.Context.ComputedPoint;
        }
    }
}
