/*
 * Supplies the host application services for the pipe network tools: paths beside the running
 * assembly, label property and expression lists for the pipe crossing styles, expression import
 * from XML, the settings collection, and opening a drawing file as a Drawing. GetSettings keeps
 * settings in a cache. It fills the cache from the drawing first, then from the settings file,
 * then from fresh defaults. InvalidateSettingsCache clears the cache, and so does a GetSettings
 * call given a file flag or name. Collections from CreateNewSettingsCollection and
 * TranslateOldSettings pass through VerifySettingsContent, which adds missing command settings and
 * sorts them by OrderId before they are cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlexLicense;
using Settings;
using MELMEVEX_AppCoreResources.Core;
using CysaVia;
using TelleRex.Objects.Labels;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;

namespace PipeNetworkToolsCore.Objects;

public class Application : IApplication
{
    /// <summary>
    /// Last collection built by GetSettings; it is returned as it stands only while
    /// _settingsCacheIsValid is true.
    /// </summary>
    private Settings.SettingsCollection _cachedSettingsCollection;
    /// <summary>
    /// False until GetSettings has built a non-null collection; reset by InvalidateSettingsCache
    /// and by GetSettings when asked to reread a file or given a file name.
    /// </summary>
    private bool _settingsCacheIsValid;

    public AppCommon AppCommon { get; }
    public FlexAppData AppData { get; }

    public Application(AppCommon appCommon, FlexAppData appData)
    {
        AppCommon = appCommon;
        AppData = appData;
    }

    public string AssemblyDirectory
    {
        get
        {
            // CodeBase gives the assembly location as a file URI, and UriBuilder.Path still holds
            // URL escapes such as %20, so the path is unescaped before its directory name is
            // taken.
            UriBuilder uri = new(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
    }


    public string GetAppPath(string folderName, string appFileName)
    {
        // Goes two folders up from the assembly folder, then into Licensing; e.g. an assembly in
        // C:\A\B\C with folder X and file Y gives C:\A\Licensing\X\Y.
        return Path.Combine(Directory.GetParent(Directory.GetParent(AssemblyDirectory).FullName).FullName, "Licensing", folderName, appFileName);
    }

    /// <summary>
    /// The crossing label and crossing table keys share one property list; any other key gets a new
    /// empty list.
    /// </summary>
    public List<IProperty> GetPropertiesForLabel(string styleKey)
    {
        if (styleKey == "Melmevex_PipeCrossingLabelStyles")
        {
            return LabelStylePropertyLists.PipeCrossingLabelProperties;
        }

        if (styleKey == "Melmevex_PipeCrossingTableStyles")
        {
            return LabelStylePropertyLists.PipeCrossingLabelProperties;
        }

        return [];
    }

    /// <summary>
    /// Only the crossing label expression key reads expressions from the drawing, copying them into
    /// a new list; any other key returns an empty list.
    /// </summary>
    public List<IExpression> GetExpressionsForLabel(string key)
    {
        var retVal = new List<IExpression>();
        if (key == "Melmevex_PipeCrossingLabelExpressions")
        {
            foreach (IExpression e in CysaVia.CysaVia.ExpressionsCollection.ReadFromDrawing(key))
            {
                retVal.Add(e);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Expects the reader to be positioned on an element; only an Expression element is consumed,
    /// with XNode.ReadFrom moving the reader past it, and any other element is left unread.
    /// </summary>
    public void ImportExpressionsFromXml(System.Xml.XmlReader reader, string styleKey)
    {
        if (reader.Name == "Expression")
        {
            if (System.Xml.Linq.XNode.ReadFrom(reader) is System.Xml.Linq.XElement el)
            {
                TelleRex.Objects.Labels.Expression newExpression = new()
                {
                    Name = el.Attribute("Name")?.Value ?? "",
                };
                // An expression whose Name attribute is missing or empty is skipped.
                if (newExpression.Name != "")
                {
                    newExpression.Description = el.Attribute("Description")?.Value ?? "";
                    // A missing FormatResultAs becomes 0; a non-numeric value makes int.Parse
                    // throw a FormatException.
                    newExpression.FormatResultAs = int.Parse(el.Attribute("FormatResultAs")?.Value ?? "0");
                    newExpression.ExpressionString = el.Value;
                    List<ICollectible> exp = CysaVia.CysaVia.ExpressionsCollection.ReadFromDrawing(styleKey);
                    // Adds the expression only when no stored expression has the same name; after
                    // one pass the local list holds the name, so the loop runs at most once and an
                    // existing name is never overwritten.
                    while (!exp.Any(x => x.Name == newExpression.Name))
                    {
                        exp.Add(newExpression);
                        CysaVia.CysaVia.ExpressionsCollection.Add(newExpression);
                    }
                }
            }
        }
    }

    public void InvalidateSettingsCache()
    {
        _settingsCacheIsValid = false;
    }

    public string SettingsFileName { get; set; }

    public ILogger Logger { get; }

    public object GetSettings(bool ReadSettingsFile = false, string filename = "")
    {
        // Asking to reread the file, or naming a file, drops the cache so the collection is
        // rebuilt below.
        if (ReadSettingsFile || !string.IsNullOrWhiteSpace(filename))
        {
            _settingsCacheIsValid = false;
        }

        if (!_settingsCacheIsValid)
        {
            _cachedSettingsCollection = new Settings.SettingsCollection();

            // A non-empty filename is taken as given; a bare name is joined to the app folder, as
            // in CreateNewSettingsCollection.
            if (!string.IsNullOrEmpty(filename))
            {
                _cachedSettingsCollection.FileName = filename;
            }
            if (!string.IsNullOrEmpty(filename) && Path.GetDirectoryName(filename).Length == 0)
            {
                _cachedSettingsCollection.FileName = Path.Combine(AppData.AppPath, filename);
            }

            _cachedSettingsCollection.Product = AppData.AppName;
            try
            {
                // Settings stored in the drawing take priority and are used unless the caller
                // forced a file read.
                string temp = Settings.GenSettingsFunctions.ReadSettingsFromDrawing(AppData);
                if (temp != null && !ReadSettingsFile)
                {
                    _cachedSettingsCollection.ReadSettings(temp);
                    _settingsCacheIsValid = true;
                    // VerifySettingsContent changes the collection passed to it, so the object
                    // returned here is the cached one.
                    return VerifySettingsContent(_cachedSettingsCollection);
                }

                string settingsFileName = _cachedSettingsCollection.FileName;
                if (File.Exists(settingsFileName))
                {
                    using StreamReader sr = new(settingsFileName, true);
                    System.Xml.XmlDocument sd = new();
                    sd.Load(sr);
                    if (sd.ChildNodes.Count >= 1)
                    {
                        // Only the last top-level node is checked. With a Version attribute, it is
                        // read as a current file. With attributes but no Version, the fresh empty
                        // collection is kept and later filled with defaults by verification. With
                        // no attributes at all, it is treated as the old format.
                        if (sd.ChildNodes[^1].Attributes.Count >= 1)
                        {
                            if (sd.ChildNodes[^1].Attributes.GetNamedItem("Version") != null)
                            {
                                _cachedSettingsCollection.ReadSettingsFile(settingsFileName);
                            }
                        }
                        else
                        {
                            // The reader is closed first, so this stream no longer holds the file
                            // when TranslateOldSettings loads it by name.
                            sr.Close();
                            _cachedSettingsCollection = TranslateOldSettings(settingsFileName);
                        }
                    }
                }
                else
                {
                    // With no file at the path, defaults are built and written out, using the same
                    // handling of a bare file name.
                    _cachedSettingsCollection = CreateNewSettingsCollection(true, filename);
                }
            }
            catch (Exception e)
            {
                // Any read error is only written to the console; whatever collection exists at
                // that point still goes through verification below.
                Console.WriteLine(e.ToString());
            }

            _cachedSettingsCollection = VerifySettingsContent(_cachedSettingsCollection);
            // The cache counts as valid only when a collection exists.
            _settingsCacheIsValid = _cachedSettingsCollection != null;
        }

        return _cachedSettingsCollection;
    }

    /// <summary>
    /// Starts from the default collection and loads the old file, whose root must be a Settings
    /// element. It then sorts the collection with CompareTo and saves it through WriteSettingsFile.
    /// </summary>
    public Settings.SettingsCollection TranslateOldSettings(string filename)
    {
        int iExist = 1;
        Settings.SettingsCollection sc = CreateNewSettingsCollection();
        // These casts rely on the add order in CreateNewSettingsCollection; a different type at
        // one of these indexes gives null.
        var gl = sc.CommandSettings[0] as Settings.SettingsGlobals;
        var srtcl = sc.CommandSettings[1] as Settings.SettingsPNTStartup;
        var gen = sc.CommandSettings[2] as Settings.SettingsGeneral;

        System.Xml.XmlDocument doc = new();
        doc.Load(filename);
        var nl = doc["Settings"].ChildNodes;

        // iExist is set to 1 above, so this block always runs.
        if (iExist != 0)
        {
            // at this point we have to re-sort the collection
            sc.CommandSettings.Sort((x, y) => x.CompareTo(y));
            sc.WriteSettingsFile();
        }

        return sc;
    }

    /// <summary>
    /// Builds a collection with one default instance of each command settings type; several types
    /// are added a second time at the end, so the list can hold two entries of the same type.
    /// </summary>
    public Settings.SettingsCollection CreateNewSettingsCollection(bool writeFile = false, string filename = "")
    {
        Settings.SettingsCollection collection = new();
        if (!string.IsNullOrWhiteSpace(filename))
        {
            collection.FileName = filename;
            // A bare name with no folder part is placed in the app folder; e.g. "a.xml" becomes
            // AppPath\a.xml, while "D:\s\a.xml" is kept as given.
            if (Path.GetDirectoryName(filename).Length == 0)
            {
                collection.FileName = Path.Combine(AppData.AppPath, filename);
            }
        }

        collection.Product = AppData.AppName;
        // The first three adds fix the indexes that TranslateOldSettings reads.
        collection.CommandSettings.Add(new Settings.SettingsGlobals());
        collection.CommandSettings.Add(new Settings.SettingsPNTStartup());
        collection.CommandSettings.Add(new Settings.SettingsGeneral());
        collection.CommandSettings.Add(new Settings.SettingsAlignmentSelectionPrompts());
        collection.CommandSettings.Add(new Settings.SettingsPartSelectionHelper());
        collection.CommandSettings.Add(new Settings.SettingsNetworkQuantityLbl());
        collection.CommandSettings.Add(new Settings.SettingsFeatureLineFromPipes());
        collection.CommandSettings.Add(new Settings.SettingsCreateProfileOfPipes());
        collection.CommandSettings.Add(new Settings.SettingsSwapMultipleNetworkParts());
        collection.CommandSettings.Add(new Settings.SettingsMatchNetworkParts());
        collection.CommandSettings.Add(new Settings.SettingsSplitPipeWithStructure());
        collection.CommandSettings.Add(new Settings.SettingsRenameParts());
        collection.CommandSettings.Add(new Settings.SettingsModifyPartDescriptions());
        collection.CommandSettings.Add(new Settings.SettingsModifyPartReference());
        collection.CommandSettings.Add(new Settings.SettingsModifyPartStylesRulesMats());
        collection.CommandSettings.Add(new Settings.SettingsSwitchPipeStartEndCoords());
        collection.CommandSettings.Add(new Settings.SettingsModifyPipeHydraulicProperties());
        collection.CommandSettings.Add(new Settings.SettingsSetRimElevations());
        collection.CommandSettings.Add(new Settings.SettingsSetPipeDepthFromRim());
        collection.CommandSettings.Add(new Settings.SettingsAdjustConnectedPipesElev());
        collection.CommandSettings.Add(new Settings.SettingsSetSumpDepths());
        collection.CommandSettings.Add(new Settings.SettingsPipeSlopeSingleMultiple());
        collection.CommandSettings.Add(new Settings.SettingsAssignStructureDropValues());
        collection.CommandSettings.Add(new Settings.SettingsAssignStructureSkips());
        collection.CommandSettings.Add(new Settings.SettingsAssignPipeSlopeValues());
        collection.CommandSettings.Add(new Settings.SettingsAdjustPipeElevationsToSurface());
        collection.CommandSettings.Add(new Settings.SettingsRaiseLowerPipes());
        collection.CommandSettings.Add(new Settings.SettingsDaylightPipeToSurface());
        // ServicesTable
        collection.CommandSettings.Add(new Settings.SettingsServiceConnections());
        collection.CommandSettings.Add(new Settings.SettingsServicesTable());
        // labelAll Crossings
        collection.CommandSettings.Add(new Settings.SettingsCrossingPipeLabel());
        collection.CommandSettings.Add(new Settings.SettingsCrossingPipeTable());
        collection.CommandSettings.Add(new Settings.SettingsPipeLabel());
        collection.CommandSettings.Add(new Settings.SettingsLabelProfileViewParts());
        collection.CommandSettings.Add(new Settings.SettingsDrawPartsInPView());
        collection.CommandSettings.Add(new Settings.SettingsMergeNetworks());
        collection.CommandSettings.Add(new Settings.SettingsSplitMergeParts());
        collection.CommandSettings.Add(new Settings.SettingsExcavationSurfaceFromPipes());
        collection.CommandSettings.Add(new Settings.SettingsFindReplaceNameDesc());

        collection.CommandSettings.Add(new Settings.SettingsAssignPipeSlopeValues());
        collection.CommandSettings.Add(new Settings.SettingsAssignStructureDropValues());
        collection.CommandSettings.Add(new Settings.SettingsAssignStructureSkips());
        collection.CommandSettings.Add(new Settings.SettingsPipeSlopeSingleMultiple());
        collection.CommandSettings.Add(new Settings.SettingsNetworkQuantityLbl());

        // If writing is requested and fails, the file named SettingsFileName one folder above the
        // assembly folder is read instead, when it exists and its last top-level node has
        // attributes; otherwise the defaults are returned as built.
        if (writeFile && !collection.WriteSettingsFile())
        {
            // Uses Assembly.Location and goes up one level, unlike GetAppPath, which uses CodeBase
            // and goes up two.
            string fileNameOut = Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).Parent.FullName, SettingsFileName);

            if (File.Exists(fileNameOut))
            {
                using StreamReader sr = new(fileNameOut, true);
                System.Xml.XmlDocument sd = new();
                sd.Load(sr);
                if (sd.ChildNodes.Count >= 1 && sd.ChildNodes[^1].Attributes.Count >= 1)
                {
                    collection.ReadSettingsFile(fileNameOut);
                }
            }
        }

        return collection;
    }

    /// <summary>
    /// For each listed type with no entry yet, adds one new instance through its public
    /// parameterless constructor; a type listed twice is still added at most once, and entries
    /// already present, duplicates included, are left alone.
    /// </summary>
    public Settings.SettingsCollection VerifySettingsContent(Settings.SettingsCollection settingsCollection)
    {
        // verify all the necessary settings are available
        List<Type> settingsToVerify =
        [
            typeof(Settings.SettingsGlobals),
            typeof(Settings.SettingsPNTStartup),
            typeof(Settings.SettingsGeneral),
            typeof(Settings.SettingsAlignmentSelectionPrompts),
            typeof(Settings.SettingsPartSelectionHelper),
            typeof(Settings.SettingsNetworkQuantityLbl),
            typeof(Settings.SettingsFeatureLineFromPipes),
            typeof(Settings.SettingsCreateProfileOfPipes),
            typeof(Settings.SettingsSwapMultipleNetworkParts),
            typeof(Settings.SettingsMatchNetworkParts),
            typeof(Settings.SettingsSplitPipeWithStructure),
            typeof(Settings.SettingsRenameParts),
            typeof(Settings.SettingsModifyPartDescriptions),
            typeof(Settings.SettingsModifyPartReference),
            typeof(Settings.SettingsModifyPartStylesRulesMats),
            typeof(Settings.SettingsSwitchPipeStartEndCoords),
            typeof(Settings.SettingsModifyPipeHydraulicProperties),
            typeof(Settings.SettingsSetRimElevations),
            typeof(Settings.SettingsSetPipeDepthFromRim),
            typeof(Settings.SettingsAdjustConnectedPipesElev),
            typeof(Settings.SettingsSetSumpDepths),
            typeof(Settings.SettingsPipeSlopeSingleMultiple),
            typeof(Settings.SettingsAssignStructureDropValues),
            typeof(Settings.SettingsAssignStructureSkips),
            typeof(Settings.SettingsAssignPipeSlopeValues),
            typeof(Settings.SettingsAdjustPipeElevationsToSurface),
            typeof(Settings.SettingsRaiseLowerPipes),
            typeof(Settings.SettingsDaylightPipeToSurface),
            typeof(Settings.SettingsServiceConnections),
            typeof(Settings.SettingsServicesTable),
            typeof(Settings.SettingsCrossingPipeLabel),
            typeof(Settings.SettingsCrossingPipeTable),
            typeof(Settings.SettingsPipeLabel),
            typeof(Settings.SettingsLabelProfileViewParts),
            typeof(Settings.SettingsDrawPartsInPView),
            typeof(Settings.SettingsMergeNetworks),
            typeof(Settings.SettingsSplitMergeParts),
            typeof(Settings.SettingsExcavationSurfaceFromPipes),
            typeof(Settings.SettingsFindReplaceNameDesc),
            typeof(Settings.SettingsAssignPipeSlopeValues),
            typeof(Settings.SettingsAssignStructureDropValues),
            typeof(Settings.SettingsAssignStructureSkips),
            typeof(Settings.SettingsPipeSlopeSingleMultiple),
            typeof(Settings.SettingsNetworkQuantityLbl)
        ];

        foreach (var x in settingsToVerify)
        {
            if (settingsCollection.CommandSettings.Count(checkType => checkType.GetType() == x) == 0)
            {
                settingsCollection.CommandSettings.Add((Settings.SettingsBase)Activator.CreateInstance(x));
            }
        }

        // always sort it by order Id
        settingsCollection.CommandSettings = settingsCollection.CommandSettings.OrderBy(x => x.OrderId).ToList();

        // OrderBy is stable, so entries with equal OrderId keep their relative order; the sorted
        // list replaces the one on the same collection object that is returned.
        return settingsCollection;
    }

    /// <summary>
    /// Reads a DWG file into a new Database built without a default drawing, then wraps it in a
    /// Drawing.
    /// </summary>
    public IDrawing OpenDrawing(string path)
    {
        IDrawing drawing = null;

        using Autodesk.AutoCAD.DatabaseServices.Database db = new(false, false);

        // FileShare.Read lets other processes read the file while it is open; code page conversion
        // is allowed and the password is empty.
        db.ReadDwgFile(path, FileShare.Read, true, "");

        drawing = new Drawing(db);

        return drawing;
    }
}
