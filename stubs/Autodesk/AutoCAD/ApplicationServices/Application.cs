// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): the application object (document
// manager, main window, modal WPF windows, help, system variables). Both Application classes of the host
// are given; ApplicationServices.Application forwards to ApplicationServices.Core.Application.
// ShowModalWindow carries a WPF Window as the host's does: WPF cannot run under Mono, so only code that
// shows a window reaches it.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        // System variables kept by the application; CLAYER and VIEWSIZE are read from the active document.
        private static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["CMDECHO"] = (short)1,
            ["DBMOD"] = (short)0
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static Autodesk.AutoCAD.Windows.HostWindow MainWindow { get; } = new Autodesk.AutoCAD.Windows.HostWindow();

        /// <summary>The host release this stand-in plays.</summary>
        public static Version Version { get; } = new Version(24, 3);

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow) => ShowModalWindow(owner, formToShow, true);

        // The main window has no handle here (owner is IntPtr.Zero), so the window is shown without an owner.
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow, bool persistSizeAndPosition) => formToShow.ShowDialog();

        /// <summary>The host opens its help viewer; here the request is written to standard output.</summary>
        public static void InvokeHelp(string helpFile, string helpTopic) =>
            Console.WriteLine("[help] " + helpFile + (string.IsNullOrEmpty(helpTopic) ? "" : " #" + helpTopic));

        public static object GetSystemVariable(string name)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "CLAYER":
                    return doc == null ? "0" : ((LayerTableRecord)doc.Database.Clayer.Target).Name;
                case "VIEWSIZE":
                    return doc == null ? 0.0 : doc.Editor.GetCurrentView().Height;
            }
            if (SystemVariables.TryGetValue(name, out object value))
                return value;
            throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, "eInvalidInput: unknown system variable " + name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            if (string.Equals(name, "CLAYER", StringComparison.OrdinalIgnoreCase) && doc != null)
            {
                ObjectId layer = ((LayerTable)doc.Database.LayerTableId.Target).Record((string)value);
                if (layer.IsNull)
                    throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, "eInvalidInput: no layer " + value);
                doc.Database.Clayer = layer;
                return;
            }
            if (!SystemVariables.ContainsKey(name))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, "eInvalidInput: unknown system variable " + name);
            SystemVariables[name] = value is int i ? (short)i : value;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static Autodesk.AutoCAD.Windows.HostWindow MainWindow => Core.Application.MainWindow;

        public static Version Version => Core.Application.Version;

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow) => Core.Application.ShowModalWindow(owner, formToShow);

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow, bool persistSizeAndPosition) =>
            Core.Application.ShowModalWindow(owner, formToShow, persistSizeAndPosition);

        public static void InvokeHelp(string helpFile, string helpTopic) => Core.Application.InvokeHelp(helpFile, helpTopic);

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
    }
}
