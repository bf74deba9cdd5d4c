/*
 * Sets up the network quantities label product at host start-up and loads its settings. The
 * constructor creates the logger and the application data, then points appData.AppPath at a
 * DefaultSettings folder beside the install. ReadSettings takes the settings string stored in the
 * drawing first, unless told to read the file. It falls back to the settings XML file: a current
 * file is read directly, an old attribute-less file is translated, and a missing file is replaced
 * by written defaults. Every path ends in VerifySettingsContent, which fills in any of the four
 * required settings types that are absent.
 */
using FlexLicense;
using MELMEVEX_AppCoreResources.Logging;
using MELMEVEX_PipeNetworkResources.Localization;
using Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

using Path = System.IO.Path;

namespace PipeNetworkTools
{
    public class PipeNetworkToolsApp
    {
        public Logger appLogger;
        /// <summary>
        /// Field initializers run before the constructor body, so featVer and installationPath are
        /// already set when BuildFlexAppData runs.
        /// </summary>
        public String featVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        // Application Data
        public FlexAppData appData;

        public string installationPath = AssemblyDirectory();
        /// <summary>
        /// Used only as the fallback file name that CreateNewSettingsCollection looks for beside
        /// the install folder when writing fails.
        /// </summary>
        public string settingsFileName = "Settings.xml";
        public string settingsStartupFileName = "StartupSettings.xml";

        public bool installErrorAppeared;
        private string appName;
        private string appFlexCode;
        public int jobNum;
        public string SlopeCatalogPath;
        public string LabelProfileViewPartsPath;
        /// <summary>
        ///     Setup in Pipe Network Tools for Autodesk Civil 3D, run on Autodesk Civil 3D start up
        /// </summary>
        public PipeNetworkToolsApp() 
        {
            // The order matters: BuildFlexAppData must create appData before DefaultSettings
            // overwrites its AppPath, and the log line then reports the overridden path.
            appName = Product.NetworkQuantitiesLabel;
            appFlexCode = Product.NetworkQuantitiesLabelFlexCode;
            appLogger = new Logger(appName);

            BuildFlexAppData();

            DefaultSettings();

            appLogger.Log(LogType.Information, "PipeNetworkToolsApp", $"Using this settings path: {appData.AppPath}");
        }

        /// <summary>
        ///     Builds appData object that will help with reading our settings path from registry
        /// </summary>
        private void BuildFlexAppData()
        {
            // The version passed on is the assembly version followed by " Hotfix 3".
            String verFix = featVer + " Hotfix 3";
            appData = new PipeNetworkFlexAppData(appName, appFlexCode, true, verFix);
            appLogger.Log(LogType.Information, "BuildFlexAppData", $"Registry settings path: {appData.AppPath}");
        }

        /// <summary>
        ///     Default settings for the PNPT. By default set to PNPT directory.
        /// </summary>
        private void DefaultSettings()
        {
            FlexAppProgram.allow = false;

            // If registry is not working, or failing for some followed back on the local directory.
            string defaultDirectory = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            // The two GetDirectoryName calls climb from the DLL file to the parent of its folder.
            // For example, a DLL in Tools\bin gives Tools, so settings are read from
            // Tools\DefaultSettings.
            defaultDirectory = Path.Combine(defaultDirectory, "DefaultSettings");
            appLogger.Log(LogType.Information, "DefaultSettings", $"User's settings path: {defaultDirectory}");
            // This assignment is unconditional, so the registry path that BuildFlexAppData logged
            // is always replaced. SlopeCatalogPath shares the same folder.
            appData.AppPath = defaultDirectory;
            SlopeCatalogPath = defaultDirectory;
        }

