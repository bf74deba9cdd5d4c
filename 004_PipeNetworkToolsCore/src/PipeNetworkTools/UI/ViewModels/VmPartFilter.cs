/*
 * Sorts a part selection by description and lets the user keep only some descriptions. The
 * constructor reads each selected id once, keeps pipes and structures in two lists of (id,
 * description) pairs, and builds one PartFilterRow per distinct description with its counts. The
 * view ticks rows through IsChecked. Accept only checks that a row is ticked. The Filtered
 * collections rebuild the ticked set on every read, so they follow the check boxes as they are
 * when read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Settings.Enums;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// Filters selected parts by their description (as the mode names it): one row per distinct
    /// description with its pipe and structure counts; the checked rows' parts are kept.
    /// </summary>
    public class VmPartFilter : VmBase
    {
        /// <summary>
        /// Pairs keep selection order. An id listed twice in the selection is stored twice, counted
        /// twice and returned twice.
        /// </summary>
        private readonly List<KeyValuePair<ObjectId, string>> pipes = new List<KeyValuePair<ObjectId, string>>();
        private readonly List<KeyValuePair<ObjectId, string>> structures = new List<KeyValuePair<ObjectId, string>>();

        public VmPartFilter(ObjectIdCollection selectedParts, PartDescriptionMode partDescriptionMode)
        {
            Title = "Filter selection";
            // A null selection counts as empty, so there are no rows and Accept can never succeed.
            foreach (ObjectId id in selectedParts ?? new ObjectIdCollection())
            {
                // Each id gets its own short transaction on the id's own database. Ids that do not
                // open as a Part add nothing.
                using (Transaction tr = id.Database.TransactionManager.StartTransaction())
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is Part part)
                    {
                        // Anything that is a Part but not a Pipe goes to the structures list.
                        var entry = new KeyValuePair<ObjectId, string>(id, Describe(part, partDescriptionMode));
                        (part is Pipe ? pipes : structures).Add(entry);
                    }
                    tr.Commit();
                }
            }
            // Example: pipes "A", "B", "A" and one structure "B" give row A with 2 pipes and 0
            // structures, then row B with 1 pipe and 1 structure. Parts with no description share
            // the "" row, which sorts first.
            foreach (string description in pipes.Concat(structures).Select(p => p.Value).Distinct().OrderBy(d => d))
            {
                Descriptions.Add(new PartFilterRow(description, pipes.Count(p => p.Value == description), structures.Count(p => p.Value == description)));
            }
        }

        public ObservableCollection<PartFilterRow> Descriptions { get; } = new ObservableCollection<PartFilterRow>();

        /// <summary>All selected pipes.</summary>
        public ObjectIdCollection SelectedPipeCollection => Ids(pipes, null);

        /// <summary>All selected structures.</summary>
        public ObjectIdCollection SelectedStructureCollection => Ids(structures, null);

        /// <summary>Selected pipes whose description is checked.</summary>
        public ObjectIdCollection FilteredPipeCollection => Ids(pipes, Checked());

        /// <summary>Selected structures whose description is checked.</summary>
        public ObjectIdCollection FilteredStructureCollection => Ids(structures, Checked());

        public override bool Accept()
        {
            if (!Descriptions.Any(d => d.IsChecked))
            {
                ValidationMessage = "Check at least one description.";
                return false;
            }
            return base.Accept();
        }

        private HashSet<string> Checked()
        {
            // Built anew on each call from the rows' current check state.
            return new HashSet<string>(Descriptions.Where(d => d.IsChecked).Select(d => d.Description));
        }

        private static ObjectIdCollection Ids(List<KeyValuePair<ObjectId, string>> parts, HashSet<string> descriptions)
        {
            var ids = new ObjectIdCollection();
            // A null set means no filter, which is how the Selected collections return every part.
            foreach (KeyValuePair<ObjectId, string> part in parts.Where(p => descriptions == null || descriptions.Contains(p.Value)))
            {
                ids.Add(part.Key);
            }
            return ids;
        }

        private static string Describe(Part part, PartDescriptionMode mode)
        {
            switch (mode)
            {
                case PartDescriptionMode.PartSizeName:
                    // Null names map to "", so they group with empty ones.
                    return part.PartSizeName ?? "";
                case PartDescriptionMode.PartFamilyName:
                    return GenPipeNetworkFunctions.GetFamilyNameFromId(part.PartFamilyId) ?? "";
                // Covers the description mode and any other mode value.
                default:
                    return part.Description ?? "";
            }
        }
    }

    /// <summary>A description of the filter with how many selected pipes and structures have it.</summary>
    public class PartFilterRow : ObservableObject
    {
        private bool isChecked;

        public PartFilterRow(string description, int pipeCount, int structureCount)
        {
            Description = description;
            PipeCount = pipeCount;
            StructureCount = structureCount;
        }

        public string Description { get; }

        public int PipeCount { get; }

        public int StructureCount { get; }

        /// <summary>
        /// Rows start unticked. Set raises the change, so the grid's check box and this value stay
        /// in step.
        /// </summary>
        public bool IsChecked { get => isChecked; set => Set(ref isChecked, value); }
    }
}
