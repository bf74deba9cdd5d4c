/*
 * Holds the constant texts shown when a command asks the user to pick an object, pick a point or
 * enter a value. Most end with neither a colon nor a space. The start and end pipe or structure
 * picks, the inherited-elevation pick and the profile view point pick end in ": ", so they can be
 * shown as they stand. Three entries carry format placeholders, which their own comments describe.
 * When one of these is passed to string.Format, every index up to the highest needs an argument.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Prompt texts; the comments name the format arguments.</summary>
    public static class PromptStrings
    {
        public const string PromptConnectionPipeElevAdjustment = "Enter the elevation adjustment for the connecting pipe";
        public const string PromptEnterForDialog = "Enter for a list";
        /// <summary>{0}: pipe end, {1}: elevation mode.</summary>
        public const string PromptEnterPipeEndElevation = "Enter the pipe {0} {1} elevation";
        public const string PromptEnterSlope = "Enter the slope";
        public const string PromptEnterStructureDrop = "Enter the structure drop";
        public const string PromptEnteredSlopeNoMatchAssignedSlopeContinue = "The entered slope differs from the slope assigned to the pipe. Use which slope";
        /// <summary>
        /// These two prompts end in a full stop because they report the filter setting rather than
        /// ask; there is one text for each state of the filter.
        /// </summary>
        public const string PromptFilterOffFilter = "Selection filter prompts are off; the selection is filtered by part.";
        public const string PromptFilterOffNoFilter = "Selection filter prompts are off; the selection is not filtered.";
        public const string PromptFilterSSbyPart = "Filter the selection by part";
        public const string PromptPickTableInsertionPoint = "Pick the table insertion point";
        public const string PromptSelectAlignment = "Select an alignment";
        public const string PromptSelectCrossingLabels = "Select pipe crossing labels";
        public const string PromptSelectEndPipeStructure = "Select the end pipe or structure: ";
        public const string PromptSelectMode = "Select a mode";
        public const string PromptSelectNetwork = "Select a pipe network";
        /// <summary>
        /// This prompt and the next differ only in whether the end picked near is held or changed.
        /// </summary>
        public const string PromptSelectPipeEndForHold = "Select the pipe near the end to hold";
        public const string PromptSelectPipeEndForMod = "Select the pipe near the end to change";
        /// <summary>
        /// The plural form; PromptsSelectPipeOrStructureSingle, named with the extra "s", is the
        /// one-object form of the same request.
        /// </summary>
        public const string PromptSelectPipeOrStructureMultiple = "Select pipes or structures";
        /// <summary>{0}: elevation mode.</summary>
        public const string PromptSelectPipeToInheritElev = "Select a pipe to take the {0} elevation from: ";
        public const string PromptSelectPipes = "Select pipes";
        /// <summary>{0}: pipe end, {1}: elevation mode.</summary>
        public const string PromptSelectPointInProfileView = "Pick the pipe {0} {1} point in the profile view: ";
        public const string PromptSelectProfileView = "Select a profile view";
        public const string PromptSelectRuleSet = "Select a rule set";
        public const string PromptSelectServicePipes = "Select service pipes";
        public const string PromptSelectStartPipeStructure = "Select the start pipe or structure: ";
        public const string PromptSelectStructures = "Select structures";
        public const string PromptSelectSurface = "Select a surface";
        /// <summary>
        /// A bare caption with no verb, unlike the full request sentences around it.
        /// </summary>
        public const string PromptSelectionMode = "Selection mode";
        public const string PromptsSelectPipeOrStructureSingle = "Select a pipe or structure";
    }
}
