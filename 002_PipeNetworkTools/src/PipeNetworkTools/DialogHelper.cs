/*
 * Opens the add-in's modal dialogs over the host application's main window. Each method builds a
 * view model and wraps it with a matching user control in a Dlg_Container. It then shows the
 * dialog modally and returns the window's DialogResult once the user closes it.
 */
using MELMEVEX_AppCoreResources.UI;
using Settings;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_Resources.Interfaces;
using Autodesk.AutoCAD.ApplicationServices.Core;
using FlexLicense;
using PipeNetworkTools.Objects;
using PipeNetworkTools.UI.ViewModels;
using PipeNetworkTools.UI.Views;

namespace PipeNetworkTools.Objects
{
    public static class DialogHelper
    {
        // Show the settings Dialog
        public static bool? ShowSettings(SettingsCollection settingsCollection, System.Type settingsType = null, FlexAppData appData = null)
        {
            var vm = new VmSettings(settingsCollection, appData);
            // The AppCommon given to the settings view model is built from Globals.AppData, not
            // from the appData argument, which goes only to VmSettings.
            var appCommon = new AppCommon(Globals.AppData);
            vm.AppCommon = appCommon;
            vm.AppCommon.software = appCommon.software;

            var dlg = new Dlg_Container(new UcSettingsTabControl(vm, settingsType), vm);
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
            return dlg.DialogResult;
        }
        public static bool? ShowErrorLog(ILog log)
        {
            var vm = new VmErrorList(log);

            var dlg = new Dlg_Container(new UC_ObjectListBox(vm), vm);
            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
            return dlg.DialogResult;
        }
    }
}
