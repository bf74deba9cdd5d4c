using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>Change notification for the view models and their rows.</summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base of the dialog view models: the window title, the menu switch and the accept step that
    /// Dlg_Container runs when OK is pressed.
    /// </summary>
    public abstract class VmBase : ObservableObject
    {
        private string title = "";
        private bool menuVisibility = true;
        private string validationMessage = "";

        public string Title { get => title; set => Set(ref title, value); }

        public bool MenuVisibility { get => menuVisibility; set => Set(ref menuVisibility, value); }

        /// <summary>Why the last Accept refused to close the dialog; empty when it did not.</summary>
        public string ValidationMessage { get => validationMessage; set => Set(ref validationMessage, value); }

        /// <summary>
        /// Commits the edits of the dialog. False keeps the dialog open (ValidationMessage says why).
        /// </summary>
        public virtual bool Accept()
        {
            ValidationMessage = "";
            return true;
        }
    }
}