        /// <summary>
        ///     Read settings from the drawing or settings file
        /// </summary>
        public SettingsCollection ReadSettings(bool ReadSettingsFile = false, string filename = "")
        {
            SettingsCollection settingsCollection = new SettingsCollection();

            // With an empty filename, FileName keeps the value SettingsCollection gives it and no
            // combining with AppPath happens.
            if (!string.IsNullOrEmpty(filename))
            {
                settingsCollection.FileName = filename;
            }

            // A bare file name is rooted in appData.AppPath. An empty filename is skipped, so
            // GetDirectoryName is never reached with an empty value.
            if ((!string.IsNullOrEmpty(filename)) && (Path.GetDirectoryName(filename).Length == 0))
            {
                settingsCollection.FileName = Path.Combine(appData.AppPath, filename);
            }

            settingsCollection.Product = appData.AppName;

            appLogger.Log(LogType.Information, "ReadSettings", $"Full settings path: {settingsCollection.FileName}");

            try
            {
                // Settings stored in the drawing win over the file. Passing ReadSettingsFile =
                // true skips them and forces the file path below.
                string settingsString = GenSettingsFunctions.ReadSettingsFromDrawing(appData);

                if ((settingsString != null) && !ReadSettingsFile)
                {
                    settingsCollection.ReadSettings(settingsString);
                    return VerifySettingsContent(settingsCollection);
                }
                else
                {
                    string settingsDir = settingsCollection.FileName;
                    if (File.Exists(settingsDir))
                    {
                        using (StreamReader stream = new StreamReader(settingsDir, true))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(stream);

                            // ChildNodes here are the document's top-level nodes. The last one is
                            // taken as the root element, which skips a leading XML declaration.
                            // For example, a file with a declaration and a Settings element has
                            // two nodes and uses index 1.
                            if ((xmlDoc.ChildNodes.Count >= 1))
                            {
                                // A root with attributes counts as the current format. If it has
                                // no Version attribute, nothing is read and VerifySettingsContent
                                // later fills the collection with defaults.
                                if ((xmlDoc.ChildNodes[xmlDoc.ChildNodes.Count - 1].Attributes.Count >= 1))
                                {
                                    // Defend for "Version" attribute missing
                                    if (xmlDoc.ChildNodes[xmlDoc.ChildNodes.Count - 1].Attributes.GetNamedItem("Version") != null)
                                    {
                                        settingsCollection.ReadSettingsFile(settingsDir);
                                    }
                                }
                                else
                                {
                                    // Releases the reader's handle on the file before
                                    // TranslateOldSettings opens the same path again.
                                    stream.Close();
                                    settingsCollection = TranslateOldSettings(settingsDir);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing file gives a default collection that
                        // CreateNewSettingsCollection also tries to write, using the same
                        // bare-name rule for filename.
                        settingsCollection = CreateNewSettingsCollection(true, filename);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the collection built so far, with no settings read, still goes
                // through VerifySettingsContent, so the caller gets the four default settings.
                appLogger.Log(LogType.Error, "ReadSettings", $"Error reading settings: ", exc: ex);
                Console.WriteLine(ex.ToString());
            }

            return VerifySettingsContent(settingsCollection);
        }

        public SettingsCollection TranslateOldSettings(string filename)
        {
            // foundSettings is never changed from 1, so the sort and write below always run and no
            // values are copied from the old file.
            int foundSettings = 1;
            // CreateNewSettingsCollection supplies Globals, PNTStartup, General and
            // NetworkQuantityLbl in that order. The casts below rely on that order and throw
            // InvalidCastException if it changes.
            SettingsCollection settingsCollection = CreateNewSettingsCollection(false);

            // Globals
            _ = (SettingsGlobals)settingsCollection.CommandSettings[0];

            // PNCO
            _ = (SettingsPNTStartup)settingsCollection.CommandSettings[1];

            // General
            _ = (SettingsGeneral)settingsCollection.CommandSettings[2];

            // Should we start transversing the document
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filename);
            // If the root element is not named Settings, the indexer returns null and this line
            // throws. The exception reaches ReadSettings' catch block.
            _ = xmlDoc["Settings"].ChildNodes;
            if (foundSettings != 0)
            {
                // Sort settings by order
                settingsCollection.CommandSettings.Sort((x, y) => x.CompareTo(y));
                // The translated defaults are written to the collection's FileName as set by
                // CreateNewSettingsCollection(false).
                settingsCollection.WriteSettingsFile();
            }

            return settingsCollection;
        }

        /// <summary>
        ///     Create a new settings collection to output all current settings
        /// </summary>
        /// <returns></returns>
        public SettingsCollection CreateNewSettingsCollection(bool writeFile = false, string filename = null)
        {
            SettingsCollection settingsCollection = new SettingsCollection();

            if (!string.IsNullOrEmpty(filename))
            {
                settingsCollection.FileName = filename;
                // A bare file name such as "Settings.xml" becomes AppPath\Settings.xml. A name
                // that already contains a folder is kept as given.
                if ((Path.GetDirectoryName(filename).Length == 0))
                {
                    settingsCollection.FileName = Path.Combine(appData.AppPath, filename);
                }
            }

            settingsCollection.Product = appData.AppName;
            // Entries are added in a fixed order, and TranslateOldSettings reads them by index.
            settingsCollection.CommandSettings.Add(new SettingsGlobals());
            settingsCollection.CommandSettings.Add(new SettingsPNTStartup());
            settingsCollection.CommandSettings.Add(new SettingsGeneral());
            settingsCollection.CommandSettings.Add(new SettingsNetworkQuantityLbl());

            if (writeFile)
            {
                // If the defaults cannot be written, the collection is loaded instead from
                // Settings.xml in the parent of the assembly folder, when that file exists.
                if (!settingsCollection.WriteSettingsFile())
                {
                    string file = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).Parent.FullName, settingsFileName);
                    if (File.Exists(file))
                    {
                        using (StreamReader stream = new StreamReader(file, true))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(stream);

                            if (xmlDoc.ChildNodes.Count >= 1)
                            {
                                // Unlike ReadSettings, this only checks that the root has some
                                // attribute, not that a Version attribute is present.
                                if (xmlDoc.ChildNodes[xmlDoc.ChildNodes.Count - 1].Attributes.Count >= 1)
                                {
                                    settingsCollection.ReadSettingsFile(file);
                                }
                            }
                        }
                    }
                }
            }
            return settingsCollection;
        }

