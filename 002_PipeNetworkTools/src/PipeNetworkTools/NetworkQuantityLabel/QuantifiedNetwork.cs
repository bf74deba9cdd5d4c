using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using FlexLicense;

namespace PipeNetworkTools.NetworkQuantityLabel
{
    /// <summary>
    /// The selected parts of one network and their quantities: pipes grouped by size and material
    /// (count, total length), other parts grouped by kind (count).
    /// </summary>
    public class QuantifiedNetwork : UI.ViewModels.ObservableObject
    {
        private readonly List<QuantifiedPart> parts = new List<QuantifiedPart>();
        private bool isIncluded = true;

        public QuantifiedNetwork(ObjectId networkId, FlexAppData appData)
        {
            NetworkId = networkId;
            Name = GenPipeNetworkFunctions.GetNetworkName(networkId) ?? "";
        }

        public ObjectId NetworkId { get; }

        public string Name { get; }

        public IReadOnlyList<QuantifiedPart> Parts => parts;

        /// <summary>Whether the network's quantities go into the label.</summary>
        public bool IsIncluded
        {
            get => isIncluded;
            set => Set(ref isIncluded, value);
        }

        public List<PipeQuantity> PipeQuantities => parts.Where(p => p.IsPipe)
            .GroupBy(p => new { p.Size, p.Material })
            .Select(g => new PipeQuantity(g.Key.Size, g.Key.Material, g.Count(), g.Sum(p => p.Length)))
            .OrderBy(q => q.Size).ThenBy(q => q.Material).ToList();

        public List<StructureQuantity> StructureQuantities => parts.Where(p => !p.IsPipe)
            .GroupBy(p => p.Size)
            .Select(g => new StructureQuantity(g.Key, g.Count()))
            .OrderBy(q => q.Kind).ToList();

        /// <summary>Adds a part once; a part already added is ignored.</summary>
        public void Add(QuantifiedPart part)
        {
            if (part == null || parts.Any(p => p.PartId == part.PartId))
            {
                return;
            }
            parts.Add(part);
            OnPropertyChanged(nameof(Parts));
        }
    }

    public class PipeQuantity
    {
        public PipeQuantity(string size, string material, int count, double length)
        {
            Size = size;
            Material = material;
            Count = count;
            Length = length;
        }

        public string Size { get; }
        public string Material { get; }
        public int Count { get; }
        public double Length { get; }
    }

    public class StructureQuantity
    {
        public StructureQuantity(string kind, int count)
        {
            Kind = kind;
            Count = count;
        }

        public string Kind { get; }
        public int Count { get; }
    }
}
