using System;
using System.Collections.Generic;
using System.Globalization;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Styles;

namespace CysaVia
{
    /// <summary>
    /// A crossing label style: the label text with its property codes, the multileader style,
    /// layer, colour and rotation of the label, and the view it is meant for. Stored as
    /// "Key=value" texts (see CollectibleBase.ToXRecord).
    /// </summary>
    public class CrossingLabelStyle : CollectibleBase, ICrossingLabelStyle
    {
        private string _labelContent = "";
        private string _acadObjectStyleName = "Standard";
        private string _labelLayerName = "0";
        private string _color = "ByLayer";
        private double _labelRotation;
        private StyleType _styleType = StyleType.Plan;

        public CrossingLabelStyle()
        {
            _collectiblesParentKey = "Melmevex_PipeCrossingLabelStyles";
        }

        /// <summary>Rebuilds a stored style; unknown keys are skipped.</summary>
        public CrossingLabelStyle(List<KeyValuePair<string, object>> data) : this()
        {
            foreach (var kvp in data)
            {
                string value = kvp.Value?.ToString() ?? "";
                switch (kvp.Key)
                {
                    case "ID": ID = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Name": Name = value; break;
                    case "Description": Description = value; break;
                    case "LabelContent": _labelContent = value; break;
                    case "AcadObjectStyleName": _acadObjectStyleName = value; break;
                    case "LabelLayerName": _labelLayerName = value; break;
                    case "Color": _color = value; break;
                    case "LabelRotation": _labelRotation = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "StyleType": _styleType = (StyleType)Enum.Parse(typeof(StyleType), value); break;
                }
            }
        }

        /// <summary>The label text, with property codes such as "&lt;[Counter(...)]&gt;" and expressions.</summary>
        [DataSerialize("LabelContent")]
        public string LabelContent { get => _labelContent; set { if (_labelContent != value) { _labelContent = value ?? ""; OnModified(); } } }

        /// <summary>Name of the multileader style the label is drawn with.</summary>
        [DataSerialize("AcadObjectStyleName")]
        public string AcadObjectStyleName { get => _acadObjectStyleName; set { if (_acadObjectStyleName != value) { _acadObjectStyleName = value; OnModified(); } } }

        [DataSerialize("LabelLayerName")]
        public string LabelLayerName { get => _labelLayerName; set { if (_labelLayerName != value) { _labelLayerName = value; OnModified(); } } }

        /// <summary>Colour text as GenACADFunctions.ColorFromString reads it ("ByLayer", "ByAci:1", "255,0,0").</summary>
        [DataSerialize("Color")]
        public string Color { get => _color; set { if (_color != value) { _color = value; OnModified(); } } }

        /// <summary>Rotation of the label text, in degrees.</summary>
        [DataSerialize("LabelRotation")]
        public double LabelRotation { get => _labelRotation; set { if (_labelRotation != value) { _labelRotation = value; OnModified(); } } }

        [DataSerialize("StyleType")]
        public StyleType StyleType { get => _styleType; set { if (_styleType != value) { _styleType = value; OnModified(); } } }
    }
}
