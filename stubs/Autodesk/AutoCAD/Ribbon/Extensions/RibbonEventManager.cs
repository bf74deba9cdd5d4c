// Stand-in for a helper class the plug-ins expect beside the host's API (the CAD host cannot run here):
// RibbonEventManager raises InitializeRibbon once the host's ribbon exists. The host runner creates the
// ribbon and calls RaiseInitializeRibbon.
using System;
using System.Collections.Generic;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.Ribbon.Extensions
{
    public delegate void RibbonStateEventHandler(object sender, RibbonStateEventArgs e);

    public class RibbonStateEventArgs : EventArgs
    {
        public RibbonStateEventArgs(RibbonControl ribbonControl)
        {
            RibbonControl = ribbonControl;
        }

        public RibbonControl RibbonControl { get; }
    }

    public static class RibbonEventManager
    {
        public static event RibbonStateEventHandler InitializeRibbon;

        /// <summary>
        /// Host side: makes the ribbon the host's (ComponentManager.Ribbon) and calls every InitializeRibbon
        /// handler in turn; a handler that throws does not keep the next ones from running, and the
        /// failures are thrown together afterwards as an AggregateException.
        /// </summary>
        public static void RaiseInitializeRibbon(RibbonControl ribbon)
        {
            ComponentManager.Ribbon = ribbon;
            RibbonStateEventHandler handlers = InitializeRibbon;
            if (handlers == null)
                return;
            List<Exception> failures = new List<Exception>();
            RibbonStateEventArgs e = new RibbonStateEventArgs(ribbon);
            foreach (RibbonStateEventHandler h in handlers.GetInvocationList())
            {
                try
                {
                    h(null, e);
                }
                catch (Exception ex)
                {
                    failures.Add(ex);
                }
            }
            if (failures.Count > 0)
                throw new AggregateException("InitializeRibbon handlers failed", failures);
        }
    }
}
