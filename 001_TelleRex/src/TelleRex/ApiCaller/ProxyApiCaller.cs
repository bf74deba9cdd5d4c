using TelleRex.Classes;

namespace TelleRex.ApiCaller
{
    public class ProxyApiCaller
    {
        /// <summary>
        /// Fully qualified type name: "MyNamespace.MyPlugin"
        /// Call this from your AutoCAD CUI command
        /// </summary>
        public static void Call(string pluginDomain, string assemblyName, string typeName, string method, object[] args)
        {
            NetFxProxyRunner.Run(pluginDomain, assemblyName, typeName, method, args);
        }
    }
}
