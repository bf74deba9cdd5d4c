/*
 * Loads a plug-in assembly from the host's own folder into a load context that is never unloaded,
 * then calls one public static method on it by reflection. Run checks its string arguments and
 * asks GetOrLoad for a PluginHandle cached per plug-in domain. It then resolves the type and
 * method on that assembly and invokes the method. The first call for a domain builds a
 * PersistentPluginContext, whose dependency resolver starts from the plug-in's main file, and
 * later calls reuse that handle.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Forms;

namespace TelleRex.Classes
{
    internal static class NetCoreAlcRunner
    {
        public static void Run(
            string pluginDomain,
            string assemblyName,
            string typeName,
            string method,
            object[] args)
        {
            // Null, empty or whitespace-only values all raise ArgumentNullException, so every name
            // must carry text.
            if (string.IsNullOrWhiteSpace(pluginDomain))
            {
                throw new ArgumentNullException(nameof(pluginDomain));
            }

            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            if (string.IsNullOrWhiteSpace(method))
            {
                throw new ArgumentNullException(nameof(method));
            }

            // The cache key is pluginDomain alone, so assemblyName only matters on the first call
            // for a domain; a later call with the same domain and another assemblyName still
            // reaches the first assembly.
            PluginHandle plugin = GetOrLoad(pluginDomain, assemblyName);

            Type type = plugin.Assembly.GetType(typeName, throwOnError: true, ignoreCase: false);

            // Only public static methods are found, and an overloaded name makes GetMethod throw
            // AmbiguousMatchException.
            MethodInfo mi = type.GetMethod(
                method,
                BindingFlags.Public | BindingFlags.Static);

            if (mi == null)
            {
                throw new MissingMethodException(type.FullName, method);
            }

            // Null args become an empty array, which only fits a parameterless method; exceptions
            // thrown by the target arrive wrapped in TargetInvocationException.
            mi.Invoke(null, args ?? Array.Empty<object>());
        }

        /// <summary>
        /// Keys compare ordinally ignoring case, so the domains "Tools" and "tools" share one
        /// context.
        /// </summary>
        private static readonly ConcurrentDictionary<string, PluginHandle> _plugins =
            new(StringComparer.OrdinalIgnoreCase);

        private static PluginHandle GetOrLoad(string pluginDomain, string assemblyName)
        {
            return _plugins.GetOrAdd(pluginDomain, _ =>
            {
                string hostDir = Path.GetDirectoryName(new Uri(typeof(NetCoreAlcRunner).Assembly.Location).LocalPath) ?? string.Empty;

                // Important: This is the PLUG-IN assembly you want to call.
                string pluginMainPath = Path.Combine(hostDir, assemblyName + ".dll");

                // For assemblyName "Foo" the file looked for is Foo.dll beside this host assembly.
                // A missing file throws out of GetOrAdd, nothing is cached, and the next call
                // tries again.
                if (!File.Exists(pluginMainPath))
                {
                    throw new FileNotFoundException("Plug-in not found: " + pluginMainPath, pluginMainPath);
                }

                // One persistent ALC for this pluginDomain; isCollectible:false keeps it loaded for process lifetime.
                PersistentPluginContext context = new PersistentPluginContext(pluginMainPath);

                // Load the plug-in assembly (not the host).
                Assembly asm = context.LoadFromAssemblyPath(pluginMainPath);

                return new PluginHandle(context, asm, pluginMainPath);
            });
             
        }

        private sealed class PluginHandle
        {
            public AssemblyLoadContext Context { get; }
            public Assembly Assembly { get; }
            public string MainPath { get; }

            public PluginHandle(AssemblyLoadContext context, Assembly assembly, string mainPath)
            {
                Context = context;
                Assembly = assembly;
                MainPath = mainPath;
            }
        }

        private sealed class PersistentPluginContext : AssemblyLoadContext
        {
            private readonly AssemblyDependencyResolver _resolver;

            public PersistentPluginContext(string pluginMainAssemblyPath)
                : base(isCollectible: false)
            {
                _resolver = new AssemblyDependencyResolver(pluginMainAssemblyPath);
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                string path = _resolver.ResolveAssemblyToPath(assemblyName);
                // A name that the plug-in's dependency data does not list returns null, so the
                // default context resolves it.
                if (path == null)
                {
                    // Let it fall back to default context (Shared Framework etc.)
                    return null;
                }

                // If an assembly with this name is already loaded in the process, return it.
                foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Matching uses the simple name only and ignores version, so a copy already
                    // loaded anywhere in the process wins over the plug-in's own.
                    if (string.Equals(loaded.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return loaded;
                    }
                }

                // Load dependency into THIS persistent ALC.
                return LoadFromAssemblyPath(path);
            }

            protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
            {
                string path = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
                // Returning zero leaves the native library to the runtime's default probing.
                if (path == null)
                {
                    return IntPtr.Zero;
                }

                return LoadUnmanagedDllFromPath(path);
            }
        }
    }
}
