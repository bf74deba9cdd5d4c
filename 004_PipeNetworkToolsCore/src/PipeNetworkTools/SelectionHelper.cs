/*
 * Turns the user's choice of selection mode into a collection of Civil 3D pipe and structure ids
 * for the pipe network commands. PrimarySelectionHelper is the entry point. Inside one transaction
 * it loops, taking a mode either from PrimarySelectionMode's keyword prompt or from the stored
 * global settings. It then gathers ids for All, Network, Multiple, Path or Alignment, or opens the
 * settings dialog and asks again. Multiple mode relies on the PickFirst methods, which pass their
 * picks back through the shared PipeNetworkToolsGlobals.acSSet, and FilterSelection lets a dialog
 * narrow the final set. The chosen mode, keywords and profile part ids are written back into the
 * ref SelectionHelperData and the SettingsGeneral object, so the next run defaults to the last
 * choice.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using MELMEVEX_AppCoreResources.Core;
using MELMEVEX_AppCoreResources.UI;
using MELMEVEX_PipeNetworkResources.Localization;
using TelleRex.ExtensionMethods;
using static MELMEVEX_PipeNetworkResources.Modules.Globals;
using PipeNetworkTools.Graphics;
using Settings.Enums;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkTools;
using PipeNetworkTools.UI.Views;
using PipeNetworkTools.UI.ViewModels;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using SelectionMode = Settings.Enums.SelectionMode;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
 

// ----------------------------------------------------------------------------------
// Pick objects from the drawing and add them to the globals
// ----------------------------------------------------------------------------------

// Disable null checking warning - it is handled by this module's process flow

#pragma warning disable CA1416, CS8600, CS8602, CS8604


namespace PipeNetworkTools
{
    /// <summary>
    /// Holds only static members; the network found in Network mode is left in the public static
    /// selNetworkId after PrimarySelectionHelper returns.
    /// </summary>
    public class SelectionHelper
    {
        //Variable to store the pipe selection set globally
        public static SelectionSet? acSSet = null;
        public static double lastSetElevAdj;
        /// <summary>
        /// PrimarySelectionHelper resets this to ObjectId.Null at each call, and only its Network
        /// branch sets it in this class.
        /// </summary>
        public static ObjectId selNetworkId = ObjectId.Null;

        //----------------------------------------------------------
        //   First Pick Command - Select PIPES and STRUCTURES
        //----------------------------------------------------------
        static void PickFirstPipesAndStructures()
        {
            //Get the editor of the current document
            Editor? acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            // Initialize the selection set
            PromptSelectionResult? acSSPrompt = null;

            // Assign the initial selection implied to a selectionset
            acSSPrompt = acEd.SelectImplied();

            // If the selection of previously selected items worked then store the selection set to a global variable
            if (acSSPrompt.Status == PromptStatus.OK)
            {
                // Objects already selected before the command are taken as they are; the count
                // picks the message, e.g. 1 gives the single-object text and 3 gives the multiple
                // text with 3 filled in.
                acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt.Value.Count));
                // Add the selection to the global variable
                PipeNetworkToolsGlobals.acSSet = acSSPrompt.Value;              
            }
            else
            {
                // Prompt for the selection of items
                ObjectId[]? disabled = null;
                acEd.SetImpliedSelection(disabled);
                PromptSelectionOptions? acPrompt = new PromptSelectionOptions();
                // Objects on locked layers are left out of the set at pick time;
                // PrimarySelectionHelper later also checks the gathered ids for locked layers.
                acPrompt.RejectObjectsOnLockedLayers = true;
                acPrompt.MessageForAdding = Environment.NewLine + PromptStrings.PromptSelectPipeOrStructureMultiple + ": ";
                // Keywords typed at this prompt are routed to keywordCalled; this is the only one
                // of the pick methods that subscribes the handler.
                acPrompt.KeywordInput += new SelectionTextInputEventHandler(keywordCalled);
                // No SelectionFilter is passed, so any entity type can be picked; the Multiple
                // branch of PrimarySelectionHelper sorts the ids into pipes and structures
                // afterwards.
                PromptSelectionResult acSSPrompt2 = acEd.GetSelection(acPrompt);
                
                // Any status other than OK leaves the shared global null, which the Multiple
                // branch of PrimarySelectionHelper treats as a cancelled command.
                if (acSSPrompt2.Status == PromptStatus.OK)
                {
                    //if the selection prompt returns a selection set, store the selection set to the global variable and notify the user of the selection
                    PipeNetworkToolsGlobals.acSSet = acSSPrompt2.Value;
                    acEd.WriteMessage(Environment.NewLine + String.Format(PipeNetworkToolsGlobals.acSSet.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, PipeNetworkToolsGlobals.acSSet.Count));
                }
                else
                {
                    // if the selection prompt returns no selection set, store an empty selection set to the global variable
                    PipeNetworkToolsGlobals.acSSet = null;
                }
            }
        }

        //----------------------------------------------------------
        //   First Pick Command - Select PIPES Only
        //----------------------------------------------------------
        static void PickFirstPipesOnly()
        {
            //Get the editor of the current document
            Editor? acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            // Initialize the selection set
            PromptSelectionResult acSSPrompt;

            // Assign the initial selection implied to a selectionset
            acSSPrompt = acEd.SelectImplied();

            // If the selection of previously selected items worked then store the selection set to a global variable
            if (acSSPrompt.Status == PromptStatus.OK)
            {
                // The implied set is stored without any type check; sorting by part type happens
                // later in the Multiple branch of PrimarySelectionHelper.
                acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt.Value.Count));
                PipeNetworkToolsGlobals.acSSet = acSSPrompt.Value;
            }
            else
            {
                // Prompt for the selection of items
                ObjectId[]? disabled = null;
                acEd.SetImpliedSelection(disabled);
                PromptSelectionOptions acPrompt = new PromptSelectionOptions();
                acPrompt.RejectObjectsOnLockedLayers = true;
                // Differs from the pipes-and-structures prompt only in its message text and in
                // having no KeywordInput handler.
                acPrompt.MessageForAdding = Environment.NewLine + PromptStrings.PromptSelectPipes + ": ";
                PromptSelectionResult acSSPrompt2 = acEd.GetSelection(acPrompt);
                // A non-OK status stores null in the shared global, and the caller then ends the
                // command.
                if (acSSPrompt2.Status == PromptStatus.OK)
                {
                    //if the selection prompt returns a selection set, store the selection set to the global variable and notify the user of the selection
                    acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt2.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt2.Value.Count));
                    PipeNetworkToolsGlobals.acSSet = acSSPrompt2.Value;
                }
                else
                {
                    // if the selection prompt returns no selection set, store it to the global variable
                    PipeNetworkToolsGlobals.acSSet = null;
                }
            }
        }

        //----------------------------------------------------------
        //   First Pick Command - Select SERVICE CONNECTIONS Only
        //----------------------------------------------------------
        public static void PickServiceConnOnly()
        {
            //Get the editor of the current document
            Editor? acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            // Initialize the selection set
            PromptSelectionResult acSSPrompt;
            // Assign the initial selection implied to a selectionset
            acSSPrompt = acEd.SelectImplied();

            // If the selection of previously selected items worked then store the selection set to a global variable
            if (acSSPrompt.Status == PromptStatus.OK)
            {
                acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt.Value.Count) + "... ");
                // This pick method is public and is not called from PrimarySelectionHelper; its
                // result is left only in PipeNetworkToolsGlobals.acSSet.
                PipeNetworkToolsGlobals.acSSet = acSSPrompt.Value;
            }
            else
            {
                // Prompt for the selection of items
                ObjectId[]? disabled = null;
                acEd.SetImpliedSelection(disabled);
                PromptSelectionOptions acPrompt = new PromptSelectionOptions();
                acPrompt.RejectObjectsOnLockedLayers = true;
                // The prompt text names service pipes, but, as in the other pick methods, no
                // filter limits the entity types that can be picked.
                acPrompt.MessageForAdding = Environment.NewLine + PromptStrings.PromptSelectServicePipes + ": ";
                PromptSelectionResult acSSPrompt2 = acEd.GetSelection(acPrompt);
                if (acSSPrompt2.Status == PromptStatus.OK)
                {
                    //if the selection prompt returns a selection set, store the selection set to the global variable and notify the user of the selection
                    if (acSSPrompt2.Status != PromptStatus.Error)
                    {
                        acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt2.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt2.Value.Count) + "... ");
                    }
                    // The set is stored after the count message; any non-OK status stores null
                    // instead.
                    PipeNetworkToolsGlobals.acSSet = acSSPrompt2.Value;
                }
                else
                {
                    // if the selection prompt returns no selection set, store it to the global variable
                    PipeNetworkToolsGlobals.acSSet = null;
                }
            }
        }

        //----------------------------------------------------------
        //   First Pick Command - Select STRUCTURES Only
        //----------------------------------------------------------
        static void PickFirstStructuresOnly()
        {
            //Get the editor of the current document
            Editor acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            // Initialize the selection set
            PromptSelectionResult acSSPrompt;

            // Assign the initial selection implied to a selectionset
            acSSPrompt = acEd.SelectImplied();

            // If the selection of previously selected items worked then store the selection set to a global variable
            if (acSSPrompt.Status == PromptStatus.OK)
            {
                acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt.Value.Count) + "... ");
                PipeNetworkToolsGlobals.acSSet = acSSPrompt.Value;
            }
            else
            {
                // Prompt for the selection of items
                ObjectId[]? disabled = null;
                acEd.SetImpliedSelection(disabled);
                PromptSelectionOptions acPrompt = new PromptSelectionOptions();
                acPrompt.RejectObjectsOnLockedLayers = true;
                // Same flow as the other pick methods, with the structures prompt;
                // PrimarySelectionHelper calls it in Multiple mode when structureOnly is set.
                acPrompt.MessageForAdding = Environment.NewLine + PromptStrings.PromptSelectStructures + ": ";
                PromptSelectionResult acSSPrompt2 = acEd.GetSelection(acPrompt); //returns the prompt
                if (acSSPrompt2.Status == PromptStatus.OK)
                {
                    //if the selection prompt returns a selection set, store the selection set to the global variable and notify the user of the selection
                    acEd.WriteMessage(Environment.NewLine + String.Format(acSSPrompt2.Value.Count == 1 ? MessageStrings.MessageObjectSelectedCountSingle : MessageStrings.MessageObjectSelectedCountMultiple, acSSPrompt2.Value.Count) + "... ");
                    PipeNetworkToolsGlobals.acSSet = acSSPrompt2.Value;
                }
                else
                {
                    // if the selection prompt returns no selection set, store it to the global variable
                    PipeNetworkToolsGlobals.acSSet = null;
                }
            }
        }

        //Sub will be called on selection of a cad keyword
        private static void keywordCalled(object sender, SelectionTextInputEventArgs e)
        {
            // Get the editor of the current document
            Editor? acEd = Application.DocumentManager.MdiActiveDocument.Editor;

            // Add each keyword if the user selects it 
            if (e.Input == Keywords.KeywordSettings)
            {
                // Reached when the typed text equals Keywords.KeywordSettings by plain,
                // case-sensitive string equality.
                System.Windows.Forms.MessageBox.Show("Not yet implemented");
            }

            // Written as a separate if rather than an else, so every input is checked against both
            // keywords.
            if (e.Input == Keywords.KeywordHelp)
            {
                acEd.WriteMessage(Environment.NewLine + "Help Dialog not implemented yet... ");
            }
        }

        //----------------------------------------------------------
        //   Network Selection Functions
        //----------------------------------------------------------
       
        //----------------------------------------------------------
        //   Network Master Selection Function
        //----------------------------------------------------------
        public static ObjectIdCollection? PrimarySelectionHelper(ref SelectionHelperData helperData)
        {
            //Initialize the collection arrays
            PipeNetworkToolsGlobals.acSSet = null;
                
            // Reset the globally stored network ObjectId
            selNetworkId = ObjectId.Null;

            //Define variables
            var acSSObjs = new ObjectIdCollection();

            //Use the settings collection of the helper data
            var settingsCollection = helperData.settingsCollection;
            // Both settings objects are fetched by type from the helper's collection and cast.
            // Their fields steer the whole loop, and SettingsGeneral is also written back with the
            // chosen keyword and filter key.
            var helperDefaultSettingsGeneral = (Settings.SettingsGeneral)settingsCollection.GetSettingsByType(typeof(Settings.SettingsGeneral));
            // SettingsGlobals supplies PromptForSelectionMode, PromptSelectionMode,
            // PromptForSelectionFiltering, SelectionFiltering and FilterPartDescriptionMode for
            // the steps below.
            var settingsGlobals = (Settings.SettingsGlobals)settingsCollection.GetSettingsByType(typeof(Settings.SettingsGlobals));
         
            // Check to make sure that pipe networks exist in the drawing
            if (GenPipeNetworkFunctions.CheckForPipeNetworks())
            {
               
                // Start a transaction and access the editor
                // Keep this transaction opened in this temporary mode until selection is completed
                using (var acTrans = helperData.myDwg.TransactionManager.StartTransaction())
                {
                    // Declared outside the loop so the collection held at a break is still in
                    // scope for the return after the loop.
                    ObjectIdCollection? acSSCollPipePipeStructsSel = null;
                    // Also kept outside the loop, because the code after the loop reads the last
                    // filter answer to store the negative filter key.
                    YesNo filterMode = YesNo.Yes;

                    // Start the selection loop
                    while (true)
                    {
                        // Define local variables
                        acSSCollPipePipeStructsSel = new ObjectIdCollection();
                        // Each pass starts three fresh collections: the combined one, pipes only
                        // here and structures only below. The two split lists drive the
                        // at-least-two count check.
                        var acSSCollPipeStructsSel = new ObjectIdCollection();
                        var acSSCollStructStructsSel = new ObjectIdCollection();
                        // Starts as Settings but is always overwritten below, either by the
                        // keyword prompt or by the stored mode.
                        SelectionMode selMode = SelectionMode.Settings;
                        
                        // Check to see if the settings are updated to use prompt messages
                        if (settingsGlobals.PromptForSelectionMode == true)
                        {
                            // Setup and run the keyword prompts   
                            selMode = PrimarySelectionMode(ref helperData);
                        }
                        else
                        {
                            // Retrieved the stored general selection settings
                            selMode = settingsGlobals.PromptSelectionMode;
                           // Switch based on the way the settings are saved
                            switch (selMode)
                            {
                                // With prompts turned off, the stored mode is announced and used;
                                // Network, Multiple, Path and Alignment keep their value.
                                case SelectionMode.Network:
                                   helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionPromptsOff + "; " + string.Format(MessageStrings.MessageSelectionPromptChange,  selMode.ToString()) + " ");
                                    break;
                                case SelectionMode.Multiple:
                                   helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionPromptsOff + "; " + string.Format(MessageStrings.MessageSelectionPromptChange,  selMode.ToString()) + " ");
                                    break;
                                case SelectionMode.Path:
                                   helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionPromptsOff + "; " + string.Format(MessageStrings.MessageSelectionPromptChange,  selMode.ToString()) + " ");
                                    break;
                                case SelectionMode.Alignment:
                                   helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionPromptsOff + "; " + string.Format(MessageStrings.MessageSelectionPromptChange,  selMode.ToString()) + " ");
                                    break;
                                //For all other cases
                                default:
                                    // Any other stored value, such as All or Settings, is
                                    // announced as the default and replaced by Path. Stored
                                    // settings alone therefore never select everything or open the
                                    // settings dialog.
                                    helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectionPromptsOff + "; " + MessageStrings.MessageSelectionPromptDefault + " ");
                                    selMode = SelectionMode.Path;
                                    break;
                            }
                              
                            // Enforce the proper selection mode using the full set of parameters
                            // Check for entire network not allowed
                            if (!helperData.inclNetworkKeyword & settingsGlobals.PromptSelectionMode == SelectionMode.Network)
                            {
                                // addMessage is placed in front of the keyword prompt's message in
                                // PrimarySelectionMode, so the user sees why the stored mode was
                                // refused.
                                helperData.addMessage = string.Format(MessageStrings.MessageSelectionTypeNotAllowed,                                    settingsGlobals.PromptSelectionMode) + "; ";
                                selMode = PrimarySelectionMode(ref helperData);

                                       
                            }
                            // Check for multiple structures selection not allowed
                            if (!helperData.inclMultiple & settingsGlobals.PromptSelectionMode == SelectionMode.Multiple)
                            {
                                helperData.addMessage = string.Format(MessageStrings.MessageSelectionTypeNotAllowed,                                    settingsGlobals.PromptSelectionMode) + "; ";
                                selMode = PrimarySelectionMode(ref helperData);

                            }
                        }
                        
                        // Filter based upon the selection method
                        // For pick all objects of the type - no filters
                        if (selMode == SelectionMode.All)
                        {
                            // Writing the keyword into SettingsGeneral makes All the default
                            // choice the next time PrimarySelectionMode builds its list.
                            helperDefaultSettingsGeneral.Keyword = Keywords.KeywordAll;
                            helperData.selectionMode = selMode;
                            // The three part-type flags are tested independently, and each flag
                            // that is true adds its ids: structures go to the combined and
                            // structure lists, pipes to the combined and pipe lists.
                            if (helperData.structureOnly == true)
                            {
                                var pipeStrObjs = GenPipeNetworkFunctions.CollectAllStructures();
                                acSSCollPipePipeStructsSel.AddRange(pipeStrObjs);
                                acSSCollStructStructsSel.AddRange(pipeStrObjs);
                            }

                            if (helperData.pipeOnly == true)
                            {
                                var pipeStrObjs = GenPipeNetworkFunctions.CollectAllPipes();
                                acSSCollPipePipeStructsSel.AddRange(pipeStrObjs);
                                acSSCollPipeStructsSel.AddRange(pipeStrObjs);
                            }

                            // pipeOrStructure collects structures first and then pipes, so the
                            // combined list holds all structures before all pipes.
                            if (helperData.pipeOrStructure == true)
                            {
                                var acSSCollStructs = GenPipeNetworkFunctions.CollectAllStructures();
                                acSSCollPipePipeStructsSel.AddRange(acSSCollStructs);
                                acSSCollStructStructsSel.AddRange(acSSCollStructs);
                                var acSSCollPipes = GenPipeNetworkFunctions.CollectAllPipes();
                                acSSCollPipePipeStructsSel.AddRange(acSSCollPipes);
                                acSSCollPipeStructsSel.AddRange(acSSCollPipes);
                            }
                        }

                        // For selection of a Network
                        if (selMode == SelectionMode.Network)
                        {
                            helperDefaultSettingsGeneral.Keyword = Keywords.KeywordNetwork;
                            helperData.selectionMode = selMode;
                            var acSS = ObjectId.Null;
                            // The single-part pick is offered only when the command accepts both
                            // pipes and structures. With pipeOnly or structureOnly, acSS stays
                            // Null and the network list dialog opens directly.
                            if (helperData.pipeOrStructure == true)
                            {
                                // The prompt's out value is discarded; only the returned id
                                // decides between using the picked part and showing the dialog.
                                acSS = GenSelectionPrompts.PromptPipeStructure(helperData.myDwg, Environment.NewLine + PromptStrings.PromptsSelectPipeOrStructureSingle + " <" + PromptStrings.PromptEnterForDialog + ">: ", out _);
                            }
                            if (acSS != ObjectId.Null)
                            {
                                var entity = (Entity)acSS.GetObject(OpenMode.ForRead);
                                // A part shown in a profile view is first mapped to its plan part,
                                // so the NetworkId is read from the plan Pipe or Structure.
                                if (entity.GetType() == typeof(ProfileViewPart))
                                {
                                    var isPlanPart = false;
                                    var planViewPart = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(entity, ref isPlanPart);
                                    var ent = (Entity)planViewPart.GetObject(OpenMode.ForRead);
                                    // Types are compared with GetType() equality, so only an
                                    // object whose runtime type is exactly Pipe or Structure sets
                                    // the network. Anything else leaves selNetworkId Null and
                                    // leads to the cancel path below.
                                    if (ent.GetType() == typeof(Pipe))
                                        selNetworkId = ((Part)ent).NetworkId;

                                    if (ent.GetType() == typeof(Structure))
                                        selNetworkId = ((Part)ent).NetworkId;

                                }
                                if (entity.GetType() == typeof(Pipe))
                                    selNetworkId = ((Part)entity).NetworkId;

                                if (entity.GetType() == typeof(Structure))
                                    selNetworkId = ((Part)entity).NetworkId;
                                
                            }
                            // Show a dialog to get the network selection
                            else
                            { 
                                // Network names from the drawing feed the selector dialog, which
                                // is shown when no network came from a pick.
                                var plNames = GenPipeNetworkFunctions.GetPipeNetworkNamesInDwg(false);
                                var vmEntSelector = new VmEntitySelector(AppData.AppName, PromptStrings.PromptSelectNetwork, plNames, Icons.PipeNetwork)
                                {
                                    WindowIconPath = Ui.AppLogo,
                                    CommandIconPath = Icons.PipeNetwork
                                };
                                
                                // The user's choice is read back from vmEntSelector once the modal
                                // window closes.
                                Dlg_Container pnDlg = new Dlg_Container(new UC_ObjectListBox(), vmEntSelector);
                                Application.ShowModalWindow(Application.MainWindow.Handle, pnDlg, true);

                                // An empty name skips the lookup, leaving selNetworkId Null, so
                                // the branch below reports the command as cancelled.
                                if (vmEntSelector.SelectedEntityName != "")
                                {
                                    // Any exception from the name lookup is swallowed, leaving
                                    // selNetworkId as it was before the lookup.
                                    try
                                    {
                                        // Look up the network by its name
                                        selNetworkId = GenPipeNetworkFunctions.GetPipeNetworkIdByName(vmEntSelector.SelectedEntityName);
                                        
                                        // A name that resolves to no network is reported here and
                                        // then also ends in the cancel message below.
                                        if (selNetworkId == ObjectId.Null)
                                        {
                                            helperData.myEd.WriteMessage(Environment.NewLine + String.Format(ErrorMessages.ErrorSelectingPipeNetwork, vmEntSelector.SelectedEntityName));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                }
                                }

                            }
                            // check that there is a network found in the drawing
                            if (selNetworkId != ObjectId.Null)
                            {
                                // The network is opened for read in the helper's transaction;
                                // GetPipeIds and GetStructureIds give the ids to copy.
                                var acnetwspl = (Network)selNetworkId.GetObject(OpenMode.ForRead);
                                // As in All mode, each true flag adds its part type, but here
                                // pipeOrStructure adds pipes before structures.
                                if (helperData.pipeOnly == true)
                                {
                                    foreach (ObjectId plId in acnetwspl.GetPipeIds())
                                    {
                                        acSSCollPipePipeStructsSel.Add(plId);
                                        acSSCollPipeStructsSel.Add(plId);
                                    }
                                }

                                if (helperData.structureOnly == true)
                                {
                                    foreach (ObjectId strctId in acnetwspl.GetStructureIds())
                                    {
                                        acSSCollPipePipeStructsSel.Add(strctId);
                                        acSSCollStructStructsSel.Add(strctId);
                                    }
                                }

                                if (helperData.pipeOrStructure == true)
                                {
                                    foreach (ObjectId plId in acnetwspl.GetPipeIds())
                                    {
                                        acSSCollPipePipeStructsSel.Add(plId);
                                        acSSCollPipeStructsSel.Add(plId);
                                    }
                                    foreach (ObjectId strctId in acnetwspl.GetStructureIds())
                                    {
                                        acSSCollPipePipeStructsSel.Add(strctId);
                                        acSSCollStructStructsSel.Add(strctId);
                                    }
                                }
                            }
                            //if network is not selected, quit selection
                            else
                            {
                                helperData.myEd.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                                // A missing network aborts the transaction and returns null rather
                                // than an empty collection.
                                acTrans.Abort();
                                
                                return null;
                            }
                        }

                        // For selection of a Multiple Network Objects
                        if (selMode == SelectionMode.Multiple)
                        {
                            helperDefaultSettingsGeneral.Keyword = Keywords.KeywordMultiple;
                            helperData.selectionMode = selMode;
                            // The pick method matching each true flag runs in turn. Each one
                            // overwrites PipeNetworkToolsGlobals.acSSet, so when more than one
                            // flag is true only the last pick is used below.
                            if (helperData.pipeOnly == true)
                            {
                                //Execute First Selection Sub
                                PickFirstPipesOnly();
                            }

                            if (helperData.structureOnly == true)
                            {
                                //Execute First Selection Sub
                                PickFirstStructuresOnly();
                            }

                            if (helperData.pipeOrStructure == true)
                            {
                                //Execute First Selection Sub
                                PickFirstPipesAndStructures();
                            }

                           
                            // If no a selection set is created, let the transaction and function end
                            if (PipeNetworkToolsGlobals.acSSet != null)
                            {
                                // Convert the selection set to an ObjectIdCollection
                                foreach (var objId in PipeNetworkToolsGlobals.acSSet.GetObjectIds())
                                {
                                    // Every picked object is opened for read. The profile-to-plan
                                    // helper reports through isPlanPart whether it found a plan
                                    // part, and the returned id is opened only when it did.
                                    var ent = (Entity)objId.GetObject(OpenMode.ForRead);
                                    var isPlanPart = false;
                                    var planPartId = GenPipeNetworkFunctions.GetPlanViewPartFromProfilePart(ent, ref isPlanPart);

                                    // Profile view parts are kept separately in acSSObjs, which
                                    // becomes helperData.retProfObjIdColl after the loop over the
                                    // picks.
                                    if (ent.GetType() == typeof(ProfileViewPart))
                                        acSSObjs.Add(objId);

                                    // A pick for which isPlanPart stays false only produces the
                                    // not-required-type message and adds nothing.
                                    if (isPlanPart == true)
                                    {
                                            var ent2 = (Entity)planPartId.GetObject(OpenMode.ForRead);

                                            // Exact runtime types are tested, so with pipeOnly a
                                            // structure that resolves to a plan part is skipped
                                            // without the not-required-type message.
                                            if (helperData.pipeOnly == true && ent2.GetType() == typeof(Pipe))
                                            {
                                                acSSCollPipePipeStructsSel.Add(planPartId);
                                                acSSCollPipeStructsSel.Add(planPartId);
                                            }

                                            if (helperData.structureOnly == true && ent2.GetType() == typeof(Structure))
                                            {
                                                acSSCollPipePipeStructsSel.Add(planPartId);
                                                acSSCollStructStructsSel.Add(planPartId);
                                            }

                                            if (helperData.pipeOrStructure == true)
                                            {
                                                if (ent2.GetType() == typeof(Structure))
                                                {
                                                    acSSCollPipePipeStructsSel.Add(planPartId);
                                                    acSSCollStructStructsSel.Add(planPartId);
                                                }
                                                if (ent2.GetType() == typeof(Pipe))
                                                {
                                                    acSSCollPipePipeStructsSel.Add(planPartId);
                                                    acSSCollPipeStructsSel.Add(planPartId);
                                                }
                                            }
                                    }
                                    else
                                    {
                                        helperData.myEd.WriteMessage(Environment.NewLine + MessageStrings.MessageSelectedObjectNotRequiredType);
                                    }
                                }
                                    // Assigned on every completed Multiple pick, whether or not
                                    // any profile parts were found.
                                    helperData.retProfObjIdColl = acSSObjs;
                            }
                            else
                            {
                                // A null global set from a non-OK prompt aborts the transaction
                                // and returns null.
                                helperData.myEd.WriteMessage(Environment.NewLine + StringResources.CommandCancelled);
                                acTrans.Abort();
                                return null;                              
                            }
                        }

                        // For selection of a Network Object Path
                        if (selMode == SelectionMode.Path)
                        {
                            helperDefaultSettingsGeneral.Keyword = Keywords.KeywordPath;
                            // Path also records its keyword in helperData.kwordname, which the
                            // other modes leave to PrimarySelectionMode.
                            helperData.kwordname = helperDefaultSettingsGeneral.Keyword;
                            helperData.selectionMode = selMode;
                           
                            //Collect the pipe run from the drawing
                            double pipeRunValue = 0d;
                            // A null result leaves all three collections empty. The flow then
                            // reaches the count check, finds fewer than two of each type and
                            // returns the empty combined collection rather than null.
                            var pathResults = GenPipeNetworkFunctions.CollectPipeRun(ref pipeRunValue);

                            if (pathResults is not null)
                            {
                                //Check to see if pipes and structures can come back together
                                if (helperData.pipeOrStructure == false)
                                {
                                    //Pass the result collection to this sub-function which will determine what to do
                                    var outStructCol = new ObjectIdCollection();
                                    var pipeCol = new ObjectIdCollection();
                                    // With only one part type wanted, the run is split into pipes
                                    // and structures. A true return keeps the split lists; a false
                                    // return shows the multiple-network warning and restarts the
                                    // loop.
                                    var isMultiNetwork = GenPipeNetworkFunctions.SeparateCollectionAndPassToDialog(pathResults, helperData.singleNetworkSelection, false, false, false, false, ref pipeCol, ref outStructCol);

                                    if (isMultiNetwork)
                                    {
                                        if (helperData.pipeOnly == true)
                                        {
                                            // Assigning the same collection to both names makes
                                            // them one object, so later changes to the combined
                                            // list also change the pipe list.
                                            acSSCollPipePipeStructsSel = pipeCol;
                                            acSSCollPipeStructsSel = pipeCol;
                                        }

                                        if (helperData.structureOnly == true)
                                        {
                                            acSSCollPipePipeStructsSel = outStructCol;
                                            acSSCollStructStructsSel = outStructCol;
                                        }

                                        // The structure list is handed back as retProfObjIdColl
                                        // whether pipeOnly or structureOnly is set.
                                        helperData.retProfObjIdColl = outStructCol;
                                    }
                                    else
                                    {
                                        //Handle the multinetwork case and prompt user for remedial action
                                        UiUtility.ShowMessageBoxWarning(AppData.AppName, StringResources.WarningSelectionCannotUseMultipleNetworks);
                                        acSSCollPipePipeStructsSel.Dispose();
                                        // continue starts a new pass with fresh collections, so
                                        // the selection mode is chosen again.
                                        continue;
                                    }


                                }
                                else
                                {
                                    //pass the result collection to the appropriate place
                                    acSSCollPipePipeStructsSel = pathResults;

                                    // With both types wanted, the whole run becomes the combined
                                    // list and each id is also filed by exact type into the pipe
                                    // or structure list. Other types stay only in the combined
                                    // list.
                                    foreach (ObjectId objId in pathResults)
                                    {
                                        var ent = (Entity)objId.GetObject(OpenMode.ForRead);
                                        if (ent.GetType() == typeof(Pipe))
                                            acSSCollPipeStructsSel.Add(objId);

                                        if (ent.GetType() == typeof(Structure))
                                            acSSCollStructStructsSel.Add(objId);
                                    }
                                }
                            }

                        }

                        // For selection of a Network Alignment
                        if (selMode == SelectionMode.Alignment)
                        {
                            helperDefaultSettingsGeneral.Keyword = Keywords.KeywordAlignment;
                            helperData.selectionMode = selMode;
                            var allNetworksName = GenPipeNetworkFunctions.GetPipeNetworkNamesInDwg(false);
                            // The alignment prompt settings are taken from the collection with as.
                            // The same variable is passed by ref to the view model and later to
                            // the collector, so the collector sees whatever object the dialog left
                            // in it.
                            var currentSettings = settingsCollection.GetSettingsByType(typeof(Settings.SettingsAlignmentSelectionPrompts)) as Settings.SettingsAlignmentSelectionPrompts;
                            var vmAlgnSelectNetwork = new VmSelectPartsAlongAlignments(ref currentSettings);

                            //clear the collections first
                            vmAlgnSelectNetwork.Alignments.Clear();
                            var allAlgnNames = GenAlignmentFunctions.GetListOfAlignmentsInDwg(false);

                            foreach (var alignment in allAlgnNames)
                            {
                                // Each alignment name becomes a ListItem with a 20 by 20 icon;
                                // network names below get the same treatment.
                                var li = new ListItem
                                {
                                    Text = alignment,
                                    ImageSource = Icons.Alignment,
                                    ImageHeight = 20,
                                    ImageWidth = 20
                                };
                                vmAlgnSelectNetwork.Alignments.Add(li);
                            }

                            vmAlgnSelectNetwork.PipeNetworks.Clear();

                            foreach (var network in allNetworksName)
                            {
                                var li = new ListItem
                                {
                                    Text = network,
                                    ImageSource = Icons.PipeNetwork,
                                    ImageHeight = 20,
                                    ImageWidth = 20
                                };
                                vmAlgnSelectNetwork.PipeNetworks.Add(li);
                            }

                            var dlg = new Dlg_Container(new UcSelectPartsAlongAlignments())
                            {
                                DataContext = vmAlgnSelectNetwork
                            };
                            // ShowModalWindow returns a nullable bool, and only an explicit true
                            // collects parts. Any other result leaves the collections empty, which
                            // ends in the empty-collection return after the count check.
                            var result = Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);

                            if (result.HasValue && result.Value)
                            {
                                // Set up with the current selection set
                                var res = GenPipeNetworkFunctions.CollectAllPipesAndStructuresAlongAlignment(currentSettings);

                                if (helperData.pipeOrStructure == false)
                                {
                                    //Pass the result collection to this sub-function which will determine what to do
                                    var outStructCol = new ObjectIdCollection();
                                    var pipeCol = new ObjectIdCollection();
                                    // Same split and multiple-network handling as in Path mode,
                                    // applied to the parts found along the alignments.
                                    var isMultiNetwork = GenPipeNetworkFunctions.SeparateCollectionAndPassToDialog(res, helperData.singleNetworkSelection, false, false, false, false, ref pipeCol, ref outStructCol);

                                    if (isMultiNetwork)
                                    {
                                        if (helperData.pipeOnly == true)
                                        {
                                            acSSCollPipePipeStructsSel = pipeCol;
                                            acSSCollPipeStructsSel = pipeCol;
                                        }

                                        if (helperData.structureOnly == true)
                                        {
                                            acSSCollPipePipeStructsSel = outStructCol;
                                            acSSCollStructStructsSel = outStructCol;
                                        }

                                        helperData.retProfObjIdColl = outStructCol;
                                    }
                                    else
                                    {
                                        //Handle the multinetwork case and prompt user for remedial action
                                        UiUtility.ShowMessageBoxWarning(AppData.AppName, StringResources.WarningSelectionCannotUseMultipleNetworks);
                                        acSSCollPipePipeStructsSel.Dispose();
                                        continue;
                                    }
                                }
                                else
                                {
                                    //pass the result collection to the appropriate place
                                    acSSCollPipePipeStructsSel = res;

                                    // As in Path mode, ids are filed by exact runtime type; other
                                    // types stay only in the combined list.
                                    foreach (ObjectId objId in res)
                                    {
                                        var ent = (Entity)objId.GetObject(OpenMode.ForRead);
                                        if (ent.GetType() == typeof(Pipe))
                                            acSSCollPipeStructsSel.Add(objId);

                                        if (ent.GetType() == typeof(Structure))
                                            acSSCollStructStructsSel.Add(objId);
                                    }
                                }
                            }
                        }

                        // For opening the settings
                        if (selMode == SelectionMode.Settings)
                        {
                            // Settings opens the settings dialog on the shared settings collection
                            // and then neither breaks nor returns, so the loop runs again and asks
                            // for a mode once more.
                            helperData.selectionMode = selMode;
                            var vmSettings = new VmSettings(settingsCollection, null);
                            var dlg = new Dlg_Container(new UcSettingsTabControl(vmSettings, helperData.SettingsType), vmSettings);
                            Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);
                        }
                        else
                        {
                            // Noresult, which PrimarySelectionMode returns when no keyword
                            // matched, drops the collection so the null branch below unhighlights
                            // and returns null.
                            if (selMode == SelectionMode.Noresult)
                            {
                                acSSCollPipePipeStructsSel = null;
                            }                     
                           helperData.selectionMode = selMode;
                            
                            // Check that a selection set is available
                            if (acSSCollPipePipeStructsSel != null)
                            {
                                // Check to ensure selected networks are not on a locked layer
                                if (GenACADFunctions.IsLayerLocked(helperData.myDwg, acSSCollPipePipeStructsSel))
                                {
                                    GenACADFunctions.UnhighlightAllEntities(acTrans);
                                    helperData.myEd.WriteMessage(Environment.NewLine + ErrorMessages.ErrorNetworkOnLockedLayer);
                                    acTrans.Dispose();
                                    return null;
                                }

                                // Check to ensure collection objects are there
                                else
                                {
                                    // if enough pipes or structures exist, then continue with selection
                                    if (acSSCollPipeStructsSel.Count >= 2 || acSSCollStructStructsSel.Count >= 2)
                                    {

                                        // Highlight selection to provide feedback to user about which pipes were selected
                                        GenACADFunctions.UnhighlightAllEntities(acTrans);
                                        // Earlier highlights are cleared first, so only the parts
                                        // from the current pass stand out.
                                        GenACADFunctions.HighlightSelectedEntities(acTrans, GenPipeNetworkFunctions.GetPartIDs(acSSCollPipePipeStructsSel));

                                        // Select filter/narrowing options
                                        filterMode = YesNo.Yes;
                                        // When filtering prompts are on, the user answers Yes or
                                        // No; otherwise the stored SelectionFiltering value is
                                        // announced and used.
                                        if (settingsGlobals.PromptForSelectionFiltering == true)
                                        {
                                            // Get keyword prompt results
                                            var kwordOpts = new PromptKeywordOptions("");
                                            kwordOpts.Message = Environment.NewLine + PromptStrings.PromptFilterSSbyPart;
                                            kwordOpts.Keywords.Add(Keywords.KeywordYes);
                                            kwordOpts.Keywords.Add(Keywords.KeywordNo);
                                            // The stored FilterKey becomes the default answer if
                                            // it is one of the two keywords; otherwise the first
                                            // one added, Yes, is the default.
                                            if (GenSelectionPrompts.CheckKeyWordListForValue(kwordOpts.Keywords, helperDefaultSettingsGeneral.FilterKey) == true)
                                            {
                                                kwordOpts.Keywords.Default = helperDefaultSettingsGeneral.FilterKey;
                                            }
                                            else
                                            {
                                                kwordOpts.Keywords.Default = kwordOpts.Keywords[0].DisplayName;
                                            }
                                            kwordOpts.AllowNone = false;
                                            var kwordRes = helperData.myDwg.Editor.GetKeywords(kwordOpts);

                                            // Evaluate method response
                                            if (kwordRes.StringResult == Keywords.KeywordYes)
                                            {
                                                filterMode = YesNo.Yes;
                                            }

                                            if (kwordRes.StringResult == Keywords.KeywordNo)
                                            {
                                                filterMode = YesNo.No;
                                            }

                                            helperDefaultSettingsGeneral.FilterKey = kwordRes.StringResult;
                                            helperData.fwordname = kwordRes.StringResult;
                                        }
                                        else
                                        {
                                            // Retrieve the selection filtering settings and check using it
                                            filterMode = settingsGlobals.SelectionFiltering;
                                            // Only the two YesNo values print a message; the
                                            // decision itself comes from
                                            // settingsGlobals.SelectionFiltering.
                                            switch (filterMode)
                                            {
                                                case YesNo.Yes:
                                                    helperData.myEd.WriteMessage(Environment.NewLine + PromptStrings.PromptFilterOffFilter + " ");
                                                    break;

                                                case YesNo.No:
                                                    helperData.myEd.WriteMessage(Environment.NewLine + PromptStrings.PromptFilterOffNoFilter + " ");
                                                    break;
                                            }
                                        }

                                        // Check resulting option
                                        if (filterMode == YesNo.Yes)
                                        {
                                            // With prompting on, the Yes answer is saved as the
                                            // next default; the stored key is not touched when
                                            // prompting is off.
                                            if (settingsGlobals.PromptForSelectionFiltering == true)
                                            {
                                                helperDefaultSettingsGeneral.FilterKey = Keywords.KeywordYes;
                                            }

                                            // Initialize the temp collections
                                            var acSSCollPipesSelF = new ObjectIdCollection();
                                            // The separation call fills these temporary pipe and
                                            // structure lists, and FilterSelection may then
                                            // replace them.
                                            var acSSCollStructsSelF = new ObjectIdCollection();

                                            // Pass selection collection to selection filter render - also return temp structure and pipe collections
                                            var isMultiNetwork = GenPipeNetworkFunctions.SeparateCollectionAndPassToDialog(acSSCollPipePipeStructsSel, helperData.singleNetworkSelection, false, false, true, false, ref acSSCollPipesSelF, ref acSSCollStructsSelF);

                                            if (isMultiNetwork)
                                            {
                                                //pass the selection to the dialog
                                                FilterSelection(acSSCollPipePipeStructsSel, settingsGlobals.FilterPartDescriptionMode, ref acSSCollPipesSelF, ref acSSCollStructsSelF, ref helperData);

                                                // Check again to filter the selection
                                                if (acSSCollPipesSelF.Count > 0 || acSSCollStructsSelF.Count > 0)
                                                {
                                                    // Create a actual selection for the return
                                                    acSSCollPipePipeStructsSel.Clear();
                                                    foreach (ObjectId pls in acSSCollPipesSelF)
                                                        acSSCollPipePipeStructsSel.Add(pls);
                                                    foreach (ObjectId strct in acSSCollStructsSelF)
                                                        acSSCollPipePipeStructsSel.Add(strct);

                                                    // Highlight the new selection
                                                    GenACADFunctions.UnhighlightAllEntities(acTrans);
                                                    GenACADFunctions.HighlightSelectedEntities(acTrans, GenPipeNetworkFunctions.GetPartIDs(acSSCollPipePipeStructsSel));
                                                }
                                                // break leaves the loop with the combined list, so
                                                // the code after the loop stores the filter key
                                                // before returning.
                                                break;
                                            }
                                            else
                                            {
                                                //Handle the multinetwork case and prompt user for remedial action
                                                UiUtility.ShowMessageBoxWarning(AppData.AppName, StringResources.WarningSelectionCannotUseMultipleNetworks);
                                                acSSCollPipePipeStructsSel.Dispose();

                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Declining the filter also breaks out, and the No
                                            // answer is saved after the loop.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //if not enough pipes or structures exist, then unhighlight selection
                                        GenACADFunctions.UnhighlightAllEntities(acTrans);
                                    }

                                    // Reached only when fewer than two of each type were found;
                                    // the combined list is returned as it is, possibly empty.
                                    acTrans.Dispose();
                                    return acSSCollPipePipeStructsSel;
                                }
                            }
                            else
                            {
                                // if pipe and structures both do not exist, then unhighlight selection
                                GenACADFunctions.UnhighlightAllEntities(acTrans);
                                // Reached when the combined list is null, as after Noresult, so
                                // the caller gets null.
                                acTrans.Dispose();
                                return null;
                            }
                        }
                    }

                    // If the filter was declined at the prompt, store the negative filter key
                    if (filterMode == YesNo.No && settingsGlobals.PromptForSelectionFiltering == true)
                    {
                        helperDefaultSettingsGeneral.FilterKey = Keywords.KeywordNo;
                    }

                    // Write the filter key to the helper data
                    helperData.fwordname = helperDefaultSettingsGeneral.FilterKey;

                    // No path commits the transaction, and objects are only opened for read in
                    // this method; the using block disposes it on return.
                    return acSSCollPipePipeStructsSel; 
                }
            }
            else
            {
                // there are no pipe networks in the drawing
                helperData.myEd.WriteMessage(Environment.NewLine + StringResources.NoPipeNetworksInDrawing);
                // Without any pipe network the method returns null without starting a transaction.
                return null;
            }
        }

        //Selection loop Filter
        public static void FilterSelection(ObjectIdCollection selectedPartsCollection, PartDescriptionMode partDescriptionMode, ref ObjectIdCollection filteredPipeCollection, ref ObjectIdCollection filteredStructureCollection, ref SelectionHelperData helperData)
        {
            // The filter view model gets the full combined list and the part description mode
            // taken from the global settings.
            var filterVm = new VmPartFilter(selectedPartsCollection, partDescriptionMode);
            var dlgFilt = new UcFilterPartSelection
            {
                DataContext = filterVm
            };
            var dlg = new Dlg_Container(dlgFilt);

            var result = Application.ShowModalWindow(Application.MainWindow.Handle, dlg, true);

            // A null result, or a dialog closed without true, falls back to the view model's
            // Selected collections; a true result uses its Filtered collections.
            if (result == null || (bool)!result)
            {
                filteredPipeCollection = filterVm.SelectedPipeCollection;
                filteredStructureCollection = filterVm.SelectedStructureCollection;
            }
            else
            {
                // An empty filtered list leaves the caller's list from the separation call
                // unchanged; for example, filtering down to zero structures keeps the structures
                // that were passed in.
                if (filterVm.FilteredPipeCollection.Count > 0)
                    filteredPipeCollection = filterVm.FilteredPipeCollection;

                if (filterVm.FilteredStructureCollection.Count > 0)
                    filteredStructureCollection = filterVm.FilteredStructureCollection;
            }
        }

        //Selection loop Master Selection Mode
        public static SelectionMode PrimarySelectionMode(ref SelectionHelperData helpderData)
        {
            // Initialize the output value
            SelectionMode selmode = SelectionMode.Noresult;


            //Use the settings collection of the helper data
            var defaultSettingsGeneral = (Settings.SettingsGeneral)helpderData.settingsCollection.GetSettingsByType(typeof(Settings.SettingsGeneral));

            // Setup and run the keyword prompts   
            var kwordOpts = new PromptKeywordOptions("");
            // addMessage, set by PrimarySelectionHelper when a stored mode was refused, is placed
            // in front of the prompt text.
            kwordOpts.Message = Environment.NewLine + helpderData.addMessage + PromptStrings.PromptSelectionMode;
            // Keywords are added in a fixed order: All, Network, Multiple, Path, Settings,
            // Alignment. Path is always added, so the list is never empty.
            if (helpderData.allNetworks == true)
                kwordOpts.Keywords.Add(Keywords.KeywordAll);
            if (helpderData.inclNetworkKeyword == true)
                kwordOpts.Keywords.Add(Keywords.KeywordNetwork);
            if (helpderData.inclMultiple == true)
                kwordOpts.Keywords.Add(Keywords.KeywordMultiple);
            kwordOpts.Keywords.Add(Keywords.KeywordPath);
            if (helpderData.inclSettings == true)
                kwordOpts.Keywords.Add(Keywords.KeywordSettings);
            // Alignment is offered only when the drawing has at least one alignment and the
            // command allows it.
            if (GenC3DFunctions.getNumberOfAlignmentsInFile() > 0 && helpderData.inclAlignments == true)
                kwordOpts.Keywords.Add(Keywords.KeywordAlignment);
            try
            {
                // The general settings Keyword becomes the default when it is in the list.
                // Otherwise the first keyword in the list becomes the
                // default. For example, with All and Network excluded and Multiple included, that
                // first keyword is Multiple.
                if (GenSelectionPrompts.CheckKeyWordListForValue(kwordOpts.Keywords, defaultSettingsGeneral.Keyword) == true)
                {
                    kwordOpts.Keywords.Default = defaultSettingsGeneral.Keyword;
                }
                else
                {
                    kwordOpts.Keywords.Default = kwordOpts.Keywords[0].DisplayName;
                }
            }
            catch (ArgumentException exc)
            {
                // Only an ArgumentException with this exact message, and with alignments allowed,
                // sets Alignment as the default. Any other ArgumentException is caught and leaves
                // the default unset.
                if (exc.Message == "Value does not fall within the expected range." && helpderData.inclAlignments == true)
                {
                    kwordOpts.Keywords.Default = Keywords.KeywordAlignment;
                }
            }

            kwordOpts.AllowNone = false;
            // The reply's StringResult is mapped to a mode by exact keyword comparison; Noresult
            // remains when it matches none.
            var kwordRes = helpderData.myDwg.Editor.GetKeywords(kwordOpts);

            // Evaluate method response
            if (kwordRes.StringResult == Keywords.KeywordAll)
            {
                selmode = SelectionMode.All;
            }

            if (kwordRes.StringResult == Keywords.KeywordNetwork)
            {
                selmode = SelectionMode.Network;
            }

            if (kwordRes.StringResult == Keywords.KeywordMultiple)
            {
                selmode = SelectionMode.Multiple;
            }

            if (kwordRes.StringResult == Keywords.KeywordPath)
            {
                selmode = SelectionMode.Path;
            }

            if (kwordRes.StringResult == Keywords.KeywordSettings)
            {
                selmode = SelectionMode.Settings;
            }

            // Alignment alone is compared without regard to case, by upper-casing both sides.
            if (kwordRes.StringResult.ToUpper() == Keywords.KeywordAlignment.ToUpper())
            {
                selmode = SelectionMode.Alignment;
            }

            // kwordname is overwritten only by a non-empty reply, so an empty one keeps the
            // earlier keyword.
            if (kwordRes.StringResult != "")
            {
                helpderData.kwordname = kwordRes.StringResult;
            }

            // The mode is also stored in the helper data; PrimarySelectionHelper stores it again
            // for the branch it runs.
            helpderData.selectionMode = selmode;
            return selmode;
        }
    }   
}
