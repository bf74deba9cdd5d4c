// Host runner: stands in for the CAD host (which cannot run here) in starting a plug-in. It does the
// host's part and no more: opens a drawing, loads the plug-in, creates its IExtensionApplication and calls
// Initialize, builds the ribbon and raises RibbonEventManager.InitializeRibbon, runs the commands of a
// script, calls Terminate and saves the drawing.
//
//   mono AcadHost.exe <drawing.txt> <plugin.dll> <script.txt> [<out-drawing.txt>]
//
// drawing.txt: the stand-in's drawing text file (stubs/Autodesk/AutoCAD/DatabaseServices/DBObject.cs).
//
// Script syntax, one item a line:
//   ; comment             a line whose first non-blank character is ';' is skipped
//   COMMANDNAME           a line that starts in the first column runs the [CommandMethod] of that global
//                         name (case ignored); static methods are called directly, instance methods on one
//                         instance of their class, created at the first call and kept (as the host does)
//       answer            an indented line (space or tab) answers the next prompt of the command above it;
//                         the answer syntax is at the top of stubs/Autodesk/AutoCAD/EditorInput/Editor.cs
//                         (keyword, number, x,y[,z], h:<handle>[@x,y[,z]], h:1A h:1B ..., text, *Cancel*)
//   (blank line)          after a command: an empty answer, i.e. Enter (blank lines at the end of the
//                         script are ignored; separate commands with ';' lines, not blank ones)
// Answers a command leaves unused are dropped when it ends; a prompt with no answer left is cancelled.
// A command's exception is reported with its message and the script goes on, as the host does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Ribbon.Extensions;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static class Program
    {
        private sealed class ScriptCommand
        {
            public string Name;
            public int Line;
            public List<string> Answers = new List<string>();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 3 || args.Length > 4)
            {
                Console.WriteLine("usage: mono AcadHost.exe <drawing.txt> <plugin.dll> <script.txt> [<out-drawing.txt>]");
                return 2;
            }
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Document doc;
            List<ScriptCommand> script;
            try
            {
                doc = Application.DocumentManager.Open(args[0]);
                script = ReadScript(args[2]);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
            Console.WriteLine("Opened drawing " + doc.Name);

            string pluginPath = Path.GetFullPath(args[1]);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(pluginPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Assembly plugin;
            try
            {
                plugin = Assembly.LoadFrom(pluginPath);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("error: cannot load " + pluginPath + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Loaded " + plugin.GetName().Name);
            Type[] types = LoadableTypes(plugin);

            IExtensionApplication app = null;
            Type appType = plugin.GetCustomAttributes(typeof(ExtensionApplicationAttribute), false)
                                 .Cast<ExtensionApplicationAttribute>().Select(a => a.Type).FirstOrDefault()
                           ?? types.FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
            if (appType == null)
                Console.WriteLine("No IExtensionApplication in " + plugin.GetName().Name);
            else
                Run("Initialize " + appType.FullName, () =>
                {
                    app = (IExtensionApplication)Activator.CreateInstance(appType);
                    app.Initialize();
                });

            Run("InitializeRibbon", () => RibbonEventManager.RaiseInitializeRibbon(new RibbonControl()));

            Dictionary<string, Tuple<MethodInfo, CommandMethodAttribute>> commands = FindCommands(types);
            Dictionary<Type, object> instances = new Dictionary<Type, object>();
            foreach (ScriptCommand c in script)
            {
                Console.WriteLine();
                Console.WriteLine("Command: " + c.Name);
                if (!commands.TryGetValue(c.Name, out Tuple<MethodInfo, CommandMethodAttribute> cmd))
                {
                    Console.WriteLine("Unknown command \"" + c.Name + "\" (script line " + c.Line + ").");
                    continue;
                }
                RunCommand(cmd.Item1, cmd.Item2, c.Answers, instances);
            }

            Console.WriteLine();
            if (app != null)
                Run("Terminate", () => app.Terminate());
            if (args.Length == 4)
            {
                if (!Run("Save", () => doc.Database.SaveAs(args[3], DwgVersion.Current)))
                    return 1;
                Console.WriteLine("Saved drawing " + Path.GetFullPath(args[3]));
            }
            return 0;
        }

        private static List<ScriptCommand> ReadScript(string path)
        {
            List<ScriptCommand> script = new List<ScriptCommand>();
            string[] lines = File.ReadAllLines(path);
            int end = lines.Length;
            while (end > 0 && lines[end - 1].Trim().Length == 0)
                end--;
            for (int i = 0; i < end; i++)
            {
                string line = lines[i];
                if (line.TrimStart().StartsWith(";"))
                    continue;
                if (line.Length > 0 && !char.IsWhiteSpace(line[0]))
                    script.Add(new ScriptCommand { Name = line.Trim(), Line = i + 1 });
                else if (script.Count > 0)
                    script[script.Count - 1].Answers.Add(line.Trim());
                else if (line.Trim().Length > 0)
                    throw new FormatException(path + "(" + (i + 1) + "): an answer before the first command");
            }
            return script;
        }

        // The plug-in's types that load; types that cannot (e.g. WPF windows under Mono) are reported and left out.
        private static Type[] LoadableTypes(Assembly plugin)
        {
            try
            {
                return plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                Type[] loaded = e.Types.Where(t => t != null).ToArray();
                Console.WriteLine((e.Types.Length - loaded.Length) + " types of " + plugin.GetName().Name + " cannot load here (" +
                                  e.LoaderExceptions.FirstOrDefault()?.Message + ")");
                return loaded;
            }
        }

        private static Dictionary<string, Tuple<MethodInfo, CommandMethodAttribute>> FindCommands(Type[] types)
        {
            Dictionary<string, Tuple<MethodInfo, CommandMethodAttribute>> commands =
                new Dictionary<string, Tuple<MethodInfo, CommandMethodAttribute>>(StringComparer.OrdinalIgnoreCase);
            foreach (Type t in types)
            {
                MethodInfo[] methods;
                try
                {
                    methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("Commands of " + t.FullName + " cannot be read here: " + e.Message);
                    continue;
                }
                foreach (MethodInfo m in methods)
                {
                    object[] attributes;
                    try
                    {
                        attributes = m.GetCustomAttributes(typeof(CommandMethodAttribute), false);
                    }
                    catch (System.Exception)
                    {
                        continue; // a signature that names types Mono cannot load (WPF); a command takes none
                    }
                    foreach (CommandMethodAttribute a in attributes)
                        commands[a.GlobalName] = Tuple.Create(m, a);
                }
            }
            return commands;
        }

        private static void RunCommand(MethodInfo method, CommandMethodAttribute attribute, List<string> answers, Dictionary<Type, object> instances)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor.ScriptAnswers.Clear();
            foreach (string a in answers)
                Editor.ScriptAnswers.Enqueue(a);
            doc.RaiseCommandWillStart(attribute.GlobalName);
            // A command without the Session flag runs in the document context, with the document locked.
            bool session = (attribute.Flags & CommandFlags.Session) != 0;
            Application.DocumentManager.IsApplicationContext = session;
            DocumentLock docLock = session ? null : doc.LockDocument();
            try
            {
                Run("Command " + attribute.GlobalName, () =>
                {
                    object target = null;
                    if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                        instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                });
            }
            finally
            {
                docLock?.Dispose();
                Application.DocumentManager.IsApplicationContext = true;
                doc.RaiseCommandEnded(attribute.GlobalName);
                if (Editor.ScriptAnswers.Count > 0)
                {
                    Console.WriteLine("(" + Editor.ScriptAnswers.Count + " unused answers dropped)");
                    Editor.ScriptAnswers.Clear();
                }
            }
        }

        // Runs a step of the host; reports its exception (the inner one of a reflection call) and tells whether it succeeded.
        private static bool Run(string step, Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (System.Exception e)
            {
                Console.WriteLine();
                foreach (System.Exception x in Failures(e))
                    Console.WriteLine(step + " failed: " + x.GetType().FullName + ": " + x.Message + TopFrame(x));
                return false;
            }
        }

        private static IEnumerable<System.Exception> Failures(System.Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            if (e is AggregateException agg)
                return agg.InnerExceptions.SelectMany(Failures);
            return new[] { e };
        }

        private static string TopFrame(System.Exception e)
        {
            string frame = e.StackTrace?.Split('\n').Select(l => l.Trim())
                            .FirstOrDefault(l => l.Length > 0 && !l.Contains("(wrapper ") && !l.StartsWith("at System.Reflection."));
            int cut = frame?.IndexOf(" [0x", StringComparison.Ordinal) ?? -1;
            return frame == null ? "" : " (" + (cut > 0 ? frame.Substring(0, cut) : frame) + ")";
        }
    }
}
