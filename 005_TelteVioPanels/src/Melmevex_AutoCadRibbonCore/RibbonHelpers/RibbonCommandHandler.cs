/*
 * Command shared by ribbon buttons. It takes either the pressed button or a command name string,
 * then sends that name to the active document's command line, doing nothing without a name or a
 * document.
 */
using System;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace Melmevex_AutoCadRibbonCore.RibbonHelpers
{
    /// <summary>Runs the command named by the pressed item's CommandParameter in the active document.</summary>
    public class RibbonCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            string command = (parameter as RibbonButton)?.CommandParameter as string ?? parameter as string;
            var document = Application.DocumentManager.MdiActiveDocument;
            if (!string.IsNullOrEmpty(command) && document != null)
            {
                // The trailing space submits the command like Enter, and the command is echoed on
                // the command line.
                document.SendStringToExecute(command + " ", true, false, true);
            }
        }
    }
}
