using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// A list of named items to pick from, shown by UC_ObjectListBox. The picked names are taken
    /// over only by Accept, so a cancelled dialog leaves SelectedEntityName empty.
    /// </summary>
    public class VmObjectList : VmBase
    {
        private string prompt = "";
        private string selectedEntityName = "";
        private int selectedIndex = -1;
        private Enum multipleSelection;

        public string Prompt { get => prompt; set => Set(ref prompt, value); }

        public ObservableCollection<ListItem> ListItems { get; } = new ObservableCollection<ListItem>();

        /// <summary>The list's selection mode (single, multiple or extended), as the list view knows it.</summary>
        public Enum MultipleSelection { get => multipleSelection; set => Set(ref multipleSelection, value); }

        /// <summary>Text of the first accepted item, or "" when none.</summary>
        public string SelectedEntityName { get => selectedEntityName; set => Set(ref selectedEntityName, value ?? ""); }

        /// <summary>Texts of every accepted item, in list order.</summary>
        public ObservableCollection<string> SelectedEntityNames { get; } = new ObservableCollection<string>();

        /// <summary>List index of the first accepted item, or -1 when none.</summary>
        public int SelectedIndex { get => selectedIndex; set => Set(ref selectedIndex, value); }

        public override bool Accept()
        {
            SelectedEntityNames.Clear();
            foreach (ListItem item in ListItems.Where(i => i.IsSelected))
            {
                SelectedEntityNames.Add(item.Text);
            }
            ListItem first = ListItems.FirstOrDefault(i => i.IsSelected);
            SelectedIndex = first == null ? -1 : ListItems.IndexOf(first);
            SelectedEntityName = first == null ? "" : first.Text;
            return base.Accept();
        }
    }
}
