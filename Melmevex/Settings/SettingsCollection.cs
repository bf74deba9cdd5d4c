using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Settings
{
    /// <summary>
    /// The settings of a product: one section per command, kept as XML in a file and in the
    /// drawing. Format:
    /// <code>
    /// &lt;SettingsCollection Version="1" Product="..."&gt;
    ///   &lt;SettingsGlobals&gt;&lt;Precision&gt;2&lt;/Precision&gt;...&lt;/SettingsGlobals&gt;
    ///   ...
    /// &lt;/SettingsCollection&gt;
    /// </code>
    /// A section element is named after its class and holds one element per public read/write
    /// property not marked XmlIgnore, with the value in invariant culture (enums by name, dates
    /// round-trip, an empty element for an unset nullable value). Unknown elements are skipped and a
    /// value missing from the XML keeps its default. Files without a Version attribute on the root
    /// are the old format.
    /// </summary>
    public class SettingsCollection
    {
        public const string RootElement = "SettingsCollection";
        public const string FormatVersion = "1";

        public SettingsCollection()
        {
            FileName = DefaultFileName;
        }

        public SettingsCollection(string fileName)
        {
            FileName = string.IsNullOrEmpty(fileName) ? DefaultFileName : fileName;
        }

        /// <summary>
        /// Settings.xml in the DefaultSettings folder beside the folder this library is loaded
        /// from (an assembly in C:\Tools\bin gives C:\Tools\DefaultSettings\Settings.xml).
        /// </summary>
        public static string DefaultFileName
        {
            get
            {
                string location = typeof(SettingsCollection).Assembly.Location;
                if (string.IsNullOrEmpty(location))
                {
                    location = AppDomain.CurrentDomain.BaseDirectory;
                }
                string dir = Path.GetDirectoryName(Path.GetDirectoryName(location)) ?? "";
                return Path.Combine(dir, "DefaultSettings", "Settings.xml");
            }
        }

        /// <summary>The file WriteSettingsFile writes.</summary>
        public string FileName { get; set; }

        /// <summary>The product (application name) the settings belong to.</summary>
        public string Product { get; set; } = "";

        public List<SettingsBase> CommandSettings { get; set; } = new List<SettingsBase>();

        /// <summary>The first section of exactly this type, or null when there is none.</summary>
        public SettingsBase GetSettingsByType(Type settingsType)
        {
            return CommandSettings.FirstOrDefault(s => s != null && s.GetType() == settingsType);
        }

        /// <summary>
        /// Puts each given section in place of the first section of its type, or adds it when the
        /// collection has none. Null entries are skipped.
        /// </summary>
        public void ReplaceSettings(params SettingsBase[] settings)
        {
            if (settings == null)
            {
                return;
            }

            foreach (SettingsBase section in settings)
            {
                if (section == null)
                {
                    continue;
                }

                int i = CommandSettings.FindIndex(s => s != null && s.GetType() == section.GetType());
                if (i < 0)
                {
                    CommandSettings.Add(section);
                }
                else
                {
                    CommandSettings[i] = section;
                }
            }
        }

        /// <summary>Replaces the sections with those of the settings XML.</summary>
        public void ReadSettings(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            ReadSettings(doc);
        }

        /// <summary>Replaces the sections with those of a settings file.</summary>
        public void ReadSettingsFile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            ReadSettings(doc);
        }

        /// <summary>Writes the collection to FileName (creating its folder); false when that fails.</summary>
        public bool WriteSettingsFile()
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllText(FileName, ToXml(true), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>The collection as settings XML; indented for files, on one line for the drawing.</summary>
        public string ToXml(bool indent)
        {
            XmlWriterSettings ws = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = !indent, Encoding = new UTF8Encoding(false) };
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter w = XmlWriter.Create(ms, ws))
                {
                    w.WriteStartElement(RootElement);
                    w.WriteAttributeString("Version", FormatVersion);
                    w.WriteAttributeString("Product", Product ?? "");
                    foreach (SettingsBase section in CommandSettings.Where(s => s != null))
                    {
                        w.WriteStartElement(section.GetType().Name);
                        foreach (PropertyInfo p in KeptProperties(section.GetType()))
                        {
                            w.WriteElementString(p.Name, ToText(p.GetValue(section)));
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private void ReadSettings(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(Product) && root.HasAttribute("Product"))
            {
                Product = root.GetAttribute("Product");
            }

            List<SettingsBase> sections = new List<SettingsBase>();
            foreach (XmlElement el in root.ChildNodes.OfType<XmlElement>())
            {
                // Looked up by name only: listing every type of this assembly would load its WPF
                // views, which cannot load where WPF is missing.
                Type type = typeof(SettingsBase).Assembly.GetType(typeof(SettingsBase).Namespace + "." + el.Name, false);
                if (type == null || type.IsAbstract || !type.IsSubclassOf(typeof(SettingsBase)))
                {
                    continue;
                }

                SettingsBase section = (SettingsBase)Activator.CreateInstance(type);
                foreach (PropertyInfo p in KeptProperties(type))
                {
                    XmlElement valueElement = el[p.Name];
                    if (valueElement != null && TryParse(valueElement.InnerText, p.PropertyType, out object value))
                    {
                        p.SetValue(section, value);
                    }
                }
                sections.Add(section);
            }
            CommandSettings = sections;
        }

        private static IEnumerable<PropertyInfo> KeptProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<XmlIgnoreAttribute>() == null)
                .OrderBy(p => p.MetadataToken);
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool b:
                    return XmlConvert.ToString(b);
                case double d:
                    return XmlConvert.ToString(d);
                case DateTime t:
                    return t.ToString("o", CultureInfo.InvariantCulture);
                case Enum e:
                    // Names that share a value are written as the first one declared.
                    FieldInfo first = e.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                        .OrderBy(f => f.MetadataToken).FirstOrDefault(f => f.GetValue(null).Equals(e));
                    return first?.Name ?? e.ToString();
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            Type t = Nullable.GetUnderlyingType(type);
            if (t != null && string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            t = t ?? type;
            try
            {
                if (t == typeof(string))
                {
                    value = text;
                }
                else if (t.IsEnum)
                {
                    value = Enum.Parse(t, text.Trim(), true);
                }
                else if (t == typeof(bool))
                {
                    value = XmlConvert.ToBoolean(text.Trim().ToLowerInvariant());
                }
                else if (t == typeof(double))
                {
                    value = XmlConvert.ToDouble(text.Trim());
                }
                else if (t == typeof(DateTime))
                {
                    value = DateTime.Parse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                else
                {
                    value = Convert.ChangeType(text.Trim(), t, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is InvalidCastException)
            {
                // A value that does not parse keeps the section's default.
                return false;
            }
        }
    }
}
