/*
 * Holds the English error texts of the pipe network tools as constants. Some are complete
 * sentences, some end in ": " so that more text can be appended, and those containing {0} or {1}
 * are format strings whose arguments are named in their summaries.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    /// <summary>Error texts; the comments name the format arguments.</summary>
    public static class ErrorMessages
    {
        public const string ErrorCantConvertArcToFeatureLine = "An arc could not be converted to a feature line.";
        /// <summary>
        /// The trailing ": " leaves room for appended detail, as it does in ErrorCreatingSite
        /// below.
        /// </summary>
        public const string ErrorCreatingMLeader = "Error creating the multileader: ";
        public const string ErrorCreatingSite = "Error creating the site: ";
        /// <summary>{0}: end part name, {1}: start part name.</summary>
        public const string ErrorEndPartNotInSameNetworkAsStartReselect = "{0} is not in the same pipe network as {1}; select the end part again.";
        /// <summary>{0}: end part name, {1}: start part name.</summary>
        public const string ErrorEndPartSameAsStartPartReselect = "The end part {0} is the start part {1}; select the end part again.";
        /// <summary>
        /// States the fault itself, while ErrorTitleFoundDisconnectedPipe below tells the user what
        /// to do about it.
        /// </summary>
        public const string ErrorGapInPipeRun = "The selected parts are not connected: the pipe run has a gap.";
        /// <summary>
        /// This text and ErrorSettingElevationsFromCurvedPipe end without a full stop, unlike the
        /// other complete sentences here.
        /// </summary>
        public const string ErrorGettingSourceGeometry = "The source geometry could not be read";
        /// <summary>{0}: number of labels, {1}: layer name.</summary>
        public const string ErrorInvalidCrossingsConvertedFromOldData = "{0} crossing label(s) of older data were not valid and were moved to layer \"{1}\".";
        /// <summary>{0}: layer name.</summary>
        public const string ErrorLayerNotFound = "Layer \"{0}\" was not found.";
        /// <summary>{0}: object kind.</summary>
        public const string ErrorNameIllegalCharacters = "The {0} name holds characters that are not allowed.";
        /// <summary>{0}: object kind.</summary>
        public const string ErrorNameTooLong = "The {0} name is too long.";
        /// <summary>
        /// Texts without braces can be shown directly and need no formatting.
        /// </summary>
        public const string ErrorNeedSelectMultiplePipes = "Select more than one pipe.";
        public const string ErrorNetworkOnLockedLayer = "The pipe network is on a locked layer.";
        public const string ErrorNotImplementedFlexPipe = "Flexible pipes are not supported.";
        /// <summary>{0}: pipe name.</summary>
        public const string ErrorPipeEndNotOnSurface = "The end of pipe {0} is not on the surface.";
        /// <summary>{0}: pipe name.</summary>
        public const string ErrorPipeStartNotOnSurface = "The start of pipe {0} is not on the surface.";
        public const string ErrorRenameObject = "The object could not be renamed.";
        /// <summary>{0}: pipe network name.</summary>
        public const string ErrorSelectingPipeNetwork = "Pipe network \"{0}\" could not be selected.";
        public const string ErrorSelectingStartPart = "No start part was selected.";
        public const string ErrorSettingElevationsFromCurvedPipe = "Elevations cannot be set from a curved pipe";
        /// <summary>{0}: site name.</summary>
        public const string ErrorSiteNotFoundFLSiteless = "Site \"{0}\" was not found; the feature line is created without a site.";
        /// <summary>
        /// This text and the next differ only in whether pipe sizes are named.
        /// </summary>
        public const string ErrorStartEndElevationsConflictAssignedSlopes = "The start and end elevations conflict with the assigned slopes.";
        public const string ErrorStartEndElevationsConflictAssignedSlopesAndSizes = "The start and end elevations conflict with the assigned slopes and pipe sizes.";
        /// <summary>
        /// Its text is an instruction to the user, unlike ErrorGapInPipeRun, which states the gap.
        /// </summary>
        public const string ErrorTitleFoundDisconnectedPipe = "Connect the parts of the run, or select parts that are connected.";
    }
}
