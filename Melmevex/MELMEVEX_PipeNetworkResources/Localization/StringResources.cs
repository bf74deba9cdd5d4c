/*
 * Holds constant texts for a cancelled command, an unconnected part, a drawing with no pipe
 * networks, a missing structure and two warnings. None has a placeholder, so each is shown exactly
 * as written.
 */
namespace MELMEVEX_PipeNetworkResources.Localization
{
    public static class StringResources
    {
        public const string CommandCancelled = "Command cancelled.";
        public const string GeneralNotConnected = "Not connected";
        public const string NoPipeNetworksInDrawing = "The drawing has no pipe networks.";
        public const string NullStructure = "<No structure>";
        public const string WarningNotImplementedForFlexSegPipe = "Flexible segmented pipes are not supported; the pipe is skipped.";
        public const string WarningSelectionCannotUseMultipleNetworks = "The selection holds parts of more than one pipe network; select parts of one network only.";
    }
}
