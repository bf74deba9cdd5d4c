/*
 * Carries the options for one object-selection request as public fields with defaults, which the
 * caller fills in before use.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Settings;

namespace PipeNetworkTools;

public class SelectionHelperData
{
    /// <summary>
    /// Both start as null, so the caller must supply the document and its editor.
    /// </summary>
    public Document myDwg = null;
    public Editor myEd = null;
    public string kwordname = null;
    public string fwordname = null;
    public bool pipeOnly = false;
    public bool structureOnly = false;
    public bool pipeOrStructure = false;
    public bool inclSettings = false;
    public int settingsTab = 0;
    public bool inclNetworkKeyword;
    public bool singleNetworkSelection = false;
    public bool inclMultiple = false;
    public bool inclFilter;
    public Settings.Enums.SelectionMode selectionMode;
    public bool allNetworks = false;
    public ObjectIdCollection retProfObjIdColl = null;
    public bool inclAlignments = false;
    public SettingsCollection settingsCollection = null;
    public Type SettingsType = null;
    /// <summary>
    /// Starts as an empty string rather than null, unlike the other string fields here.
    /// </summary>
    public string addMessage = "";
}
