using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Collections;

namespace MELMEVEX_Resources.Interfaces.Styles
{
    /// <summary>How a pipe crossing label is drawn: its multileader style, layer, colour and text. Kept in the drawing's style collection.</summary>
    public interface ICrossingLabelStyle : IStyle, ICollectible
    {
        new long ID { get; }
        new string Name { get; set; }
        StyleType StyleType { get; set; }
        string AcadObjectStyleName { get; set; }
        string LabelLayerName { get; set; }
        string Color { get; set; }
        double LabelRotation { get; set; }
        /// <summary>The label text with its property codes.</summary>
        string LabelContent { get; set; }
    }
}
