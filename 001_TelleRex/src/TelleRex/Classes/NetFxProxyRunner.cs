using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelleRex.Classes
{
    internal static class NetFxProxyRunner
    {
        /// <summary>
        /// Implementation of ApiCallProxy including Domain creation and removal following call.
        /// </summary>
        public static void Run(string pluginDomain, string assemblyName, string typeName, string method, object[] args)
        {
            // Get the directory where this library is located
            string baseDir = Path.GetDirectoryName(new Uri(typeof(NetFxProxyRunner).Assembly.CodeBase).LocalPath);

            // Set up the domain's base directory to match
            var setup = new AppDomainSetup
            {
                ApplicationBase = baseDir,
                ShadowCopyFiles = "true",
                ShadowCopyDirectories = baseDir
            };

            // Create domain with custom setup
            AppDomain domain = AppDomain.CreateDomain(pluginDomain ?? "PluginDomain", null, setup);
            try
            {
                // The proxy must derive from MarshalByRefObject so that Run executes inside the
                // new domain and not in the caller's.
                var proxy = (NetFxPluginProxy)
                    domain.CreateInstanceAndUnwrap(
                        typeof(NetFxPluginProxy).Assembly.FullName,
                        typeof(NetFxPluginProxy).FullName
                    );

                proxy.Run(assemblyName, typeName, method, args);
            }
            finally
            {
                // The domain is unloaded even when the call throws, which releases the plugin
                // assemblies loaded into it. Shadow copying leaves the files on disk free to be
                // replaced between calls.
                AppDomain.Unload(domain);
            }
        }
    }
   
    public sealed class NetFxPluginProxy : MarshalByRefObject
    {
        /// <summary>
        /// ApiCall from CUI file. This approach only resolves ImplementationLinkages between project Implementations.
        /// </summary>
        public void Run(string assemblyName, string typeName, string method, object[] args)
        {
            // Make sure the running domain resolves every referenced DLL from the plugin directory
            Assembly current = typeof(NetFxProxyRunner).Assembly;
            String libDir = Path.GetDirectoryName(new Uri(current.CodeBase).LocalPath);
            // A new handler is added on every Run. This is acceptable only because each domain is
            // created for one call and then unloaded.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string n = new AssemblyName(e.Name).Name;
                string p = Path.Combine(libDir, n + ".dll");
                if (File.Exists(p))
                {
                    // Reuses an assembly already loaded under the same simple name, so that a
                    // second copy is not loaded and its types do not end up as distinct,
                    // mismatched types.
                    return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == n)
                           ?? Assembly.LoadFrom(p);
                }
                return null;
            };

            var asm = Assembly.Load(assemblyName);
            var type = asm.GetType(typeName, throwOnError: true);
            // Only public static methods are found. If none match, mi is null and Invoke throws;
            // args must match the parameters.
            var mi = type.GetMethod(method, BindingFlags.Public | BindingFlags.Static);
            mi.Invoke(null, args);
        }
    }
}
