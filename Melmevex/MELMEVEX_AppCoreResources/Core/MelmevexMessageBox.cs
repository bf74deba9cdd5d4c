/*
 * Shows a message with one of four images and a set of answer buttons, and returns the answer as
 * one of this file's result values. Without an interactive desktop the text goes to standard
 * output and an answer is picked without asking anyone. Otherwise the requested buttons are fitted
 * to the nearest WinForms button layout, and the WinForms result is mapped back, with closeResult
 * standing in for any result that was not offered.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>A message box with a chosen image and set of buttons (WinForms; standard output when there is no desktop).</summary>
    public static class MelmevexMessageBox
    {
        public enum MelmevexMessageBoxImages
        {
            None,
            Information,
            Warning_Caution,
            Error
        }

        public enum MelmevexMessageBoxResults
        {
            None,
            OK,
            Cancel,
            Yes,
            No
        }

        /// <param name="buttons">The buttons offered; Yes/No/Cancel and OK/Cancel combinations are shown as such, anything else as OK.</param>
        /// <param name="defaultResult">The button focused first; without a desktop it is the answer if it is offered.</param>
        /// <param name="closeResult">The answer when the box is closed without a button.</param>
        public static MelmevexMessageBoxResults Show(string title, string message, string resolution,
                                                     MelmevexMessageBoxImages image,
                                                     List<MelmevexMessageBoxResults> buttons,
                                                     MelmevexMessageBoxResults defaultResult,
                                                     MelmevexMessageBoxResults closeResult)
        {
            // A null list behaves as an empty one, so with no desktop the answer falls through to
            // closeResult.
            buttons = buttons ?? new List<MelmevexMessageBoxResults>();
            // When a resolution is given, it follows the message after a blank line.
            string text = string.IsNullOrEmpty(resolution) ? message : message + "\n\n" + resolution;
            if (!Desktop.IsInteractive)
            {
                Desktop.Write(title, text);
                // No one can answer here. With buttons {Yes, No} and default Cancel the answer is
                // Yes, the first offered button, and an empty list gives closeResult.
                if (buttons.Contains(defaultResult)) return defaultResult;
                return buttons.Count > 0 ? buttons[0] : closeResult;
            }

            // The layout depends on what is offered. All three of Yes, No and Cancel give
            // YesNoCancel; Yes with No gives YesNo; any other list holding Cancel gives OKCancel;
            // everything else, such as only No, gives a lone OK. The order array lists the results
            // by button position.
            bool yes = buttons.Contains(MelmevexMessageBoxResults.Yes), no = buttons.Contains(MelmevexMessageBoxResults.No);
            bool cancel = buttons.Contains(MelmevexMessageBoxResults.Cancel);
            MessageBoxButtons kind;
            MelmevexMessageBoxResults[] order;
            if (yes && no && cancel) { kind = MessageBoxButtons.YesNoCancel; order = new[] { MelmevexMessageBoxResults.Yes, MelmevexMessageBoxResults.No, MelmevexMessageBoxResults.Cancel }; }
            else if (yes && no) { kind = MessageBoxButtons.YesNo; order = new[] { MelmevexMessageBoxResults.Yes, MelmevexMessageBoxResults.No }; }
            else if (cancel) { kind = MessageBoxButtons.OKCancel; order = new[] { MelmevexMessageBoxResults.OK, MelmevexMessageBoxResults.Cancel }; }
            else { kind = MessageBoxButtons.OK; order = new[] { MelmevexMessageBoxResults.OK }; }

            // A default that is not in the order array gives -1 and so selects the first button.
            // For example, default No in YesNoCancel is index 1, which selects Button2.
            int index = System.Array.IndexOf(order, defaultResult);
            var defButton = index == 1 ? MessageBoxDefaultButton.Button2 : index == 2 ? MessageBoxDefaultButton.Button3 : MessageBoxDefaultButton.Button1;
            var icon = image == MelmevexMessageBoxImages.Warning_Caution ? MessageBoxIcon.Warning
                     : image == MelmevexMessageBoxImages.Error ? MessageBoxIcon.Error
                     : image == MelmevexMessageBoxImages.Information ? MessageBoxIcon.Information : MessageBoxIcon.None;

            switch (MessageBox.Show(text, title, kind, icon, defButton))
            {
                case DialogResult.OK: return MelmevexMessageBoxResults.OK;
                case DialogResult.Yes: return MelmevexMessageBoxResults.Yes;
                case DialogResult.No: return MelmevexMessageBoxResults.No;
                // Cancel counts as an answer only when it was offered; otherwise it is treated as
                // closing the box.
                case DialogResult.Cancel: return cancel ? MelmevexMessageBoxResults.Cancel : closeResult;
                default: return closeResult;
            }
        }
    }
}
