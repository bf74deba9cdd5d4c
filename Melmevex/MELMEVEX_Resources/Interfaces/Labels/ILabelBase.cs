/*
 * Gives implementing labels an IStyle that can be read and replaced.
 */
using MELMEVEX_Resources.Interfaces.Styles;

namespace MELMEVEX_Resources.Interfaces.Labels
{
    public interface ILabelBase
    {
        IStyle Style { get; set; }
    }
}
