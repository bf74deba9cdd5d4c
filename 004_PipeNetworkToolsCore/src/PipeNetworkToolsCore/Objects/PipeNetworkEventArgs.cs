using MELMEVEX_Resources.Interfaces;
using System;
using System.Linq;

namespace PipeNetworkToolsCore.Objects
{
    /// <summary>
    /// Args from pipenetwork events
    /// </summary>
    public class PipeNetworkEventArgs : EventArgs
    {
        /// <summary>
        /// The command that fired the event that created the objects
        /// </summary>
        public string Command { get; set; }
        /// <summary>
        /// The reason the event was called
        /// </summary>
        public EventMods Change { get; set; }
    }
}
