using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELMEVEX_PipeNetworkResources.Localization;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Picks one or more drawing objects (networks, surfaces, alignments, ...) by name from a list.
    /// </summary>
    public class VmEntitySelector : VmObjectList
    {
        private string windowIconPath = "";
        private string commandIconPath = "";

        public VmEntitySelector(string appName, string prompt, List<string> names, string iconPath)
            : this(appName, "", prompt, names, false, iconPath)
        {
        }

        public VmEntitySelector(string appName, string commandName, string prompt, List<string> names, bool includeListNone, string iconPath)
        {
            Title = string.IsNullOrEmpty(commandName) ? appName : appName + " - " + commandName;
            Prompt = prompt;
            DefaultIconPath = iconPath ?? "";
            CommandIconPath = DefaultIconPath;
            if (includeListNone)
            {
                InsertAt(0, UIStrings.FilterListItemNone, "");
            }
            foreach (string name in names ?? new List<string>())
            {
                InsertAt(ListItems.Count, name, DefaultIconPath);
            }
        }

        /// <summary>Image of the items added by name.</summary>
        public string DefaultIconPath { get; }

        public string WindowIconPath { get => windowIconPath; set => Set(ref windowIconPath, value); }

        public string CommandIconPath { get => commandIconPath; set => Set(ref commandIconPath, value); }

        /// <summary>The item texts; inserting or removing a name here changes the list itself.</summary>
        public IList<string> ItemNames => new NameList(this);

        public void InsertAt(int index, string text, string imagePath)
        {
            ListItems.Insert(index, new ListItem(text, "", imagePath) { ImageHeight = 20, ImageWidth = 20 });
        }

        private sealed class NameList : IList<string>
        {
            private readonly VmEntitySelector owner;

            public NameList(VmEntitySelector owner)
            {
                this.owner = owner;
            }

            public string this[int index] { get => owner.ListItems[index].Text; set => owner.ListItems[index].Text = value; }
            public int Count => owner.ListItems.Count;
            public bool IsReadOnly => false;
            public void Add(string item) => owner.InsertAt(Count, item, owner.DefaultIconPath);
            public void Insert(int index, string item) => owner.InsertAt(index, item, owner.DefaultIconPath);
            public void Clear() => owner.ListItems.Clear();
            public bool Contains(string item) => IndexOf(item) >= 0;
            public void CopyTo(string[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);
            public int IndexOf(string item) => owner.ListItems.ToList().FindIndex(i => i.Text == item);
            public void RemoveAt(int index) => owner.ListItems.RemoveAt(index);

            public bool Remove(string item)
            {
                int i = IndexOf(item);
                if (i >= 0)
                {
                    RemoveAt(i);
                }
                return i >= 0;
            }

            public IEnumerator<string> GetEnumerator() => owner.ListItems.Select(i => i.Text).ToList().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
