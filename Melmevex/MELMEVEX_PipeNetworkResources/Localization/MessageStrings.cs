/*
 * Holds constant texts that the commands report to the user. An entry with a documented argument
 * is a composite format string; when passed to string.Format, fewer arguments than its highest
 * index plus one throw a FormatException. Entries without a placeholder are shown as they stand.
 * Several come in Single and Multiple pairs that differ only in grammatical number. Some are
 * lower-case fragments with no full stop, which read correctly only next to other text.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Command-line messages; the comments name the format arguments.</summary>
    public static class MessageStrings
    {
        /// <summary>{0}: slope.</summary>
        public const string MessageAssignedSlopeIsValue = "The assigned slope is {0}.";
        /// <summary>{0}: label number.</summary>
        public const string MessageCrossingCounterNumberExistsDuplicate = "Crossing label number {0} already exists. Use it again";
        /// <summary>
        /// Unlike the crossing messages around it, this carries no placeholder and no full stop, so
        /// it can be used directly without formatting.
        /// </summary>
        public const string MessageCrossingDefaultLabel = "Pipe crossing";
        /// <summary>{0}: layer name.</summary>
        public const string MessageCrossingLayerDoesntExist = "Layer \"{0}\" does not exist; the current layer is used.";
        /// <summary>
        /// Both location messages end without a full stop and take no argument; this one is for the
        /// alignment check and the next is for the surface check.
        /// </summary>
        public const string MessageCrossingLocationNotOnAlignment = "Crossing is not on the alignment";
        public const string MessageCrossingLocationNotOnSurface = "Crossing is not on the surface";
        /// <summary>
        /// A complete sentence with no argument, for a drawing that holds no crossing labels at
        /// all.
        /// </summary>
        public const string MessageCrossingNoLabelsInDrawing = "The drawing has no pipe crossing labels.";
        public const string MessageCrossingOutsideAlignmentPVExtents = "The crossing is outside the extents of the alignment's profile view.";
        /// <summary>{0}: table style name.</summary>
        public const string MessageCrossingTableStyleDoesntExist = "Table style \"{0}\" does not exist; the current table style is used.";
        /// <summary>{0}: number of parts.</summary>
        public const string MessageDarcyUpdates = "Darcy-Weisbach friction values updated on {0} part(s).";
        /// <summary>{0}: elevation, {1}: pipe end, {2}: elevation mode.</summary>
        public const string MessageElevEnteredForPipeAlignMode = "Elevation {0} entered for the pipe {1} {2}.";
        /// <summary>{0}: elevation, {1}: pipe end, {2}: elevation mode.</summary>
        public const string MessageElevationEnteredForPipeEndElevation = "Elevation {0} entered for the pipe {1} {2}";
        /// <summary>
        /// The text states the input rule: a slope is typed as a positive number and the fall comes
        /// from the flow direction, so the user is not meant to type a sign.
        /// </summary>
        public const string MessageEnterSlopeAsPositive = "Enter the slope as a positive value; the flow direction sets which way the pipe falls.";
        /// <summary>{0}: slope.</summary>
        public const string MessageEnteredSlopeIsValue = "The entered slope is {0}.";
        /// <summary>{0}: pipe or structure name.</summary>
        public const string MessageFeatureLineFromPipeName = "Feature line from {0}";
        /// <summary>{0}: number of pipes.</summary>
        public const string MessageFlowRateUpdates = "Flow rate updated on {0} pipe(s).";
        /// <summary>
        /// Lower-case and without a full stop, so it reads correctly only as the tail of a longer
        /// sentence.
        /// </summary>
        public const string MessageForPipeSlopeCommands = "for use by the pipe slope commands";
        /// <summary>{0}: number of parts.</summary>
        public const string MessageHazenWilliamsUpdates = "Hazen-Williams coefficients updated on {0} part(s).";
        /// <summary>{0}: number of pipes.</summary>
        public const string MessageJunctionLossUpdates = "Junction losses updated on {0} pipe(s).";
        /// <summary>{0}: number of parts.</summary>
        public const string MessageManningUpdates = "Manning coefficients updated on {0} part(s).";
        /// <summary>{0}: count.</summary>
        public const string MessageObjectSelectedCountMultiple = "{0} objects selected";
        /// <summary>{0}: count.</summary>
        public const string MessageObjectSelectedCountSingle = "{0} object selected";
        /// <summary>
        /// Another lower-case fragment; it names the failure but has no placeholder for the point
        /// itself.
        /// </summary>
        public const string MessageOutsideProfileView = "the point is outside the profile view";
        /// <summary>
        /// Completion notices without arguments: this one also mentions structures, and the next
        /// mentions only pipe elevations.
        /// </summary>
        public const string MessagePipeElevsStructsUpdated = "Pipe elevations and structures updated";
        public const string MessagePipeElevsUpdated = "Pipe elevations updated";
        /// <summary>{0}: elevation mode, {1}: elevation.</summary>
        public const string MessagePipeEndElevation = "Pipe end {0} elevation: {1}";
        /// <summary>{0}: slope, {1}: held end.</summary>
        public const string MessagePipeSlopeAndStructuresUpdated = "Pipe slope set to {0} holding the {1}; the connected structures were updated.";
        /// <summary>
        /// Plural tail with no count placeholder, so a count goes in front of it; for example, 3
        /// gives "3 pipes were assigned the slope". The next entry is the singular form, for a
        /// count of 1.
        /// </summary>
        public const string MessagePipeSlopeAssignedMultiple = "pipes were assigned the slope";
        public const string MessagePipeSlopeAssignedSingle = "pipe was assigned the slope";
        /// <summary>{0}: slope, {1}: held end.</summary>
        public const string MessagePipeSlopeUpdated = "Pipe slope set to {0} holding the {1}.";
        /// <summary>{0}: number of pipes, {1}: slope in percent, {2}: number of structures.</summary>
        public const string MessagePipeSlopeUpdatedStructuresAdjusted = "{0} pipe(s) set to a slope of {1}%; {2} structure(s) adjusted.";
        /// <summary>{0}: pipe name, {1}: slope in percent.</summary>
        public const string MessagePipeUpdatedToPresetSlopeValue = "Pipe {0} set to its assigned slope of {1}%.";
        /// <summary>{0}: number of pipes.</summary>
        public const string MessageReturnPeriodUpdates = "Values updated on {0} pipe(s).";
        /// <summary>
        /// Begins a run of fixed rejection sentences, one for each expected object type; each ends
        /// in a full stop and takes no argument.
        /// </summary>
        public const string MessageSelectedObjectNotAlignment = "The selected object is not an alignment.";
        public const string MessageSelectedObjectNotPipe = "The selected object is not a pipe.";
        public const string MessageSelectedObjectNotPipePartProfile = "The selected object is not a pipe in a profile view.";
        public const string MessageSelectedObjectNotPipePlan = "The selected object is not a pipe in plan.";
        /// <summary>
        /// Differs from MessageSelectedObjectNotPipe only by asking the user to select again.
        /// </summary>
        public const string MessageSelectedObjectNotPipeReselect = "The selected object is not a pipe; select again.";
        public const string MessageSelectedObjectNotPipeStructure = "The selected object is not a pipe or a structure.";
        public const string MessageSelectedObjectNotProfileView = "The selected object is not a profile view.";
        /// <summary>
        /// Names no type, so it fits a check whose expected type has no specific message here.
        /// </summary>
        public const string MessageSelectedObjectNotRequiredType = "The selected object is not of the required type.";
        public const string MessageSelectedObjectNotStructure = "The selected object is not a structure.";
        public const string MessageSelectedObjectNotSurface = "The selected object is not a surface.";
        public const string MessageSelectedObjectNotSurfaceOrProfile = "The selected object is not a surface or a profile.";
        /// <summary>{0}: count.</summary>
        public const string MessageSelectedPipeNetworkCountMultiple = "{0} pipe networks selected";
        /// <summary>{0}: count.</summary>
        public const string MessageSelectedPipeNetworkCountSingle = "{0} pipe network selected";
        /// <summary>{0}: the direction (horizontal or vertical keyword).</summary>
        public const string MessageSelectedPointOutsideProfileView = "The selected point is outside the profile view ({0}); select again.";
        /// <summary>
        /// Full sentence for a selection that, by its own wording, holds too few pipes: one pipe or
        /// none.
        /// </summary>
        public const string MessageSelectionMustHaveMultiplePipes = "The selection must hold more than one pipe.";
        /// <summary>{0}: selection mode.</summary>
        public const string MessageSelectionPromptChange = "using the {0} selection mode";
        /// <summary>
        /// Lower-case fragment without arguments; it is the default counterpart of
        /// MessageSelectionPromptChange, which names the mode through its placeholder.
        /// </summary>
        public const string MessageSelectionPromptDefault = "using the default selection mode";
        /// <summary>
        /// Plain statement with no argument and no full stop.
        /// </summary>
        public const string MessageSelectionPromptsOff = "Selection prompts are off";
        /// <summary>{0}: selection mode.</summary>
        public const string MessageSelectionTypeNotAllowed = "The {0} selection mode is not allowed here";
        /// <summary>
        /// A notice and a request joined by a semicolon, with no argument.
        /// </summary>
        public const string MessageServiceNoSavedSlopeEnter = "The service pipe has no saved slope; enter a slope";
        /// <summary>{0}: number of service pipes.</summary>
        public const string MessageServicePipeElevationUpdatedToMainMultiple = "{0} service pipes were set to the main's elevation.";
        /// <summary>{0}: number of service pipes.</summary>
        public const string MessageServicePipeElevationUpdatedToMainSingle = "{0} service pipe was set to the main's elevation.";
        /// <summary>
        /// Plural tail with no count placeholder, paired with the singular entry after it, in the
        /// same pattern as the slope messages.
        /// </summary>
        public const string MessageSkipAssignedMultiple = "structures were set to be skipped";
        public const string MessageSkipAssignedSingle = "structure was set to be skipped";
        /// <summary>
        /// Same plural and singular pattern; for example, a count of 2 written first gives "2
        /// structures were assigned the drop".
        /// </summary>
        public const string MessageStructDropValueAssignedMultiple = "structures were assigned the drop";
        public const string MessageStructDropValueAssignedSingle = "structure was assigned the drop";
        /// <summary>
        /// A single word with no placeholder, so the text does not say what was converted.
        /// </summary>
        public const string MessageStyleConverted = "Converted";
        /// <summary>{0}: number of structures.</summary>
        public const string MessageSumpDepthUpdates = "Sump depths updated on {0} structure(s).";
        /// <summary>
        /// Holds no placeholder or separator for the length, so the value itself is not part of
        /// this text.
        /// </summary>
        public const string MessageTotalPipeLengthRun = "Total pipe length of the run";
        /// <summary>
        /// Plain notice with no argument.
        /// </summary>
        public const string MessageUnableToLocateExe = "Unable to locate the licensing utility.";
        /// <summary>{0}: the new version.</summary>
        public const string MessageUpdatesNewVersion = "Version {0} is available.";
    }
}
