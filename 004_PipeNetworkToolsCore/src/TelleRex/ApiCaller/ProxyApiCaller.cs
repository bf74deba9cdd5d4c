using TelleRex.Classes;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Windows.Interop;

namespace TelleRex.ApiCaller
{
    public class ProxyApiCaller
    {
        // Runs the requested static method of a plug-in in its own load context.
        public static void Call(
            string pluginDomain,
            string assemblyName,
            string typeName,
            string method,
            object[] args)
        {
            // The plug-in stays loaded for the life of the process.
            NetCoreAlcRunner.Run(pluginDomain, assemblyName, typeName, method, args);
        }
    }
}