        /// <summary>
        ///     This function will verify that the settings content is consistent with the version
        /// </summary>
        /// <param name="settingsCollection">
        ///     Collection of settings that we would like to verify
        /// </param>
        /// <returns>Updated settings collection</returns>
        public SettingsCollection VerifySettingsContent(SettingsCollection settingsCollection)
        {
            // For each of the four required types, a default instance is added through its
            // parameterless constructor when none is present. Existing entries, including
            // duplicates, are kept. OrderBy is stable, so entries with equal OrderId stay in their
            // current order.
            var settingsType = new List<Type>() { typeof(SettingsGlobals), typeof(SettingsPNTStartup), typeof(SettingsGeneral), typeof(SettingsNetworkQuantityLbl) };
            foreach (var settingType in settingsType)
            {
                // If setting does not exist, add it to the collection
                if (settingsCollection.CommandSettings.Count(checkType => checkType.GetType() == settingType) == 0)
                {
                    settingsCollection.CommandSettings.Add((SettingsBase)Activator.CreateInstance(settingType));
                }
            }
            // Sort list by order id
            settingsCollection.CommandSettings = settingsCollection.CommandSettings.OrderBy(x => x.OrderId).ToList();

            return settingsCollection;
        }

        /// <summary>
        ///     Gets the directory folder of the executing assembly.
        /// </summary>
        /// <returns>Directory path in string</returns>
        public static String AssemblyDirectory()
        {
            // CodeBase is an escaped file URI, so the path is unescaped before its folder is
            // returned, which keeps folder names with spaces intact.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
