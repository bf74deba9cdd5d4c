/*
 * Edits the band settings for choosing parts along alignments. The constructor copies every value
 * of the settings object into its own fields, and the view edits only those fields. Accept first
 * checks that at least one alignment and one network are picked and that no offset is negative.
 * Only then does it copy the fields back and turn the picked names into ids. The Alignments and
 * PipeNetworks lists start empty here, so they must be filled before the dialog is shown, or
 * Accept always fails.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Settings;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Chooses alignments and networks and the band along the alignments in which their parts are
    /// taken. Accept writes the choice into the settings object the caller passed.
    /// </summary>
    public class VmSelectPartsAlongAlignments : VmBase
    {
        /// <summary>
        /// Working copies of the settings, so a cancelled dialog leaves the caller's settings
        /// unchanged.
        /// </summary>
        private double offsetLeft;
        private double offsetRight;
        private double offsetStart;
        private double offsetEnd;
        private bool pipeLocateCoords;
        private bool pipeLocateCoordsInsideConstraints;
        private bool pipeLocateCross;
        private bool locateStructures;

        /// <summary>
        /// Through ref, a null argument is replaced in the caller's own variable by the new default
        /// object.
        /// </summary>
        public VmSelectPartsAlongAlignments(ref SettingsAlignmentSelectionPrompts settings)
        {
            // A command whose settings hold no section gets the defaults, handed back to the caller.
            settings = settings ?? new SettingsAlignmentSelectionPrompts();
            // The same object the caller holds, so Accept changes the caller's settings in place.
            Settings = settings;
            Title = "Select parts along alignments";
            offsetLeft = settings.OffsetLeft;
            offsetRight = settings.OffsetRight;
            offsetStart = settings.OffsetStart;
            offsetEnd = settings.OffsetEnd;
            pipeLocateCoords = settings.PipeLocateCoords;
            pipeLocateCoordsInsideConstraints = settings.PipeLocateCoordsInsideConstraints;
            pipeLocateCross = settings.PipeLocateCross;
            locateStructures = settings.LocateStructures;
        }

        public SettingsAlignmentSelectionPrompts Settings { get; }

        public ObservableCollection<ListItem> Alignments { get; } = new ObservableCollection<ListItem>();

        public ObservableCollection<ListItem> PipeNetworks { get; } = new ObservableCollection<ListItem>();

        public double OffsetLeft { get => offsetLeft; set => Set(ref offsetLeft, value); }

        public double OffsetRight { get => offsetRight; set => Set(ref offsetRight, value); }

        public double OffsetStart { get => offsetStart; set => Set(ref offsetStart, value); }

        public double OffsetEnd { get => offsetEnd; set => Set(ref offsetEnd, value); }

        public bool PipeLocateCoords { get => pipeLocateCoords; set => Set(ref pipeLocateCoords, value); }

        public bool PipeLocateCoordsInsideConstraints { get => pipeLocateCoordsInsideConstraints; set => Set(ref pipeLocateCoordsInsideConstraints, value); }

        public bool PipeLocateCross { get => pipeLocateCross; set => Set(ref pipeLocateCross, value); }

        public bool LocateStructures { get => locateStructures; set => Set(ref locateStructures, value); }

        public override bool Accept()
        {
            // Both checks run before anything is written, so a failed Accept writes nothing.
            if (!Alignments.Any(a => a.IsSelected) || !PipeNetworks.Any(n => n.IsSelected))
            {
                ValidationMessage = "Select at least one alignment and one pipe network.";
                return false;
            }
            // Zero passes: a band of width zero on one side is allowed.
            if (OffsetLeft < 0 || OffsetRight < 0 || OffsetStart < 0 || OffsetEnd < 0)
            {
                ValidationMessage = "The offsets cannot be negative.";
                return false;
            }
            Settings.OffsetLeft = OffsetLeft;
            Settings.OffsetRight = OffsetRight;
            Settings.OffsetStart = OffsetStart;
            Settings.OffsetEnd = OffsetEnd;
            Settings.PipeLocateCoords = PipeLocateCoords;
            Settings.PipeLocateCoordsInsideConstraints = PipeLocateCoordsInsideConstraints;
            Settings.PipeLocateCross = PipeLocateCross;
            Settings.LocateStructures = LocateStructures;
            // The old id list is cleared, so the result holds only this dialog's picks. A picked
            // name that finds no alignment is dropped without a message, so the list can be
            // shorter than the picks, or even empty.
            Settings.SelectedAlignmentIds.Clear();
            foreach (ListItem alignment in Alignments.Where(a => a.IsSelected))
            {
                bool found = false;
                // Both the found flag and a non-null id are required before the id is kept.
                ObjectId id = GenAlignmentFunctions.GetAlignIdByName(alignment.Text, ref found);
                if (found && !id.IsNull)
                {
                    Settings.SelectedAlignmentIds.Add(id);
                }
            }
            // Same rule as for alignments: the list is cleared, and names that resolve to a null
            // id are left out.
            Settings.SelectedNetworkIds.Clear();
            foreach (ListItem network in PipeNetworks.Where(n => n.IsSelected))
            {
                ObjectId id = GenPipeNetworkFunctions.GetPipeNetworkIdByName(network.Text);
                if (!id.IsNull)
                {
                    Settings.SelectedNetworkIds.Add(id);
                }
            }
            return base.Accept();
        }
    }
}
