/*
 * Edits every section of a settings collection in a reflected table. VmSettings makes one
 * VmSettingsSection per non-null section, in OrderId order. Each section lists its public
 * read/write, non-indexed, non-XmlIgnore properties of editable type as VmSettingsValue rows, and
 * each row keeps its value as text. Accept works in two passes: it parses every row first,
 * stopping at the first failure and opening that tab. Only when all rows parse does it write them
 * into the sections, so a failed Accept writes nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using FlexLicense;
using Settings;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Edits the sections of a settings collection, one tab per section and one row per plain
    /// public value (text, number, yes/no, choice). Edits reach the sections only through Accept.
    /// </summary>
    public class VmSettings : VmBase
    {
        private int selectedIndex;

        public VmSettings(SettingsCollection settingsCollection, FlexAppData appData = null)
        {
            // Title comes from the given app data, then the global app data, then the product
            // name, then "".
            Title = (appData ?? MELMEVEX_PipeNetworkResources.Modules.Globals.AppData)?.AppName ?? settingsCollection?.Product ?? "";
            if (settingsCollection != null)
            {
                foreach (SettingsBase section in settingsCollection.CommandSettings.Where(s => s != null).OrderBy(s => s.OrderId))
                {
                    Sections.Add(new VmSettingsSection(section));
                }
            }
        }

        /// <summary>The product's About data, offered from the dialog's menu.</summary>
        public MELMEVEX_AppCoreResources.Core.AppCommon AppCommon { get; set; }

        public ObservableCollection<VmSettingsSection> Sections { get; } = new ObservableCollection<VmSettingsSection>();

        public int SelectedIndex { get => selectedIndex; set => Set(ref selectedIndex, value); }

        /// <summary>Makes the section of the given type the open tab (the first one when absent).</summary>
        public void SelectSection(Type settingsType)
        {
            // A type with no section, or a null type, falls back to the first tab.
            int i = Sections.ToList().FindIndex(s => s.SettingsType == settingsType);
            SelectedIndex = i < 0 ? 0 : i;
        }

        public override bool Accept()
        {
            foreach (VmSettingsSection section in Sections)
            {
                foreach (VmSettingsValue value in section.Values)
                {
                    if (!value.TryParse(out _))
                    {
                        // Opens the tab of the failing value. Example message: Pipe Runs: Max
                        // Slope = "abc"?
                        SelectedIndex = Sections.IndexOf(section);
                        ValidationMessage = section.Header + ": " + value.Name + " = \"" + value.Text + "\"?";
                        return false;
                    }
                }
            }
            // Reached only after every value has parsed.
            foreach (VmSettingsSection section in Sections)
            {
                section.Apply();
            }
            return base.Accept();
        }

        internal static string SplitWords(string name)
        {
            // Puts a space before a capital that follows a lower-case letter or digit, and before
            // the last capital of a run that starts a word: "PipeIDLabel" becomes "Pipe ID Label".
            return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }
    }

    /// <summary>One section (tab) of the settings dialog.</summary>
    public class VmSettingsSection
    {
        public VmSettingsSection(SettingsBase section)
        {
            SettingsType = section.GetType();
            // Example: type SettingsPipeRuns gives "PipeRuns", which becomes the header "Pipe
            // Runs". A type named just "Settings" gives an empty header.
            string name = SettingsType.Name.StartsWith("Settings") ? SettingsType.Name.Substring(8) : SettingsType.Name;
            Header = VmSettings.SplitWords(name);
            foreach (PropertyInfo p in SettingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only properties that can be both read and written back are listed; indexers and
                // XML-ignored ones are left out.
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<XmlIgnoreAttribute>() == null &&
                    VmSettingsValue.IsEditable(p.PropertyType))
                {
                    Values.Add(new VmSettingsValue(section, p));
                }
            }
        }

        public Type SettingsType { get; }

        public string Header { get; }

        public ObservableCollection<VmSettingsValue> Values { get; } = new ObservableCollection<VmSettingsValue>();

        internal void Apply()
        {
            foreach (VmSettingsValue value in Values)
            {
                value.Apply();
            }
        }
    }

    /// <summary>One edited value of a section. Text holds the edit; IsChecked stands for it for yes/no values.</summary>
    public class VmSettingsValue : ObservableObject
    {
        private readonly SettingsBase section;
        private readonly PropertyInfo property;
        private readonly Type valueType;
        private string text;

        public VmSettingsValue(SettingsBase section, PropertyInfo property)
        {
            this.section = section;
            this.property = property;
            // Nullable types are unwrapped, so int? is shown and parsed as int.
            valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            Name = VmSettings.SplitWords(property.Name);
            object v = property.GetValue(section);
            // Written in the current culture and parsed back in it, so 0.5 can show as "0,5" and
            // still round-trips.
            text = v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
            Choices = valueType.IsEnum ? Enum.GetNames(valueType) : new string[0];
        }

        public string Name { get; }

        public bool IsYesNo => valueType == typeof(bool);

        public bool IsChoice => valueType.IsEnum;

        public string[] Choices { get; }

        public string Text
        {
            get => text;
            set
            {
                // Set returns true only on a real change; IsChecked is then announced too, as it
                // is read from the text.
                if (Set(ref text, value))
                {
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public bool IsChecked
        {
            // True only when the text parses as a bool, with any letter case, and that bool is
            // true.
            get => bool.TryParse(text, out bool b) && b;
            // Stores "True" or "False", which TryParse and the getter both read back.
            set => Text = value.ToString();
        }

        internal static bool IsEditable(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            // Primitive types include bool, char and the numeric types.
            return t.IsEnum || t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        internal bool TryParse(out object value)
        {
            value = null;
            try
            {
                // Blank text is valid only for strings, which become "", and for nullable types,
                // which become null. For other types, blank text reaches the conversion below,
                // which fails.
                if (string.IsNullOrWhiteSpace(text) && (valueType == typeof(string) || valueType != property.PropertyType))
                {
                    value = valueType == typeof(string) ? "" : null;
                    return true;
                }
                // Enum names match in any letter case; other values convert in the current culture
                // from the trimmed text.
                value = valueType.IsEnum ? Enum.Parse(valueType, text.Trim(), true) : Convert.ChangeType(text.Trim(), valueType, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                // Any conversion error marks the value as invalid.
                return false;
            }
        }

        internal void Apply()
        {
            // Parses again rather than reusing the Accept pass; a value that does not parse is
            // skipped.
            if (TryParse(out object value))
            {
                property.SetValue(section, value);
            }
        }
    }
}
