/*
 * Static helpers that run AutoCAD command-line prompts for Civil 3D pipe network commands. They
 * cover single-entity picks limited to pipes, structures, profile view parts, surfaces, alignments
 * or profile views, multi-object selection, and numeric, string, boolean, point and slope input.
 * Most methods build prompt options, call the document editor, and turn the prompt status into an
 * ObjectId, a value or a sentinel number. Many report keywords, escape and mode changes back to
 * the caller through PromptHelperData fields. Several loop to prompt again after a Settings
 * keyword opens the settings dialog, or fall back to a list dialog of drawing entities on Enter or
 * the Dialog keyword. Two static fields carry state between calls: selectedKeyword, set by a
 * selection keyword handler that throws to end GetSelection, and m_cursorPos, set by the point
 * monitor that PromptForElevation starts and stops around a pipe pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using MELMEVEX_AppCoreResources.Core;
using PipeNetworkTools.Graphics;
using MELMEVEX_AppCoreResources.UI;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_PipeNetworkResources.Modules;
using PipeNetworkTools.UI.ViewModels;
using PipeNetworkTools.UI.Views;
using static PipeNetworkToolsCore.Classes.AutoCAD;
using FlexLicense;
using System.Windows;
using System.Windows.Controls;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkTools {

    /// <summary>
    /// Every member is static, so the only state is the two static fields at the end of the class,
    /// shared by every caller in the process.
    /// </summary>
    public class GenSelectionPrompts {
        #region Public methods

        /// <summary>
        /// Returns true when searchString matches any keyword's global, local or display name,
        /// ignoring case; PromptForSlope uses it to test whether a keyword is present before
        /// choosing the default.
        /// </summary>
        public static bool CheckKeyWordListForValue(KeywordCollection keywordCollection, string searchString) {
            // A null or empty search string never matches, so the method goes straight to false
            // without touching the collection.
            if (searchString != null && searchString != "") {
                foreach (Keyword kw in keywordCollection) {
                    // Case is folded on both sides, so for example "ignore" matches a keyword
                    // whose global name is "Ignore", and the first match returns immediately.
                    if (kw.GlobalName.ToLower() == searchString.ToLower() ||
                        kw.LocalName.ToLower() == searchString.ToLower() ||
                        kw.DisplayName.ToLower() == searchString.ToLower()) {
                        return true;
                    }
                }
            }
            // Reached when the collection is empty or no keyword name matches.
            return false;
        }

        /// <summary>
        ///     Prompts user to select a pipe network structure.
        /// </summary>
        /// <param name="doc">This is current document.</param>
        /// <param name="prmptStrg">This is the prompt string asking the user to make a selection.</param>
        /// <param name="status">This is the prompt status to determine if the entity is valid, if not user will be re-prompted.</param>
        /// <returns>Pipe Network Object Id</returns>
        public static ObjectId PromptPipeStructure(Document doc, string prmptStrg, out PromptStatus status) {
            // Starts as the null id and stays null unless the editor reports OK, so callers can
            // test the result against ObjectId.Null.
            ObjectId popd = ObjectId.Null;

            // Prompt for Object selection
            PromptEntityOptions peo = new PromptEntityOptions(prmptStrg);
            // AutoCAD requires the reject message to be set before AddAllowedClass is called, so
            // this line has to come before the class filters.
            peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipeStructure);
            // Object Type Filters
            peo.AddAllowedClass(typeof(Pipe), false);
            peo.AddAllowedClass(typeof(Structure), false);
            peo.AddAllowedClass(typeof(ProfileViewPart), false);
            peo.AddAllowedClass(typeof(SectionPipeNetwork), false);
            // Other selection options
            peo.AllowNone = true;
            // AllowNone, set just above, lets a bare Enter end the prompt with PromptStatus.None
            // instead of re-prompting; PromptForPipeNetwork depends on that status to open its
            // list dialog. Objects on locked layers are rejected.
            peo.AllowObjectOnLockedLayer = false;

            //Get Pipe Network Object
            PromptEntityResult entRes;
            // GetEntity blocks until the user picks an allowed object, presses Enter or cancels; a
            // pick of a disallowed class shows the reject message and prompts again inside the
            // editor.
            entRes = doc.Editor.GetEntity(peo);
            if (entRes.Status == PromptStatus.OK) {
                popd = entRes.ObjectId;
            } else {
                popd = ObjectId.Null;
            }
            // The raw status is passed back so callers can tell Enter (None) from Escape (Cancel);
            // both of them return a null id.
            status = entRes.Status;

            return popd; //return
        }

        /// <summary>
        /// Same pick filter as PromptPipeStructure, plus caller-supplied keywords; a typed keyword
        /// is written into selKWord and the returned id stays null.
        /// </summary>
        public static ObjectId PromptKeywordPipeStructure(Document doc,
                                                           string prmptStrg, List<string> keyWords,
                                                           ref string selKWord) {
            ObjectId popd = ObjectId.Null;

            //Prompt for Object selection
            PromptEntityOptions peo = new PromptEntityOptions(prmptStrg);
            peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipeStructure);

            // Object Type Filters
            peo.AddAllowedClass(typeof (Pipe), false);
            peo.AddAllowedClass(typeof (Structure), false);
            peo.AddAllowedClass(typeof (ProfileViewPart), false);
            peo.AddAllowedClass(typeof (SectionPipeNetwork), false);
            // Other selection options
            peo.AllowNone = true;
            peo.AllowObjectOnLockedLayer = false;

            // Get Pipe Object
            if (keyWords.Count > 0) {
                // Each string is added as a keyword with its own text as the global and local
                // name; an empty list adds none, and a null list would throw on Count.
                foreach (string str in keyWords) {
                    peo.Keywords.Add(str);
                }
            }

            PromptEntityResult entRes;
            entRes = doc.Editor.GetEntity(peo);
            // Only the OK and Keyword branches change anything; on a keyword selKWord is
            // overwritten, and for every other status selKWord keeps the value the caller passed
            // in.
            if (entRes.Status == PromptStatus.OK) {
                // User clicked on entity
                popd = entRes.ObjectId;
            }
            else if (entRes.Status == PromptStatus.Keyword) {
                // User entered a keyword
                selKWord = entRes.StringResult;
            }
            else {
                popd = ObjectId.Null;
            }

            // The caller distinguishes a pick from a keyword by checking whether this id is null
            // and whether selKWord changed.
            return popd;
        }

        /// <summary>
        ///     Prompt for pipe, pipe offers keyword prompts, method will return on
        ///     valid return or keyword.
        /// </summary>
        /// <param name="helperData">the helper data to work with</param>
        /// <returns>Object Id of pipe or null</returns>
        public static ObjectId PromptPipe(PromptHelperData helperData) {
            // Defaults
            ObjectId profId = ObjectId.Null;
            // Settings
            Settings.SettingsCollection settings = helperData.settingsCollection;
            // The prompt text is read once; every pass through the loop builds fresh options from
            // it, so keywords and filters never pile up across iterations.
            string prompt = helperData.prmptStrg;

            // The loop repeats only after the Settings keyword, so the user returns to the same
            // pick prompt once the settings dialog closes; any other result leaves the loop or the
            // method.
            while (true) {
                PromptEntityOptions peo;

                // Prompt for Object selection
                peo = new PromptEntityOptions(prompt);
                // With this set, the keywords added below are shown in brackets after the prompt
                // text.
                peo.AppendKeywordsToMessage = true;

                // Reject Message
                peo.AllowObjectOnLockedLayer = false;
                // profPartBool decides both the reject text and, further down, whether profile
                // view parts can be picked, so the message names only the views that are allowed.
                if (helperData.profPartBool) {
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                }
                else {
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipePlan);
                }
                // Keywords
                if (helperData.settings) {
                    peo.AppendKeywordsToMessage = true;
                    // Settings is offered only when the helper data asks for it; choosing it opens
                    // the dialog below and loops back to the prompt.
                    peo.Keywords.Add(Keywords.KeywordSettings);
                }

                if (helperData.offerMode) {
                    peo.AppendKeywordsToMessage = true;
                    // Mode is offered only when offerMode is set; choosing it ends the prompt with
                    // a null id and modeCont set to false.
                    peo.Keywords.Add(Keywords.KeywordMode);
                }
                // Object Type Filters
                peo.AddAllowedClass(typeof (Pipe), false); //  Allow Pressure Part too
                // Pressure pipes are added on top of gravity pipes only when allowPressurePart is
                // set.
                if (helperData.allowPressurePart) {
                    peo.AddAllowedClass(typeof (PressurePipe), false);
                }
                // Profile view parts are allowed only when profPartBool is set, and pressure
                // profile parts need both flags.
                if (helperData.profPartBool) {
                    peo.AddAllowedClass(typeof (ProfileViewPart), false);
                    if (helperData.allowPressurePart) {
                        peo.AddAllowedClass(typeof (ProfileViewPressurePart), false);
                    }
                }
                // Other selection options
                peo.AllowNone = false;

                // Get Pipe Object
                PromptEntityResult per;

                // AllowNone is false, so Enter does not end this prompt; the result is a pick, a
                // keyword or a cancel.
                per = helperData.doc.Editor.GetEntity(peo);

                // The keyword is compared against StringResult alone, without checking the status
                // first.
                if (per.StringResult == Keywords.KeywordSettings) {
                    // Open Settings Command
                    var vm = new VmSettings(settings);
                    // The settings view model wraps the collection from the helper data, so
                    // changes made in the dialog are made on that same collection the caller
                    // passed in.
                    var dlg = new Dlg_Container(new UcSettingsTabControl(vm, helperData.SettingsType), vm);

                    dlg.ShowDialog();
                }
                else {
                    if (per.StringResult == Keywords.KeywordMode) {
                        // modeCont is cleared so the caller can tell a mode switch from a pick or
                        // an escape; the null id alone would not show which of the three happened.
                        helperData.modeCont = false;
                        return ObjectId.Null;
                    }
                    // On OK the picked id becomes the result; other statuses leave profId null.
                    if (per.Status == PromptStatus.OK) {
                        profId = per.ObjectId;
                    }
                    if (per.Status == PromptStatus.Cancel) {
                        // Cancel raises escapeFromPrompt, which PromptForPipe reads to decide
                        // between giving up and prompting again.
                        helperData.escapeFromPrompt = true;
                    }
                    break;
                }
            }
            return profId;
        }

        /// <summary>
        /// Wraps PromptPipe in a loop until the picked id has one of the four listed pipe classes,
        /// then returns it as an IPipe object; returns null only when the user escapes.
        /// </summary>
        public static IPipe PromptForPipe(PromptHelperData helperData) {
            ObjectId pipeId;

            while (true) {
                // Each pass sends the same helper data, so flags set by PromptPipe, such as
                // escapeFromPrompt, are visible here right after the call.
                pipeId = PromptPipe(helperData);
                // A null id comes from Escape, the Mode keyword or another non-OK status.
                if (pipeId.IsNull) {
                    if (helperData.escapeFromPrompt) {
                        return null;
                    }
                    // A null id without escape, for example after the Mode keyword, prompts again
                    // instead of returning.
                    continue;
                }
                
                if (!pipeId.IsNull && pipeId.ObjectClass == RXClass.GetClass(typeof (Pipe)) ||
                    pipeId.ObjectClass == RXClass.GetClass(typeof (PressurePipe)) ||
                    pipeId.ObjectClass == RXClass.GetClass(typeof (ProfileViewPart)) ||
                    pipeId.ObjectClass == RXClass.GetClass(typeof (ProfileViewPressurePart))) {
                    break;
                }
                // When the class test fails, this message is written and the loop prompts for
                // another pipe.
                helperData.doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipeReselect);
            }

            // The loop exits only through the break above, so the id here is never null.
            return new PipeNetworkToolsCore.Objects.Pipe(pipeId);
        }



        /// <summary>
        ///     Prompt for pipe, pipe offers keyword prompts, method will return on
        ///     valid return or keyword.
        /// </summary>
        /// <param name="promptHelperData">the helper data to work with</param>
        /// <returns>Object Id of pipe or null</returns>
        public static ObjectId PromptPipeElev(PromptHelperData promptHelperData) {
            // Defaults
            ObjectId profId = ObjectId.Null;
            // Settings
            Settings.SettingsCollection settingsCollection = promptHelperData.settingsCollection;
            // The prompt string is read once; options are rebuilt on each loop pass so keywords
            // are not added twice.
            string prompt = promptHelperData.prmptStrg;

            // Loops only after the Settings keyword; a pick, an escape or any other status leaves
            // with the picked id or null.
            while (true) {
                PromptEntityOptions peo;

                // Prompt for Object selection
                peo = new PromptEntityOptions(prompt);
                peo.AppendKeywordsToMessage = true;

                // Reject Message
                peo.AllowObjectOnLockedLayer = false;
                if (promptHelperData.profPartBool) {
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                }
                else {
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipePlan);
                }
                // Keywords
                if (promptHelperData.settings) {
                    peo.AppendKeywordsToMessage = true;
                    peo.Keywords.Add(Keywords.KeywordSettings);
                }
                // Object Type Filters
                peo.AddAllowedClass(typeof (Pipe), false);
                // Only gravity pipes, and profile view parts when profPartBool is set, pass the
                // filter; unlike PromptPipe, there is no pressure part or Mode keyword here.
                if (promptHelperData.profPartBool) {
                    peo.AddAllowedClass(typeof(ProfileViewPart), false);
                }
                // Other selection options
                peo.AllowNone = false;
                // Get Pipe Object
                PromptEntityResult per;
                per = promptHelperData.doc.Editor.GetEntity(peo);

                // Settings opens the dialog on the helper data's collection and then prompts
                // again.
                if (per.StringResult == Keywords.KeywordSettings) {
                    // Open Settings Command
                    VmSettings vm = new VmSettings(settingsCollection);
                    Dlg_Container dlg = new Dlg_Container(new UcSettingsTabControl(vm, promptHelperData.SettingsType), vm);

                    dlg.ShowDialog();
                }
                else {
                    // Only OK yields an id; Cancel and other statuses return null without setting
                    // escapeFromPrompt.
                    if (per.Status == PromptStatus.OK) {
                        profId = per.ObjectId;
                    }
                    break;
                }
            }
            return profId;
        }

        /// <summary>
        ///     Prompt for Structure, structure offers keyword prompts, method will return on
        ///     valid return or keyword.
        /// </summary>
        /// <param name="promptHelperData">the helper data to work with</param>
        /// <returns>Object Id of structure or null</returns>
        public static ObjectId PromptStructure(PromptHelperData promptHelperData) {
            // Defaults
            ObjectId structId = ObjectId.Null;
            // Settings
            Settings.SettingsCollection settingsCollection = promptHelperData.settingsCollection;
            Settings.SettingsGeneral generalSettings = (Settings.SettingsGeneral)settingsCollection.GetSettingsByType(typeof(Settings.SettingsGeneral));
            // A leading new line is put before the prompt text so it starts on a fresh
            // command-line row.
            string prompt = Environment.NewLine + promptHelperData.prmptStrg;

            // Loops only for the Settings keyword; any other outcome leaves the loop.
            while (true) {
                PromptEntityOptions peo;

                // Prompt for Object selection
                peo = new PromptEntityOptions(prompt);
                // Keywords
                if (promptHelperData.settings) {
                    peo.AppendKeywordsToMessage = true;
                    peo.Keywords.Add(Keywords.KeywordSettings);
                }

                // Reject Message
                peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotStructure);

                // Object Type Filters
                peo.AddAllowedClass(typeof (Structure), false);
                // Profile view parts are accepted too, so the returned id may be a profile view
                // part rather than a plan structure; callers must check its class.
                peo.AddAllowedClass(typeof (ProfileViewPart), false);

                // Other selection options
                peo.AllowNone = false;
                peo.AllowObjectOnLockedLayer = false;

                // Get Structure
                PromptEntityResult per;
                per = promptHelperData.doc.Editor.GetEntity(peo);

                // The Settings keyword opens the settings dialog and then repeats the structure
                // prompt.
                if (per.StringResult == Keywords.KeywordSettings) {
                    // Open Settings Command
                    VmSettings vm = new VmSettings(settingsCollection);
                    Dlg_Container dlg = new Dlg_Container(new UcSettingsTabControl(vm, promptHelperData.SettingsType), vm);
                    dlg.ShowDialog();
                }
                else {
                    // OK returns the picked id; every other status returns null.
                    if (per.Status == PromptStatus.OK) {
                        structId = per.ObjectId;
                    }
                    break;
                }
            }
            return structId;
        }

        #endregion

        #region Selection Objects

        /// <summary>
        /// Runs a multi-object selection with add, remove, settings and exit keywords. It returns
        /// the picked ids on OK, or null on error, escape, Settings or Exit. For any other keyword
        /// it returns an empty collection, with the keyword text left in promptHelperData.selKWord.
        /// </summary>
        public static ObjectIdCollection PromptForObjectsByType(ref PromptHelperData promptHelperData) {
            ObjectIdCollection ret = new ObjectIdCollection();
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptSelectionOptions msgAdd = new PromptSelectionOptions();
            PromptSelectionOptions addOptions = new PromptSelectionOptions();
            PromptSelectionOptions remOptions = new PromptSelectionOptions();
            string addString = promptHelperData.prmptStrg;
            // An empty PromptRemoveString falls back to the add prompt, so both prompts read the
            // same.
            string removeString = promptHelperData.PromptRemoveString == "" ? promptHelperData.prmptStrg : promptHelperData.PromptRemoveString;
            // Three slots are kept for the built-in keywords when the caller gives none: Add or
            // Remove, Settings and Exit.
            string[] addKeyWords = new string[3];
            string[] remKeyWords = new string[3];

            if (promptHelperData.keyWords != null) {
                // The arrays grow by the caller's keyword count; with two caller keywords each
                // array has length 5: slots 0 and 1 hold them, slot 2 holds Add or Remove, slot 3
                // Settings and slot 4 Exit.
                addKeyWords = new string[promptHelperData.keyWords.Count + 3];
                remKeyWords = new string[promptHelperData.keyWords.Count + 3];
                for (int i = 0; i < promptHelperData.keyWords.Count; i++) {
                    addOptions.Keywords.Add(promptHelperData.keyWords[i]);
                    remOptions.Keywords.Add(promptHelperData.keyWords[i]);
                    msgAdd.Keywords.Add(promptHelperData.keyWords[i]);
                    addKeyWords[i] = promptHelperData.keyWords[i];
                    remKeyWords[i] = promptHelperData.keyWords[i];
                }
            }
            // Add Add Keyword
            addKeyWords[addKeyWords.Length - 3] = Keywords.KeywordAdd;
            // Add is registered in remOptions and addOptions but not in msgAdd, so msgAdd's
            // keyword list, shown while adding, offers Remove instead of Add.
            remOptions.Keywords.Add(Keywords.KeywordAdd);
            addOptions.Keywords.Add(Keywords.KeywordAdd);
            // Add Remove Keyword
            remKeyWords[remKeyWords.Length - 3] = Keywords.KeywordRemove;
            // Remove goes into msgAdd and addOptions, and addOptions ends up holding both Add and
            // Remove, so either keyword can be typed at the one selection prompt.
            msgAdd.Keywords.Add(Keywords.KeywordRemove);
            addOptions.Keywords.Add(Keywords.KeywordRemove);
            // Add Settings Option
            if (promptHelperData.settings) {
                // The Settings slots are filled only when the helper data asks for settings;
                // otherwise slot Length - 2 of each array stays null.
                addKeyWords[addKeyWords.Length - 2] = Keywords.KeywordSettings;
                remKeyWords[remKeyWords.Length - 2] = Keywords.KeywordSettings;
                remOptions.Keywords.Add(Keywords.KeywordSettings);
                msgAdd.Keywords.Add(Keywords.KeywordSettings);
                addOptions.Keywords.Add(Keywords.KeywordSettings);
            }
            // Add Exit Option
            addKeyWords[addKeyWords.Length - 1] = Keywords.KeywordExit;
            // Exit goes into all three keyword collections, so it is offered in both the add and
            // remove messages.
            remKeyWords[remKeyWords.Length - 1] = Keywords.KeywordExit;
            remOptions.Keywords.Add(Keywords.KeywordExit);
            msgAdd.Keywords.Add(Keywords.KeywordExit);
            addOptions.Keywords.Add(Keywords.KeywordExit);

            // Build filter list
            TypedValue[] tvs = new TypedValue[promptHelperData.ObjectTypes != null ? promptHelperData.ObjectTypes.Length + 2 : 1];
            // With object types given, the filter is an OR group: for two types the array has
            // length 4, holding "<or", type 0, type 1 and "or>". With no types, the one-slot array
            // is left empty and not used, because the unfiltered GetSelection overload is called
            // below.
            if (promptHelperData.ObjectTypes != null) {
                // The OR opening and closing markers bracket the type entries so that an entity of
                // any one of the listed DXF types passes.
                tvs.SetValue(new TypedValue((int)DxfCode.Operator, "<or"), 0);
                for (int i = 0; i < promptHelperData.ObjectTypes.Length; i++) {
                    if (promptHelperData.ObjectTypes[i] != null) {
                        tvs.SetValue(new TypedValue((int)DxfCode.Start, promptHelperData.ObjectTypes[i]), i + 1);
                    }
                }
                // The closing marker goes at index Length + 1, right after the last type entry at
                // index Length.
                tvs.SetValue(new TypedValue((int)DxfCode.Operator, "or>"), promptHelperData.ObjectTypes.Length + 1);
            }

            // The display strings are built from the other option objects, which hold the keyword
            // lists to show in each message.
            string displayKeyWordsAdd = remOptions.Keywords.GetDisplayString(true);
            string displayKeyWordsRemove = msgAdd.Keywords.GetDisplayString(true);

            // The message shown while adding is the prompt followed by msgAdd's keywords, which
            // are the caller's keywords plus Remove, Settings when enabled, and Exit.
            addOptions.MessageForAdding = promptHelperData.prmptStrg + " " + displayKeyWordsRemove;
            addOptions.MessageForRemoval = promptHelperData.PromptRemoveString == "" ? promptHelperData.prmptStrg : promptHelperData.PromptRemoveString + " " + displayKeyWordsAdd;

            // Duplicates are refused, so picking an object that is already selected does not add
            // its id twice.
            addOptions.AllowDuplicates = false;
            addOptions.RejectObjectsOnLockedLayers = true;

            // Typed keywords go to SelectionKeywordInput, which records the keyword and throws;
            // GetSelection has no keyword status of its own, so the exception is how a keyword
            // ends the selection and reaches the catch below.
            addOptions.KeywordInput += (s, a) => SelectionKeywordInput(s, a);

            // The filter is built in all cases but is passed only when object types were given.
            SelectionFilter filter = new SelectionFilter(tvs);

            try {
                PromptSelectionResult psr;
                if (promptHelperData.ObjectTypes != null) {
                    psr = ed.GetSelection(addOptions, filter);
                }
                else {
                    psr = ed.GetSelection(addOptions);
                }
                // The status decides the result: Error clears selKWord and returns null, Cancel
                // marks an escape and returns null, OK fills the collection, and any other status
                // returns the still-empty collection.
                switch (psr.Status) {
                    case PromptStatus.Error:
                        promptHelperData.selKWord = "";
                        return null;
                    // Cancel records the ESC keyword as well as the escape flag, so callers can
                    // react to either one.
                    case PromptStatus.Cancel:
                        promptHelperData.escapeFromPrompt = true;
                        promptHelperData.selKWord = Keywords.KeywordESC;
                        ret = null;
                        break;
                    case PromptStatus.OK:
                        // The ids are copied straight from the selection set; no database object
                        // is opened within this transaction.
                        using(Transaction transaction = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction()) {
                            foreach (SelectedObject curObject in psr.Value) {
                                ret.Add(curObject.ObjectId);
                            }
                        }
                        
                        break;
                    default:
                        break;
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception kwe) {
                // Error is called when a keyword has been input
                promptHelperData.selKWord = selectedKeyword;
                // selKWord now holds the text stored by SelectionKeywordInput just before it
                // threw; an empty value leaves ret as the empty collection made at the start.
                if (promptHelperData.selKWord != "") {
                    // For Settings the shared field is cleared at once, so a later catch does not
                    // read this same keyword again, and null is returned.
                    if (promptHelperData.selKWord == Keywords.KeywordSettings) {
                        selectedKeyword = "";
                        ret = null;
                    }
                    else if (promptHelperData.selKWord == Keywords.KeywordExit) {
                        // Exit regenerates the drawing before returning null, so the display is
                        // redrawn before the caller carries on.
                        Active.Editor.Regen();
                        ret = null;
                    }
                }
            }
            // Keywords other than Settings and Exit return the empty collection, with the keyword
            // left in selKWord for the caller to handle.
            return ret;
        }

        #endregion

        #region Individual Selection Prompts (Object Ids)

        /// <summary>
        /// Single-entity version of PromptForObjectsByType. It returns the picked id on OK;
        /// otherwise it returns null and reports the outcome through selKWord and escapeFromPrompt.
        /// </summary>
        public static ObjectId PromptForObjectByType(ref PromptHelperData promptHelperData) {
            ObjectId ret = ObjectId.Null;
            Autodesk.Civil.ApplicationServices.CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions addOptions = new PromptEntityOptions(promptHelperData.prmptStrg);
            PromptEntityOptions remOptions = new PromptEntityOptions(promptHelperData.prmptStrg);
            // Only the add options are passed to GetEntity; remOptions and addKeyWords receive the
            // caller's keywords but nothing later reads them.
            string promptString = promptHelperData.prmptStrg;
            // This array is sized from keyWords.Count, or left empty when no keywords are given.
            string[] addKeyWords = new string[promptHelperData.keyWords != null ? promptHelperData.keyWords.Count : 0];

            // Caller keywords go straight into the entity prompt, so a typed keyword comes back as
            // PromptStatus.Keyword and does not need the throwing handler that the selection
            // prompt uses.
            if (promptHelperData.keyWords != null) {
                for (int i = 0; i < promptHelperData.keyWords.Count; i++) {
                    addOptions.Keywords.Add(promptHelperData.keyWords[i]);
                    remOptions.Keywords.Add(promptHelperData.keyWords[i]);
                    addKeyWords[i] = promptHelperData.keyWords[i];
                }
            }

            // Build filter list
            TypedValue[] tvs = new TypedValue[promptHelperData.ObjectTypes != null ? promptHelperData.ObjectTypes.Length + 2 : 1];
            if (promptHelperData.ObjectTypes != null) {
                tvs.SetValue(new TypedValue((int)DxfCode.Operator, "<or"), 0);
                for (int i = 0; i < promptHelperData.ObjectTypes.Length; i++) {
                    if (promptHelperData.ObjectTypes[i] != null) {
                        tvs.SetValue(new TypedValue((int)DxfCode.Start, promptHelperData.ObjectTypes[i]), i + 1);
                    }
                }
                tvs.SetValue(new TypedValue((int)DxfCode.Operator, "or>"), promptHelperData.ObjectTypes.Length + 1);
            }

            // Objects on locked layers are rejected for this pick.
            addOptions.AllowObjectOnLockedLayer = false;

            SelectionFilter filter = new SelectionFilter(tvs);

            try {
                PromptEntityResult entRes;
                entRes = ed.GetEntity(addOptions);
                // Error clears selKWord, Cancel records ESC and the escape flag, OK returns the
                // id, and Keyword stores the typed text; only OK gives a non-null result.
                switch (entRes.Status) {
                    case PromptStatus.Error:
                        promptHelperData.selKWord = "";
                        break;
                    case PromptStatus.Cancel:
                        promptHelperData.selKWord = Keywords.KeywordESC;
                        promptHelperData.escapeFromPrompt = true;
                        break;
                    case PromptStatus.OK:
                        ret = entRes.ObjectId;
                        break;
                    // The keyword's text is stored in selKWord so the caller can branch on it
                    // after the call.
                    case PromptStatus.Keyword:
                        promptHelperData.selKWord = entRes.StringResult;
                        break;
                    default:
                        break;
                }

            } catch (Autodesk.AutoCAD.Runtime.Exception kwe) {
                // Error is called when a keyword has been input
                promptHelperData.selKWord = selectedKeyword;
            }

            return ret;
        }

        /// <summary>
        /// Reads free text from the command line; it returns the text on OK, or an empty string
        /// with the outcome recorded in the helper data.
        /// </summary>
        public static string PromptForString(ref PromptHelperData promptHelperData) {
            string ret = string.Empty;
            PromptStringOptions pOptions = new PromptStringOptions(promptHelperData.prmptStrg);

            // Keywords are appended to the message only when the caller gives a keyword list; an
            // empty non-null list still turns on the appending.
            if (promptHelperData.keyWords != null) {
                foreach (string kw in promptHelperData.keyWords) {
                    pOptions.Keywords.Add(kw);
                }
                pOptions.AppendKeywordsToMessage = true;
            }

            PromptResult pResult;
            pResult = promptHelperData.doc.Editor.GetString(pOptions);
            // Keyword writes the typed keyword to selKWord, Cancel records ESC and the escape
            // flag, and any status other than OK clears selKWord, except these two.
            switch (pResult.Status) {
                case PromptStatus.Keyword:
                    promptHelperData.selKWord = pResult.StringResult;
                    break;
                case PromptStatus.Cancel:
                    promptHelperData.selKWord = Keywords.KeywordESC;
                    promptHelperData.escapeFromPrompt = true;
                    break;
                case PromptStatus.OK:
                    ret = pResult.StringResult;
                    break;
                default:
                    promptHelperData.selKWord = "";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reads an integer, using selKWord both as the input default on entry and as the channel
        /// for the outcome on exit.
        /// </summary>
        public static int PromptForInteger(ref PromptHelperData promptHelperData) {
            int ret = 0;

            PromptIntegerOptions pIntegerOptions = new PromptIntegerOptions(promptHelperData.prmptStrg);
            // selKWord must hold integer text on entry; for example "5" makes 5 the default, while
            // text that does not parse makes int.Parse throw FormatException before any prompt
            // appears.
            pIntegerOptions.DefaultValue = int.Parse(promptHelperData.selKWord);

            if (promptHelperData.keyWords != null) {
                foreach (string kw in promptHelperData.keyWords) {
                    pIntegerOptions.Keywords.Add(kw);
                }
                pIntegerOptions.AppendKeywordsToMessage = true;
            }

            PromptIntegerResult pIntResult;
            pIntResult = promptHelperData.doc.Editor.GetInteger(pIntegerOptions);

            // On any status other than OK the method returns 0, and selKWord is overwritten with
            // the keyword, ESC or an empty string, so its old default text is lost.
            switch (pIntResult.Status) {
                case PromptStatus.Keyword:
                    promptHelperData.selKWord = pIntResult.StringResult;
                    break;
                case PromptStatus.Cancel:
                    promptHelperData.selKWord = Keywords.KeywordESC;
                    promptHelperData.escapeFromPrompt = true;
                    break;
                case  PromptStatus.OK:
                    ret = pIntResult.Value;
                    break;
                default:
                    promptHelperData.selKWord = string.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Prompts user to select a start structure or pipe for connection
        /// </summary>
        /// <param name="doc">This is current document.</param>
        /// <param name="prompt1">This is the prompt string asking the user to make a selection.</param>
        /// <returns>A structure object Id</returns>
        public static ObjectId PromptForStartPart(Document doc, string prompt1 = "") {
            // Picks the start part of a connection; the result is a structure, pipe or profile
            // view part id, or null on any status other than OK.
            ObjectId popd = ObjectId.Null;

            // Prompt for Object selection
            if (prompt1 == "") {
                // An empty prompt argument is replaced with the standard start-part prompt, on its
                // own line.
                prompt1 = (Environment.NewLine + PromptStrings.PromptSelectStartPipeStructure);
            }
            PromptEntityOptions peo = new PromptEntityOptions(prompt1);
            // No keywords are added, so this flag adds nothing to the message.
            peo.AppendKeywordsToMessage = true;
            peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipeStructure);
            // Object Type Filters
            peo.AddAllowedClass(typeof (Structure), false);
            peo.AddAllowedClass(typeof (Pipe), false);
            peo.AddAllowedClass(typeof (ProfileViewPart), false);
            // Other selection options
            peo.AllowNone = false;
            peo.AllowObjectOnLockedLayer = false;

            //Get Pipe Network Object
            PromptEntityResult entRes;
            entRes = doc.Editor.GetEntity(peo);
            if (entRes.Status == PromptStatus.OK) {
                popd = entRes.ObjectId;
            }
            else {
                popd = ObjectId.Null;
            }
            return popd;
        }

        /// <summary>
        /// Prompts user to end end strucutre or pipe for connection
        /// </summary>
        /// <param name="doc">This is current document.</param>
        /// <returns>A structure object Id</returns>
        public static ObjectId PromptForEndPart(Document doc) {
            // Same pick as PromptForStartPart, using the fixed end-part prompt; any status other
            // than OK gives a null id.
            ObjectId popd = ObjectId.Null;

            //Prompt for Object selection
            PromptEntityOptions peo = new PromptEntityOptions(Environment.NewLine + PromptStrings.PromptSelectEndPipeStructure);
            peo.AppendKeywordsToMessage = true;
            peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipeStructure);
            // Object Type Filters
            peo.AddAllowedClass(typeof (Structure), false);
            peo.AddAllowedClass(typeof (Pipe), false);
            peo.AddAllowedClass(typeof (ProfileViewPart), false);
            // Other selection options
            peo.AllowNone = false;
            peo.AllowObjectOnLockedLayer = false;

            //Get Pipe Network Object
            PromptEntityResult entRes;
            entRes = doc.Editor.GetEntity(peo);
            if (entRes.Status == PromptStatus.OK) {
                popd = entRes.ObjectId;
            }
            else {
                popd = ObjectId.Null;
            }
            return popd;
        }

        #endregion

        #region Other Selection Methods

        /// <summary>
        /// Prompts for an elevation value to be used as an adjustment to a pipe end elevation
        /// </summary>
        /// <param name="doc">this is the active drawing document</param>
        /// <param name="prmptStrg">this is the prompt string to be presented to the user</param>
        /// <returns>returns an elevation as a double</returns>
        public static double PromptForElevationAdjustment(Document doc, string prmptStrg, double defDbl = 0, bool keyWordTrue = false) {
            // Returns the entered value, or one of two sentinels: -888888888.0 when a keyword was
            // chosen and -999999999.0 for any other status. PromptForElevation compares against
            // both numbers.
            double ret = 0.0;

            // Prompt for Object selection
            PromptDoubleOptions PDO = new PromptDoubleOptions(prmptStrg);
            // Both branches leave DefaultValue equal to defDbl, since the else branch runs only
            // when defDbl is 0.0.
            if (defDbl != 0.0) {
                PDO.DefaultValue = defDbl;
            }
            else {
                PDO.DefaultValue = 0.0;
            }
            // add the option for same as pipe
            if (keyWordTrue) {
                // The True keyword is offered only on request; typing it returns the keyword
                // sentinel, not a number.
                PDO.Keywords.Add(Keywords.KeywordTrue);
            }

            //Get Double
            PromptDoubleResult PPR;
            PPR = doc.Editor.GetDouble(PDO);
            // An entered value of exactly -888888888.0 or -999999999.0 could not be told apart
            // from the sentinels.
            if (PPR.Status == PromptStatus.OK) {
                ret = PPR.Value;
            }
            else if (PPR.Status == PromptStatus.Keyword) {
                ret = -888888888.0;
            }
            else {
                ret = -999999999.0;
            }

            return ret;
        }

        /// <summary>
        /// Prompts user for a station value
        /// </summary>
        /// <param name="doc">This is current document.</param>
        /// <param name="prmptStrg">The prompt string that is presneted to the user for selection</param>
        /// <returns>The entered station, or positive infinity if no value was entered</returns>
        public static double PromptForStation(Document doc, string prmptStrg) {
            // Returns the typed station, or positive infinity for any status other than OK, so
            // callers can use double.IsPositiveInfinity to detect that no value came back.
            double ret = 0.0;

            // Prompt for Object selection
            PromptDoubleOptions PDO = new PromptDoubleOptions(prmptStrg);
            PDO.DefaultValue = 0.0;

            //Get Double
            PromptDoubleResult PPR;
            PPR = doc.Editor.GetDouble(PDO);
            if (PPR.Status == PromptStatus.OK) {
                ret = PPR.Value;
            }
            else {
                ret = double.PositiveInfinity;
            }

            return ret;
        }

        /// <summary>
        /// Prompts user to optionally select a surface or surface profile (based on return method and profile bool)
        /// </summary>
        /// <param name="helperData">the helper data to utilize</param>
        /// <param name="currentSurfaceName">If rejecting a passed name, the surface or profile id</param>
        /// <returns>Selected surface object id or null</returns>
        public static ObjectId PromptSurface(PromptHelperData helperData, string currentSurfaceName = "") {

            // Loops only when a list dialog is closed with a false result, or when a picked
            // profile does not give a usable surface; every other path returns.
            while (true) {
                // Add current to prompt string
                if (currentSurfaceName != string.Empty) {
                    helperData.prmptStrg = helperData.prmptStrg + "<" + currentSurfaceName + ">";
                }
                // Set up prompt for selection
                PromptEntityOptions peo = new PromptEntityOptions(helperData.prmptStrg);
                // Dialog is always offered; None is added only when the helper data allows no
                // surface.
                peo.Keywords.Add(Keywords.KeywordDialog);
                // allowNone also sets the options' AllowNone below, so with it set a bare Enter
                // ends the prompt and returns the null id through the default branch.
                if (helperData.allowNone) {
                    peo.Keywords.Add(Keywords.KeywordNone);
                }
                peo.AppendKeywordsToMessage = true;
                // Object filters
                if (helperData.allowProfileSelection) {
                    // With profile selection allowed, both profiles and surfaces pass the filter;
                    // a picked profile is resolved to its source surface in the OK branch.
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotSurfaceOrProfile);
                    peo.AddAllowedClass(typeof (Profile), false);
                    peo.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Surface), false);
                    peo.AllowNone = helperData.allowNone;
                }
                else {
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotSurface);
                    peo.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Surface), false);
                    peo.AllowNone = helperData.allowNone;
                }
                // Get Doc Data (surface id)
                PromptEntityResult per;
                // Keyword, Cancel and OK each have their own branch; None and any other status
                // return the null id.
                per = helperData.doc.Editor.GetEntity(peo);
                switch (per.Status) {
                    case PromptStatus.Keyword:
                        // Only the Dialog keyword opens the list; typing the None keyword skips
                        // this block and returns the null id.
                        if (per.StringResult == Keywords.KeywordDialog) {
                            var vm = new VmEntitySelector(Globals.AppData.AppName,
                                                               PromptStrings.PromptSelectSurface,
                                                               GenSurfaceFunctions.GetListOfSurfacesInDwg(),
                                                               Icons.Surface) {
                                                                   WindowIconPath = Ui.AppLogo,
                                                                   CommandIconPath = Icons.Surface
                                                               };
                            // The none entry is put at index 0 of the list, so the user can choose
                            // no surface in the dialog as well.
                            if (helperData.allowNone) {
                                vm.InsertAt(0, UIStrings.FilterListItemNone, "");
                            }
                            var dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                            // Get main autocad window as parent
                            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
                            // A dialog closed with a false result goes back to the pick prompt
                            // instead of returning.
                            if (dlg.DialogResult == false) {
                                continue;
                            }
                            var found = false;
                            // Choosing the none entry returns the null id, the same as the None
                            // keyword.
                            if (helperData.allowNone && vm.SelectedEntityName == UIStrings.FilterListItemNone) {
                                return ObjectId.Null;
                            }
                            if (!string.IsNullOrEmpty(vm.SelectedEntityName)) {
                                // The chosen name is looked up among the drawing's surfaces and
                                // its id returned.
                                return GenSurfaceFunctions.GetSurfByName(vm.SelectedEntityName, ref found).ObjectId;
                            }
                        }
                        // Reached for a keyword other than Dialog, or when the dialog returned no
                        // name.
                        return ObjectId.Null;
                    case PromptStatus.Cancel:
                        // Escape falls back to a surface only when none is not allowed; with
                        // allowNone set it returns the null id.
                        if (helperData.allowNone == false) {
                            var found = false;
                            // A current surface name given by the caller is kept on escape, by
                            // looking it up by name.
                            if (currentSurfaceName != string.Empty)
                            {
                                return GenSurfaceFunctions.GetSurfByName(currentSurfaceName, ref found).ObjectId;
                            }
                            // With no current surface, escape opens the same surface list so that
                            // one is still chosen.
                            var vm = new VmEntitySelector(Globals.AppData.AppName,
                                                               PromptStrings.PromptSelectSurface,
                                                               GenSurfaceFunctions.GetListOfSurfacesInDwg(),
                                                               Icons.Surface) {
                                                                   WindowIconPath = Ui.AppLogo,
                                                                   CommandIconPath = Icons.Surface
                                                               };
                            var dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                            // Get main autocad window as parent
                            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
                            if (dlg.DialogResult == false) {
                                continue;
                            }
                            // A non-empty chosen name is looked up and returned; an empty name
                            // falls through to the null id.
                            if (vm.SelectedEntityName.Length > 0) {
                                return GenSurfaceFunctions.GetSurfByName(vm.SelectedEntityName, ref found).ObjectId;
                            }
                        }
                        return ObjectId.Null;

                    case PromptStatus.OK:
                        // The transaction is opened so the picked object can be read; it is never
                        // committed, and leaving the using block ends it.
                        using (helperData.doc.TransactionManager.StartTransaction()) {
                            ObjectId id = per.ObjectId;
                            
                            var tempEnt = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                            // Exact run-time types are compared, so only the five listed surface
                            // classes return directly; any other entity class falls to the profile
                            // check.
                            if (tempEnt.GetType() == typeof(Autodesk.Civil.DatabaseServices.Surface) ||
                                tempEnt.GetType() == typeof(TinSurface) ||
                                tempEnt.GetType() == typeof(GridSurface) ||
                                tempEnt.GetType() == typeof(TinVolumeSurface) ||
                                tempEnt.GetType() == typeof(GridVolumeSurface) 
                                ) {

                                return id;
                            }
                            else if (tempEnt.GetType() == typeof (Profile)) {
                                var profId = id.GetObject(OpenMode.ForRead);
                                var prof = profId as Profile;
                                // Only existing-ground profiles are followed back to their data
                                // source; any other profile type gets the message and a new
                                // prompt.
                                if (prof.ProfileType == ProfileType.EG) {
                                    var surfId = prof.DataSourceId.GetObject(OpenMode.ForRead);
                                    var tempEnt2 = surfId as Autodesk.AutoCAD.DatabaseServices.Entity;
                                    // The source must be a TIN or grid surface; for example an EG
                                    // profile sampled from a TIN surface returns that surface's
                                    // id, not the profile's.
                                    if (tempEnt2.GetType() == typeof (TinSurface) || tempEnt2.GetType() == typeof(GridSurface)) {
                                        return prof.DataSourceId;
                                    }
                                    else {
                                        helperData.doc.Editor.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotSurfaceOrProfile);
                                    }
                                }
                                else {
                                    helperData.doc.Editor.WriteMessage( Environment.NewLine + MessageStrings.MessageSelectedObjectNotSurfaceOrProfile);
                                }
                                // A profile that cannot be resolved to a surface prompts again
                                // instead of returning the profile.
                                continue;
                            }
                        }
                        // Reached when the picked entity is neither a listed surface nor a
                        // profile; the statement after the switch then returns the null id.
                        break;
                    default:
                        return ObjectId.Null;
                }
                return ObjectId.Null;
            }
        }

         /// <summary>
         /// Prompts user to select an alignment, or to pick one from a list
         /// </summary>
         /// <param name="helperData">Helper data for the prompt</param>
         /// <param name="currentAlignmentName">If set, name of current alignment to prior to prompting display</param>
         /// <returns>object id or null of the alignment</returns>
        public static ObjectId PromptAlignment(PromptHelperData helperData, string currentAlignmentName = "")
        {
            // Each loop pass builds a fresh prompt; it repeats only when a list dialog is closed
            // with a false result.
            while (true) {
                // Add current to prompt string
                if (currentAlignmentName != string.Empty) {
                    helperData.prmptStrg = helperData.prmptStrg + "<" + currentAlignmentName + ">";
                }
                // Set up prompt for selection
                PromptEntityOptions peo = new PromptEntityOptions(helperData.prmptStrg);
                // Dialog is always offered; None only when allowNone is set, which also lets a
                // bare Enter end the prompt with a null id.
                peo.Keywords.Add(Keywords.KeywordDialog);
                if (helperData.allowNone) {
                    peo.Keywords.Add(Keywords.KeywordNone);
                }
                peo.AppendKeywordsToMessage = true;
                peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotAlignment);
                peo.AddAllowedClass(typeof(Alignment), false);
                peo.AllowNone = helperData.allowNone;
                // Get document data (alignment id)
                PromptEntityResult per;
                // Only Alignment and its derived classes can be picked; anything else shows the
                // reject message.
                per = helperData.doc.Editor.GetEntity(peo);

                switch (per.Status) {
                    case PromptStatus.Keyword:
                        // Only the Dialog keyword opens the alignment list; any other keyword
                        // returns the null id.
                        if (per.StringResult == Keywords.KeywordDialog) {
                            // User inputed a keyword of Dialog
                            var vm = new VmEntitySelector(Globals.AppData.AppName,
                                                               PromptStrings.PromptSelectAlignment,
                                                               GenAlignmentFunctions.GetListOfAlignmentsInDwg(),
                                                               Icons.Alignment) {
                                                                   WindowIconPath = Ui.AppLogo,
                                                                   CommandIconPath = Icons.Alignment
                                                               };
                            // The none entry goes at index 0 of the list items, the same place as
                            // in the surface dialog.
                            if (helperData.allowNone) {
                                vm.ListItems.Insert(0, new ListItem(UIStrings.FilterListItemNone, "", ""));
                            }
                            var dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                            // The dialog is shown without an explicit parent window, unlike the
                            // surface and network dialogs.
                            dlg.ShowDialog();
                            // Process Results
                            if (dlg.DialogResult == false) continue;
                            // Choosing the none entry returns the null id.
                            if (helperData.allowNone && vm.SelectedEntityName == UIStrings.FilterListItemNone) {
                                return ObjectId.Null;
                            }
                            if (!string.IsNullOrEmpty(vm.SelectedEntityName)) {
                                var found = false;
                                // The chosen name is turned into an id with GetAlignIdByName.
                                return GenAlignmentFunctions.GetAlignIdByName(vm.SelectedEntityName, ref found);
                            }
                        }
                        // Reached for a keyword other than Dialog or when no name was chosen.
                        return ObjectId.Null;
                    case PromptStatus.Cancel:
                        // User exited, returned the current alignment selection or if allow none, return null
                        if (helperData.allowNone == false) {
                            // Escape with allowNone false still produces an alignment: the current
                            // one by name, or one picked from the list.
                            var found = false;
                            // A caller-supplied current alignment name takes priority over showing
                            // the list.
                            if (currentAlignmentName != string.Empty) {
                                return GenAlignmentFunctions.GetAlignIdByName(currentAlignmentName, ref found);
                            } else {
                                // This list has no none entry, since none is not allowed on this
                                // path.
                                var vm = new VmEntitySelector(Globals.AppData.AppName,
                                PromptStrings.PromptSelectAlignment,
                                GenAlignmentFunctions.GetListOfAlignmentsInDwg(),
                                Icons.Alignment);
                                vm.WindowIconPath = Ui.AppLogo;
                                vm.CommandIconPath = Icons.Alignment;
                                var dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                                dlg.ShowDialog();
                                // Process Results
                                if (dlg.DialogResult == false) continue;
                                // The chosen name is looked up without first checking that it is
                                // empty.
                                return GenAlignmentFunctions.GetAlignIdByName(vm.SelectedEntityName, ref found);
                            }
                        }
                        return ObjectId.Null;

                    // A picked alignment is returned as is; no transaction is needed because the
                    // id is not opened.
                    case PromptStatus.OK:
                        // User selected an alignment
                        return per.ObjectId;
                    default: 
                        // Any other result returns null
                        return ObjectId.Null;
                }
            }
        }

        #endregion

        #region Old

        /// <summary>
        /// Returns a typed elevation, or an elevation taken from the nearer end of a picked pipe
        /// plus an adjustment, or -100000.0 for any other status.
        /// </summary>
        public static double PromptForElevation(Document doc, string pipeend, double displayElev, Settings.Enums.AlignMode alignmode) {
            double ret = 0.0;
            Point2d pt1 = Point2d.Origin;
            Point2d pt2 = Point2d.Origin;
            double eA = 0;

            // The default shown is the display elevation rounded to four decimals, for example
            // 101.23456 becomes 101.2346.
            double dispElve = Math.Round(displayElev, 4) ;

            // Prompt for Object selection
            PromptDoubleOptions PDO = new PromptDoubleOptions(Environment.NewLine 
                                                              + string.Format(PromptStrings.PromptEnterPipeEndElevation, pipeend, Formatting.ConvertMode(alignmode).ToLower()) 
                                                              + " ");
            // The Pipe keyword switches to taking the elevation from an existing pipe rather than
            // typing one.
            PDO.Keywords.Add(Keywords.KeywordPipe);
            PDO.AppendKeywordsToMessage = true;
            PDO.DefaultValue = dispElve;
            //Get Double
            PromptDoubleResult PPR;
            PPR = doc.Editor.GetDouble(PDO);
            // Any keyword result is treated as the Pipe keyword, since it is the only keyword
            // added.
            if (PPR.Status == PromptStatus.Keyword) {
                // User entered a keyword filtered list, which means to inherit elevation from a pipe
                #region Get Start Point
                m_cursorPos = Point3d.Origin;
                // The cursor position is reset to the origin and tracking starts before the pick
                // prompt, so m_cursorPos follows the cursor while the user chooses a pipe.
                StartPointMonitor(doc.Editor);
                // Leaves after a pipe end elevation is found, after a non-OK pick, or when a part
                // is not resolved to a pipe; the loop repeats only when a profile part maps to a
                // structure.
                while (true) {
                    //Prompt for Object selection
                    PromptEntityOptions peo = new PromptEntityOptions(Environment.NewLine
                                                                      + string.Format(PromptStrings.PromptSelectPipeToInheritElev, Formatting.ConvertMode(alignmode).ToLower()) 
                                                                      + " ");
                    // Pipes and profile view parts pass the filter; a profile part may belong to a
                    // structure, which is rejected later in the code.
                    peo.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipe);
                    peo.AddAllowedClass(typeof (Pipe), false);
                    peo.AddAllowedClass(typeof (ProfileViewPart), false);
                    // Other selection options
                    peo.AllowNone = false;
                    // Get Pipe Network Object
                    PromptEntityResult entRes;
                    entRes = doc.Editor.GetEntity(peo);
                    // On a successful pick, tracking stops and the last tracked cursor point
                    // becomes the position used to choose the nearer pipe end.
                    if (entRes.Status == PromptStatus.OK) {
                        StopPointMonitor(doc.Editor);
                        Point2d pos = new Point2d(m_cursorPos.X, m_cursorPos.Y);

                        Pipe seChosenPipe = null;

                        // The transaction covers all reads of the pipe, profile view and
                        // alignment; it is not committed, so leaving the using block ends it.
                        using (Transaction transaction = doc.TransactionManager.StartTransaction()) {
                            ObjectId id = entRes.ObjectId;
                            var ent = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

                            // A profile view part is first resolved to its plan model part through
                            // ModelPartId.
                            if (ent.GetType() == typeof (ProfileViewPart)) {
                                var ep = ((ProfileViewPart) ent);
                                id = ep.ModelPartId;
                                var tempEnt = id.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                // A profile part that belongs to a structure writes the not-a-pipe
                                // message and prompts again.
                                if (tempEnt.GetType() == typeof (Structure)) {
                                    doc.Editor.WriteMessage(Environment.NewLine +
                                                            MessageStrings.MessageSelectedObjectNotPipe);
                                    continue;
                                }
                                else if (tempEnt.GetType() == typeof (Pipe)) {
                                    var pipe = (Pipe) tempEnt;
                                    // The pipe is looked up again by network id and name, and the
                                    // id from that lookup is the one opened below.
                                    ObjectId pipeId = GenPipeNetworkFunctions.GetPipeOrStructureID(pipe.NetworkId,
                                                                                                   pipe.Name);
                                    var ent2 = pipeId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                    if (ent2.GetType() == typeof (Pipe)) {
                                        // Get's closest pipe in pipe network
                                        seChosenPipe = pipeId.GetObject(OpenMode.ForRead) as Pipe;
                                        var s = new Point2d(seChosenPipe.StartPoint.X, seChosenPipe.StartPoint.Y);
                                        var e = new Point2d(seChosenPipe.EndPoint.X, seChosenPipe.EndPoint.Y);
                                        pt1 = s;
                                        pt2 = e;
                                        // In profile the cursor lies in profile view space, so the
                                        // profile view under the cursor is found first to turn
                                        // that point into a station.
                                        ObjectId pVId = GenPipeNetworkFunctions.GetProfileViewId(pos);
                                        var pView = pVId.GetObject(OpenMode.ForRead) as ProfileView;
                                        double station = 0;
                                        double offset = 0;
                                        // The station at the cursor comes back in the first
                                        // output; the second output, which receives an elevation,
                                        // is unused.
                                        pView.FindStationAndElevationAtXY(pos.X, pos.Y, ref station, ref offset);
                                        ObjectId alignId = pView.AlignmentId;
                                        var align = alignId.GetObject(OpenMode.ForRead) as Alignment;
                                        double x = 0;
                                        double y = 0;
                                        // The station is mapped to a plan point on the alignment
                                        // at zero offset, so it can be compared with the pipe's
                                        // plan end points.
                                        align.PointLocation(station, 0, ref x, ref y);
                                        Point2d projPos = new Point2d(x, y);
                                        // The nearer end wins: with the pipe start at (0,0), the
                                        // end at (100,0) and the projected point at (30,0), 30 is
                                        // less than 70, so the start elevation is used; equal
                                        // distances choose the end.
                                        Point2d start = new Point2d(seChosenPipe.StartPoint.X,
                                                                    seChosenPipe.StartPoint.Y);
                                        Point2d end = new Point2d(seChosenPipe.EndPoint.X, seChosenPipe.EndPoint.Y);
                                        // Check if start or closests of the pipe to the cursor 
                                        if (projPos.GetDistanceTo(start) < projPos.GetDistanceTo(end)) {
                                            eA = GenPipeNetworkFunctions.GetPipeStartElevation(seChosenPipe,
                                                                                               alignmode);
                                            break;
                                        }
                                        else {
                                            eA = GenPipeNetworkFunctions.GetPipeEndElevation(seChosenPipe, alignmode);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (ent.GetType() == typeof (Pipe)) {
                                // A pipe picked in plan is compared directly with the cursor
                                // position, with no station conversion.
                                id = entRes.ObjectId;
                                seChosenPipe = id.GetObject(OpenMode.ForRead) as Pipe;
                                var s = new Point2d(seChosenPipe.StartPoint.X, seChosenPipe.StartPoint.Y);
                                var e = new Point2d(seChosenPipe.EndPoint.X, seChosenPipe.EndPoint.Y);
                                pt1 = s;
                                pt2 = e;
                                // Same nearer-end rule as the profile path, using the cursor
                                // position itself.
                                if (pos.GetDistanceTo(pt1) < pos.GetDistanceTo(pt2)) {
                                    eA = GenPipeNetworkFunctions.GetPipeStartElevation(seChosenPipe, alignmode);
                                    break;
                                }
                                else {
                                    eA = GenPipeNetworkFunctions.GetPipeEndElevation(seChosenPipe, alignmode);
                                }
                            }
                        }
                        // Leaves the pick loop after any OK pick that was not sent back to the
                        // prompt above.
                        break;
                    }
                    else {
                        // Escape or another status stops tracking and uses 0 as the inherited
                        // elevation.
                        StopPointMonitor(doc.Editor);
                        eA = 0;
                        break;
                    }
                }

                // The inherited elevation is reported rounded to four decimals before the
                // adjustment prompt.
                doc.Editor.WriteMessage(Environment.NewLine + string.Format(MessageStrings.MessagePipeEndElevation,  Formatting.ConvertMode(alignmode).ToLower(), Math.Round(eA, 4)));

                // Set the pipe end elevation to original plus an elevation adjustment
                var initElev = eA;
                // Called without a default or keyword flag, so its default is 0.0 and only a
                // number, Escape or Enter can come back.
                var elevAdjust = PromptForElevationAdjustment(doc, Environment.NewLine + PromptStrings.PromptConnectionPipeElevAdjustment + ": ");
                // Both sentinels from PromptForElevationAdjustment are read as no adjustment.
                if (elevAdjust == -999999999.0 || elevAdjust == -888888888.0) {
                    elevAdjust = 0.0;
                }
                // The result is the inherited end elevation plus the adjustment, for example 100.5
                // and -0.25 give 100.25.
                ret = initElev + elevAdjust; //new slope + adjust to pipe
                #endregion
            }
            else if (PPR.Status == PromptStatus.OK) {
                ret = PPR.Value; //new slope
            }
            else {
                // Escape or any other status on the first prompt returns -100000.0, which callers
                // must check for.
                ret = -100000.0;
            }

            return ret;
        }

        /// <summary>
        /// Prompts user to select a profile view.
        /// </summary>
        /// <param name="promptHelperData">the helper data to work with</param>
        /// <returns>Returns a profile view object id or null</returns>
        public static ObjectId PromptProfileView(PromptHelperData promptHelperData) {
            // Stays null unless a profile view is picked; the list-dialog path returns directly.
            ObjectId ret = ObjectId.Null;

            // Settings
            Settings.SettingsCollection settingsCollection = promptHelperData.settingsCollection;
            Settings.SettingsGeneral generalSettings = (Settings.SettingsGeneral)settingsCollection.GetSettingsByType(typeof(Settings.SettingsGeneral));

            // Prompt for Object selection
            PromptEntityOptions PEO = new PromptEntityOptions(Environment.NewLine + promptHelperData.prmptStrg);
            PEO.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotProfileView);
            PEO.AddAllowedClass(typeof(ProfileView), false);
            PEO.AllowNone = false;
            // Settings is offered only on request; every other keyword goes to the list dialog.
            if (promptHelperData.settings) {
                PEO.Keywords.Add(Keywords.KeywordSettings);
            }

            // Get profile view
            while (true) {
                PromptEntityResult PER;
                // The options are built once before the loop, so repeating the prompt reuses them
                // unchanged.
                PER = promptHelperData.doc.Editor.GetEntity(PEO);
                // A keyword either opens settings and repeats the prompt, or opens a list and
                // returns from it.
                if (PER.Status == PromptStatus.Keyword) {
                    if (PER.StringResult == Keywords.KeywordSettings) {
                        // Open Settings Command
                        VmSettings vm = new VmSettings(settingsCollection);
                        Dlg_Container dlg = new Dlg_Container(new UcSettingsTabControl(vm, promptHelperData.SettingsType),
                                                              vm);

                        dlg.ShowDialog();
                    }
                    else {
                        // User entered another keyword, so display a list to select from
                        VmEntitySelector vm = new VmEntitySelector(Globals.AppData.AppName,
                                                                        PromptStrings.PromptSelectProfileView,
                                                                        GenSurfaceFunctions.GetListOfSurfacesInDwg(),
                                                                        Icons.ProfileView) {
                                                                            WindowIconPath = Ui.AppLogo,
                                                                            CommandIconPath = Icons.ProfileView
                                                                        };
                        // With showNone, a none entry is put at index 0, so index 0 then means no
                        // selection.
                        if (promptHelperData.showNone) {
                            vm.ItemNames.Insert(0, UIStrings.FilterListItemNone);
                        }
                        Dlg_Container dlg = new Dlg_Container(new UC_ObjectListBox(), vm);

                        dlg.ShowDialog();
                        if (dlg.DialogResult == false) {
                            continue;
                        }
                        else {
                            // Index 0 is only the none entry when showNone is set; without it,
                            // index 0 is a real list item.
                            if (promptHelperData.showNone && vm.SelectedIndex == 0) {
                                return ObjectId.Null;
                            }
                            else {
                                bool found = false;
                                return GenSurfaceFunctions.GetSurfByName(vm.SelectedEntityName, ref found).ObjectId;
                            }
                        }
                    }
                }
                else {
                    // A pick returns its id; any status other than OK or Keyword returns null.
                    if (PER.Status == PromptStatus.OK) {
                        ret = PER.ObjectId;
                    }
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Prompts user to select a profile part. May consider using prompt for profile view part.
        /// </summary>
        /// <param name="doc">Current open drawing in AutoCAD or Civil 3D</param>
        /// <param name="prmptStrg">string value for the prompt used</param>
        /// <returns>Returns a profile view part object id or null</returns>
        public static ObjectId PromptProfilePart(Document doc, string prmptStrg) {
            // Single pick of a profile view part with no keywords; any status other than OK
            // returns null.
            ObjectId ret = ObjectId.Null;

            //Prompt for Object selection
            PromptEntityOptions PEO = new PromptEntityOptions(Environment.NewLine + prmptStrg);
            PEO.SetRejectMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotPipePartProfile);
            PEO.AddAllowedClass(typeof (ProfileViewPart), false);
            // Other selection options
            PEO.AllowNone = false;
            PEO.AllowObjectOnLockedLayer = false;

            // Get profile view part
            PromptEntityResult PER;
            PER = doc.Editor.GetEntity(PEO);
            if (PER.Status == PromptStatus.OK) {
                ret = PER.ObjectId;
            }

            return ret;
        }

        /// <summary>
        /// Prompts a generic yes / no boolean from the user. 
        /// </summary>
        /// <param name="doc">The current document object</param>
        /// <param name="prmptStrg">The prompt string to ask the user.</param>
        /// <param name="yesNo">If true, the keywords are yes/no, else they are True/False</param>
        /// <returns></returns>
        public static bool PromptBoolean(Document doc, string prmptStrg, bool yesNo = false) {
            // Defaults to false, so Escape and any keyword other than Yes or True give false.
            bool ret = false;
            string message = prmptStrg;
            // Prompt for Object selection
            PromptKeywordOptions PKO = new PromptKeywordOptions("") { Message = message };
            //  add keywords
            if (!yesNo) {
                // The yesNo flag picks between the True/False and Yes/No keyword pairs.
                PKO.Keywords.Add(Keywords.KeywordTrue);
                PKO.Keywords.Add(Keywords.KeywordFalse);
            }
            else {
                PKO.Keywords.Add(Keywords.KeywordYes);
                PKO.Keywords.Add(Keywords.KeywordNo);
            }
            // The user must choose a keyword; a bare Enter does not end the prompt.
            PKO.AllowNone = false;

            //Get user prompt
            PromptResult res;
            res = doc.Editor.GetKeywords(PKO);
            // True is returned only for the Yes or True keyword; the other keyword of the pair
            // gives false.
            if (res.Status == PromptStatus.OK) {
                if (res.StringResult == Keywords.KeywordYes || res.StringResult == Keywords.KeywordTrue) {
                    ret = true;
                }
                else {
                    ret = false;
                }
            }
            else {
                ret = false;
            }

            return ret;
        }
        #endregion

        #region Pipe Network Selection

        /// <summary>
        ///     Prompts user for selection of a pipe network
        /// </summary>
        /// <param name="appData">App Data for the settings and license info</param>
        /// <param name="dialogCommandName">Command name for the dialog to be displayed which lists pipe networks</param>
        /// <param name="networkSelectionPrompt">The prompt to accompany the dialog for pipe network selection </param>
        /// <param name="partSelectionPrompt">The prompt to accompany the AutoCAD prompt for pipe, pipe profile or structure selection</param>
        /// <param name="inlcudeListNone">bool to include / eclude the list none option</param>
        /// <returns>returns a Pipe Network ObjectId, or ObjectID.Null if the user selects the dialog and then cancels that dialog (effectively escaping both prompts), or if the user simply selects an invalid object multiple times</returns>
        public static ObjectId PromptForPipeNetwork(FlexAppData appData, string dialogCommandName, string networkSelectionPrompt, string partSelectionPrompt, bool inlcudeListNone) {
            // Returns the network of a picked pipe, structure or profile part, or the network
            // chosen by name from a list after Enter; Escape gives the null id.
            ObjectId pnid = ObjectId.Null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // The transaction only covers reads and is aborted at the end, so nothing opened in it
            // is changed.
            using (Transaction trans = doc.TransactionManager.StartTransaction()) {
                // Get PN list for dialog selection
                List<string> pnList = GenPipeNetworkFunctions.GetPipeNetworkNamesInDwg();
                // The list is filled once with the drawing's network names, and the same view
                // model is reused each time the dialog opens.
                VmEntitySelector vm = new VmEntitySelector(appData.AppName, dialogCommandName, networkSelectionPrompt,
                                                           pnList, inlcudeListNone, Icons.PipeNetwork);
                vm.MenuVisibility = false;
                PromptStatus pStat = PromptStatus.OK;
                // pStat starts as OK only to enter the loop; the first prompt overwrites it.
                while (pStat != PromptStatus.Cancel) {
                    // prompt for structure / pipe / profile pipes
                    ObjectId psid = PromptPipeStructure(doc,
                                                        Environment.NewLine + partSelectionPrompt + " <" +
                                                        PromptStrings.PromptEnterForDialog + ">: ", out pStat);
                    // A non-null id means a part was picked, and its network id is taken according
                    // to its class.
                    if (psid != ObjectId.Null) {
                        // User selected a pipe or structure
                        Autodesk.AutoCAD.DatabaseServices.Entity ent = psid.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                        // Profile view parts have no network id of their own, so they are mapped
                        // to their plan pipe or structure first.
                        if (ent.GetType() == typeof (ProfileViewPart)) {
                            // If a pipe is selected, then the network id is used, 
                            // otherwise get the part by determining the profile an station
                            bool isStruct = false;
                            // isStruct is filled by the lookup but not read here; the class test
                            // below decides which network id to use.
                            ObjectId soId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(ent, ref isStruct);
                            Autodesk.AutoCAD.DatabaseServices.Entity soEnt = soId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                            if (soEnt.GetType() == typeof (Pipe))
                            {
                                pnid = (soEnt as Pipe).NetworkId;
                            }
                            if (soEnt.GetType() == typeof (Structure))
                            {
                                pnid = (soEnt as Structure).NetworkId;
                            }
                        }
                        // Exact type comparisons are used, so a plan pipe or structure gives its
                        // network id directly.
                        if (ent.GetType() == typeof (Pipe))
                        {
                            pnid = (ent as Pipe).NetworkId;
                        }
                        if (ent.GetType() == typeof (Structure))
                        {
                            pnid = (ent as Structure).NetworkId;
                        }
                        // Any pick ends the loop, even one whose class matched none of the tests,
                        // in which case pnid stays null.
                        break;
                    }
                    else if (pStat == PromptStatus.None) {
                        // User pressed enter, so display dialog to get pipe network
                        Dlg_Container dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                        // Enter opens the network list as a modal window owned by the main
                        // application window.
                        Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
                        // Process Results
                        try {
                            // An empty chosen name keeps the loop running and shows the pick
                            // prompt again.
                            if (vm.SelectedEntityName != "") {
                                // A name that resolves to a network ends the loop; one that does
                                // not writes an error and prompts again.
                                pnid = GenPipeNetworkFunctions.GetPipeNetworkIdByName(vm.SelectedEntityName);
                                if (pnid != ObjectId.Null) {
                                    break;
                                }
                                ed.WriteMessage(Environment.NewLine +
                                                string.Format(ErrorMessages.ErrorSelectingPipeNetwork,
                                                              vm.SelectedEntityName));
                            }
                        }
                        catch (System.Exception ex) {
                            // An exception while reading the result ends the loop and returns
                            // whatever pnid holds.
                            break;
                        }
                    }
                    else {
                        // Exit out of the prompt
                        pnid = ObjectId.Null;
                        break;
                    }
                }
                // If any list items, then remove it
                pnList.Remove(vm.SelectedEntityName);

                // Abort ends the read-only transaction without committing.
                trans.Abort();
            }
            return pnid;
        }

        /// <summary>
        ///     Prompts user for selection of a pipe network
        /// </summary>
        /// <param name="appData">App Data for the settings and license info</param>
        /// <param name="dialogCommandName">Command name for the dialog to be displayed which lists pipe networks</param>
        /// <param name="networkSelectionPrompt">The prompt to accompany the dialog for pipe network selection </param>
        /// <param name="partSelectionPrompt">The prompt to accompany the AutoCAD prompt for pipe, pipe profile or structure selection</param>
        /// <param name="inclListNone">bool to to include / exclude the list none option</param>
        /// <returns>returns a Pipe Network ObjectIdCollection, or ObjectIdCollection which may have zero entries if the user selects the dialog and then cancels that dialog (effectively escaping both prompts), or if the user simply selects an invalid object multiple times</returns>
        public static ObjectIdCollection PromptForPipeNetworks(FlexAppData appData, string dialogCommandName, string networkSelectionPrompt, string partSelectionPrompt, bool inclListNone) {
            // Collects network ids without duplicates from repeated picks, or replaces them with
            // the networks chosen in the list; returns an empty collection when nothing was
            // chosen.
            ObjectIdCollection pnids = new ObjectIdCollection();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // Read-only transaction, aborted at the end as in PromptForPipeNetwork.
            using (Transaction trans = doc.TransactionManager.StartTransaction()) {
                // Get PN list for dialog selection
                List<string> pnList = GenPipeNetworkFunctions.GetPipeNetworkNamesInDwg();

                VmEntitySelector vm = new VmEntitySelector(appData.AppName, dialogCommandName, networkSelectionPrompt, pnList, inclListNone, Icons.PipeNetwork);
                vm.MenuVisibility = false;
                // The starting None is only there to enter the loop; the first prompt overwrites
                // it before it is tested.
                PromptStatus pStat = PromptStatus.None;
                // Picks keep adding networks until Escape, or until the list dialog returns
                // networks and sets the status to Cancel.
                while (pStat != PromptStatus.Cancel) {
                    ObjectId psid = PromptPipeStructure(doc,
                                                        Environment.NewLine + partSelectionPrompt + " <" +
                                                        PromptStrings.PromptEnterForDialog + ">: ", out pStat);
                    // Unlike PromptForPipeNetwork, a pick does not end the loop; the user can keep
                    // picking parts from more networks.
                    if (pStat == PromptStatus.OK) {
                        // User selected a pipe or structure
                        Autodesk.AutoCAD.DatabaseServices.Entity ent = psid.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                        if (ent.GetType() == typeof (ProfileViewPart)) {
                            // If a pipe is selected, then the network id is used, 
                            // otherwise get the part by determining the profile an station
                            bool isStruct = false;
                            ObjectId soId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(ent, ref isStruct);
                            Autodesk.AutoCAD.DatabaseServices.Entity soEnt = soId.GetObject(OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                            if (soEnt.GetType() == typeof (Pipe))
                            {
                                Pipe pipe = (Pipe) soEnt;
                                // Contains is checked before Add, so picking several parts of one
                                // network stores its id once.
                                if (!pnids.Contains(pipe.NetworkId))
                                    pnids.Add(pipe.NetworkId);
                            }
                            if (soEnt.GetType() == typeof (Structure))
                            {
                                Structure str = (Structure) soEnt;
                                if (!pnids.Contains(str.NetworkId))
                                    pnids.Add(str.NetworkId);
                            }
                        }
                        if (ent.GetType() == typeof (Pipe))
                        {
                            Pipe pipe = (Pipe) ent;
                            if (!pnids.Contains(pipe.NetworkId))
                                pnids.Add(pipe.NetworkId);
                        }
                        if (ent.GetType() == typeof (Structure))
                        {
                            Structure str = (Structure) ent;
                            if (!pnids.Contains(str.NetworkId))
                                pnids.Add(str.NetworkId);
                        }
                        // After each pick the running count is reported, with the single or plural
                        // message chosen by whether the count is 1.
                        ed.WriteMessage(Environment.NewLine +
                                        string.Format(pnids.Count == 1
                                                          ? MessageStrings.MessageSelectedPipeNetworkCountSingle
                                                          : MessageStrings.MessageSelectedPipeNetworkCountMultiple,
                                                      pnids.Count));
                    }
                    else if (pStat == PromptStatus.None) {
                        // User pressed enter, so display dialog to get pipe networks
                        Dlg_Container dlg = new Dlg_Container(new UC_ObjectListBox(), vm);
                        // Get main autocad window as parent
                        vm.MultipleSelection = System.Windows.Controls.SelectionMode.Extended;
                        // Extended selection mode, set just above, lets the user choose several
                        // networks in the list at once.
                        Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);

                        // Process Results
                        try {
                            // An empty list choice leaves pnids unchanged and the loop prompts
                            // again.
                            if (vm.SelectedEntityNames.Count > 0) {
                                // The dialog result replaces any networks gathered by earlier
                                // picks rather than adding to them.
                                pnids = GenPipeNetworkFunctions.GetPipeNetworkIdsByName(vm.SelectedEntityNames.ToList());
                                if (pnids.Count > 0) {
                                    ed.WriteMessage(Environment.NewLine +
                                                    string.Format(ErrorMessages.ErrorSelectingPipeNetwork,
                                                                  vm.SelectedEntityName));
                                    // Setting the status to Cancel ends the loop once the list
                                    // yields at least one network.
                                    pStat = PromptStatus.Cancel;
                                }
                            }
                        }
                        catch (System.Exception ex) {
                        }

                        // If any list items, then remove it
                        pnList.Remove(vm.SelectedEntityName);
                    }
                }

                // The transaction is aborted rather than committed, as only reads happened inside
                // it.
                trans.Abort();
            }
            return pnids;
        }

        #endregion

        #region Coordinates
        /// <summary>
        /// Prompts for a point in 2D space (X, Y) only.
        /// </summary>
        /// <param name="doc">The current document</param>
        /// <param name="prmptStrg">The prompt string to present to the user</param>
        /// <returns>Returns a 3D point which should be thought of as a 2D point. The Z value should be ignored.</returns>
        public static Point3d PromptPoint(Document doc, string prmptStrg) {
            // Returns the picked point; a status other than OK returns (0, 0, -11111), so callers
            // can detect it by its Z value.
            Point3d ret = Point3d.Origin;

            // Prompt for Start point
            PromptPointOptions PPO = new PromptPointOptions(Environment.NewLine + prmptStrg);
            PPO.AllowNone = false;

            // Get Point
            PromptPointResult PPR;
            PPR = doc.Editor.GetPoint(PPO);
            if (PPR.Status == PromptStatus.OK) {
                ret = PPR.Value;
            }
            else {
                // AllowNone is false, so this point is returned for Escape or an error rather than
                // Enter.
                ret = new Point3d(0, 0, -11111);
            }
            return ret;
        }
        #endregion

        #region Slope

        /// <summary>
        /// Returns text, not a number: the entered slope converted to a decimal and written with
        /// ToString, the text of a chosen keyword, or null for Escape and other statuses.
        /// </summary>
        public static string PromptForSlope(Document doc, string prmptStrg, Settings.Enums.SlopeMode slopemode,
                                             bool allowNotSet, double defSlopeVal = 0.0, bool ignoreSlopeMode = false) {

            // Prompt for Object selection
            PromptDoubleOptions pDblOpts = new PromptDoubleOptions(Environment.NewLine + prmptStrg + " (" + slopemode + "): ");
            ignoreSlopeMode = true;

            // Set Defaults
            if (ignoreSlopeMode && !double.IsNaN(defSlopeVal)) {
                // ignoreSlopeMode is true here, so whenever defSlopeVal is a number it is rounded
                // to four decimals, converted into the slope mode, and offered both as a keyword
                // and as the default.
                double converted = GenMath.ConvertDecimalToSlope(System.Math.Round(defSlopeVal, 4), slopemode);
                // The converted default is added as a keyword, so choosing it returns its text
                // through the Keyword branch, not through the numeric conversion.
                pDblOpts.Keywords.Add(converted.ToString());
                pDblOpts.DefaultValue = converted;
            }

            // Ignore is offered only when allowNotSet is true, and becomes the default keyword
            // only when no numeric default was given.
            if (allowNotSet) {
                pDblOpts.Keywords.Add(Keywords.KeywordIgnore);
                if (double.IsNaN(defSlopeVal)) {
                    // The search ignores case and matches global, local or display names; Ignore
                    // was added just above, so this test finds it.
                    if (CheckKeyWordListForValue(pDblOpts.Keywords, MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordIgnore)) {
                        pDblOpts.Keywords.Default = Keywords.KeywordIgnore;
                    }
                    else {
                        pDblOpts.Keywords.Default = pDblOpts.Keywords[0].DisplayName;
                    }
                }
            }

            // AllowNone lets a bare Enter end the prompt; that status falls to the default branch
            // and returns null.
            pDblOpts.AllowNone = true;
            pDblOpts.AppendKeywordsToMessage = true;

            // Get Slope
            PromptDoubleResult pDblRslt;
            pDblRslt = doc.Editor.GetDouble(pDblOpts);

            // OK converts the typed slope back to a decimal, Keyword returns the raw keyword text,
            // and every other status returns null.
            switch (pDblRslt.Status) {
                case PromptStatus.OK:
                    // The typed value is in the slope mode shown in the prompt and is converted
                    // back into decimal form before being turned into text.
                    return GenMath.ConvertSlopeToDecimal(pDblRslt.Value, slopemode).ToString().ToString();
                case PromptStatus.Keyword:
                    // Keyword text is returned as typed, so a caller must tell Ignore apart from a
                    // default offered as a number.
                    return pDblRslt.StringResult;
                default:
                    // Null marks Escape, Enter or an error for the caller.
                    return null;
            }
        }

        #endregion

        #region Misc
        /// <summary>
        /// Selects all entities in the drawing of the given dxf type.
        /// </summary>
        /// <param name="Type">the dxf entity name to crawl (examples: "PIPE" or "STRUCTURE"</param>
        /// <returns>a list of objectIDs the size of your selection set</returns>
        public static ObjectIdCollection SelectionObjectsByType(string Type) {
            // Selects every entity of one DXF type in the whole drawing, with no user picking.
            var acadDoc = Application.DocumentManager.MdiActiveDocument;
            var ret = new ObjectIdCollection();
            var aTypes = new TypedValue[1];
            // The filter holds a single entry for the requested type.
            aTypes.SetValue(new TypedValue((int)DxfCode.Start, Type), 0);
            var selFilter = new SelectionFilter(aTypes);
            // SelectAll uses the filter alone, so for "PIPE" it gathers every entity whose DXF
            // start name is PIPE.
            var selRes = acadDoc.Editor.SelectAll(selFilter);
            // A status other than OK, such as when nothing matches, returns an empty collection
            // rather than null.
            if (selRes.Status == PromptStatus.OK) {
                foreach (var obj in selRes.Value.GetObjectIds()) {
                    ret.Add(obj);
                }
            }
            return ret;
        }
        #endregion

        #region Point Monitor
        /// <summary>
        /// Subscribes the shared handler; each call adds another subscription, so starts and stops
        /// must be paired.
        /// </summary>
        public static void StartPointMonitor(Editor ed) {
            ed.PointMonitor += ed_PointMonitor;
        }

        /// <summary>
        /// Removes one subscription of the handler; PromptForElevation calls it once on each exit
        /// from its pick loop.
        /// </summary>
        public static void StopPointMonitor(Editor ed) {
            ed.PointMonitor -= ed_PointMonitor;
        }

        /// <summary>
        /// Point monitor handler that tracks the cursor position
        /// for this class only. 
        /// </summary>
        /// <param name="sender">the object itself</param>
        /// <param name="e">an event argument (the editor)</param>
        public static void ed_PointMonitor(object sender, PointMonitorEventArgs e) {
            // The computed point is the cursor position after object snaps and other input
            // adjustments, and it overwrites the shared field on each cursor move.
            m_cursorPos = e.Context.ComputedPoint;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Selection keyword handler attached in PromptForObjectsByType: it stores the typed text
        /// in the shared field before throwing.
        /// </summary>
        private static void SelectionKeywordInput(object sender, SelectionTextInputEventArgs e) {
            selectedKeyword = e.Input;
            // The exception ends GetSelection at once; the catch in PromptForObjectsByType reads
            // selectedKeyword to learn which keyword was typed.
            throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.OK, e.Input);
        }
        #endregion

        #region Class Fields
        /// <summary>
        /// Shared between the keyword handler and both catch blocks; it keeps its last value
        /// between calls unless a caller clears it.
        /// </summary>
        static string selectedKeyword = "";
        /// <summary>
        /// Public and static, so every caller reads the same last cursor position;
        /// PromptForElevation resets it to the origin before tracking starts.
        /// </summary>
        public static Point3d m_cursorPos = Point3d.Origin;
        #endregion
    }
}
