using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using FlexLicense;
using PipeNetworkTools.NetworkQuantityLabel;
using Settings;

namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>
    /// The quantities of the selected networks and how they go into the drawing: as MText (style,
    /// layer, height) or as a table (style, layer). Accept writes the choices back to the section.
    /// </summary>
    public class VmPipeNetworkQuantities : VmBase
    {
        private const string MTextOutput = "MText";
        private const string TableOutput = "Table";
        private bool insertAsMText;
        private bool insertAsTable;
        private string labelStyle;
        private string labelLayer;
        private double labelHeight;
        private string tableStyle;
        private string tableLayer;

        public VmPipeNetworkQuantities(SettingsNetworkQuantityLbl settings, FlexAppData appData)
        {
            Settings = settings;
            Title = appData?.AppName ?? "";
            insertAsTable = settings.LabelOutputObject == TableOutput;
            insertAsMText = !insertAsTable;
            labelStyle = settings.LabelStyle;
            labelLayer = settings.LabelLayer;
            labelHeight = settings.LabelHeight;
            tableStyle = settings.TableStyle;
            tableLayer = settings.TableLayer;
            QuantifiedNetworks.CollectionChanged += NetworksChanged;
        }

        public SettingsNetworkQuantityLbl Settings { get; }

        public ObservableCollection<QuantifiedNetwork> QuantifiedNetworks { get; } = new ObservableCollection<QuantifiedNetwork>();

        public bool InsertAsMText
        {
            get => insertAsMText;
            set
            {
                if (Set(ref insertAsMText, value) && value)
                {
                    InsertAsTable = false;
                }
            }
        }

        public bool InsertAsTable
        {
            get => insertAsTable;
            set
            {
                if (Set(ref insertAsTable, value) && value)
                {
                    InsertAsMText = false;
                }
            }
        }

        public string LabelStyle { get => labelStyle; set => Set(ref labelStyle, value); }

        public string LabelLayer { get => labelLayer; set => Set(ref labelLayer, value); }

        public double LabelHeight { get => labelHeight; set => Set(ref labelHeight, value); }

        public string TableStyle { get => tableStyle; set => Set(ref tableStyle, value); }

        public string TableLayer { get => tableLayer; set => Set(ref tableLayer, value); }

        /// <summary>Networks that are included and have selected parts.</summary>
        public IEnumerable<QuantifiedNetwork> OutputNetworks => QuantifiedNetworks.Where(n => n.IsIncluded && n.Parts.Count > 0);

        /// <summary>
        /// The MText contents (paragraphs separated by \P): per network its name, then one line per
        /// pipe size and material ("count x size material, length") and per structure kind ("count x kind").
        /// </summary>
        public string Output
        {
            get
            {
                var lines = new List<string>();
                foreach (QuantifiedNetwork network in OutputNetworks)
                {
                    if (lines.Count > 0)
                    {
                        lines.Add("");
                    }
                    lines.Add(network.Name);
                    foreach (PipeQuantity pipe in network.PipeQuantities)
                    {
                        lines.Add(string.Format(CultureInfo.CurrentCulture, "{0} x {1}, {2}", pipe.Count, string.Join(" ", new[] { pipe.Size, pipe.Material }.Where(t => t.Length > 0)), Formatting.CorrectPrecision(pipe.Length, 2)));
                    }
                    foreach (StructureQuantity structure in network.StructureQuantities)
                    {
                        lines.Add(string.Format(CultureInfo.CurrentCulture, "{0} x {1}", structure.Count, structure.Kind));
                    }
                }
                return string.Join("\\P", lines);
            }
        }

        /// <summary>Output as plain lines, for the dialog's preview.</summary>
        public string OutputPreview => Output.Replace("\\P", "\n");

        /// <summary>
        /// The table's rows: a header, then per network one row per pipe group (network, size,
        /// material, count, length) and per structure kind (network, kind, "", count, "").
        /// </summary>
        public List<string[]> TabulateData()
        {
            var rows = new List<string[]> { new[] { "Network", "Part", "Material", "Count", "Length" } };
            foreach (QuantifiedNetwork network in OutputNetworks)
            {
                foreach (PipeQuantity pipe in network.PipeQuantities)
                {
                    rows.Add(new[] { network.Name, pipe.Size, pipe.Material, pipe.Count.ToString(CultureInfo.CurrentCulture), Formatting.CorrectPrecision(pipe.Length, 2) });
                }
                foreach (StructureQuantity structure in network.StructureQuantities)
                {
                    rows.Add(new[] { network.Name, structure.Kind, "", structure.Count.ToString(CultureInfo.CurrentCulture), "" });
                }
            }
            return rows;
        }

        public override bool Accept()
        {
            if (InsertAsMText && LabelHeight <= 0)
            {
                ValidationMessage = "The text height must be greater than 0.";
                return false;
            }
            Settings.LabelOutputObject = InsertAsTable ? TableOutput : MTextOutput;
            Settings.LabelStyle = LabelStyle;
            Settings.LabelLayer = LabelLayer;
            Settings.LabelHeight = LabelHeight;
            Settings.TableStyle = TableStyle;
            Settings.TableLayer = TableLayer;
            return base.Accept();
        }

        private void NetworksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (QuantifiedNetwork network in e.NewItems?.OfType<QuantifiedNetwork>() ?? Enumerable.Empty<QuantifiedNetwork>())
            {
                network.PropertyChanged += NetworkChanged;
            }
            NetworkChanged(sender, null);
        }

        private void NetworkChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Output));
            OnPropertyChanged(nameof(OutputPreview));
        }
    }
}
