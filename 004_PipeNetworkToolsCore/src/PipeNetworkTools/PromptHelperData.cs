/*
 * Holds the options for one prompt call as public fields. A caller sets them before passing the
 * object on, and nothing here checks or links them.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using static PipeNetworkToolsCore.Classes.AutoCAD;

namespace PipeNetworkTools;

public class PromptHelperData
{
    /// <summary>
    /// Taken from Active.Document when the instance is constructed, so an object made before the
    /// user switches drawings keeps the earlier document.
    /// </summary>
    public Document doc = Active.Document;
    public Type SettingsType = null;
    public bool profPartBool = true;
    public string prmptStrg = null;
    public string PromptRemoveString = null;
    public bool settings = false;
    /// <summary>
    /// These have no initializer, so they start as false and, for displayElev, 0.0.
    /// </summary>
    public bool offerMode;
    public bool modeCont = true;
    public string selKWord = null;
    public string pipeend = null;
    public double defDbl = 0.0;
    public bool keyWordTrue = false;
    public bool allowNone = false;
    public bool allowProfileSelection = false;
    public double displayElev;
    public List<string> keyWords = new();
    public bool showNone = false;
    public bool yesNo = false;
    public Settings.Enums.SlopeMode slopemode;
    public bool allowNotSet = false;
    public Settings.Enums.AlignMode alignmode = Settings.Enums.AlignMode.A;
    public double defSlopeVal = 0;
    public bool ignoreSlopeMode = false;
    public Settings.SettingsCollection settingsCollection = null;
    public bool allowPressurePart = false;
    public bool escapeFromPrompt = false;
    public string[] ObjectTypes = null;
}
