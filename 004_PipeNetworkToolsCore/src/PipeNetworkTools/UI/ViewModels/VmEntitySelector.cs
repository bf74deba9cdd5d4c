/*
 * Builds the rows of a selector dialog. The title joins the app and command names, an optional
 * "none" row goes first with no image, and each given name is appended in order with the default
 * icon. InsertAt is the one path for adding rows and sizes each row's image to 20 by 20. NameList
 * wraps InsertAt so callers can insert plain names with the default image.
 */
using System.Collections.Generic;
using MELMEVEX_PipeNetworkResources.Localization;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Picks one or more drawing objects (networks, surfaces, alignments, ...) by name from a list.
    /// </summary>
    public class VmEntitySelector : VmObjectList
    {
        public VmEntitySelector(string appName, string prompt, List<string> names, string iconPath)
            : this(appName, "", prompt, names, false, iconPath)
        {
        }

        public VmEntitySelector(string appName, string commandName, string prompt, List<string> names, bool includeListNone, string iconPath)
        {
            // An empty command name gives the app name alone. For example, app "Tools" with
            // command "Label" gives "Tools - Label".
            Title = string.IsNullOrEmpty(commandName) ? appName : appName + " - " + commandName;
            Prompt = prompt;
            DefaultIconPath = iconPath ?? "";
            CommandIconPath = DefaultIconPath;
            if (includeListNone)
            {
                InsertAt(0, UIStrings.FilterListItemNone, "");
            }
            // A null list adds no rows. When the none row is present, the names start at index 1.
            foreach (string name in names ?? new List<string>())
            {
                InsertAt(ListItems.Count, name, DefaultIconPath);
            }
        }

        /// <summary>Image of the items added by name.</summary>
        public string DefaultIconPath { get; }

        public string WindowIconPath { get; set; } = "";

        public string CommandIconPath { get; set; } = "";

        /// <summary>The item texts, into which a name (with the default image) can be inserted.</summary>
        public NameList ItemNames => new NameList(this);

        public void InsertAt(int index, string text, string imagePath)
        {
            ListItems.Insert(index, new ListItem(text, "", imagePath) { ImageHeight = 20, ImageWidth = 20 });
        }

        public sealed class NameList
        {
            private readonly VmEntitySelector owner;

            internal NameList(VmEntitySelector owner)
            {
                this.owner = owner;
            }

            public void Insert(int index, string item) => owner.InsertAt(index, item, owner.DefaultIconPath);
        }
    }
}
