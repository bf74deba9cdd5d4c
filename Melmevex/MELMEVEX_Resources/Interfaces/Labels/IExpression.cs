/*
 * Defines a named, identified expression with a settable string, an int result format, and
 * conversion into a label property.
 */
using MELMEVEX_Resources.Interfaces.Collections;

namespace MELMEVEX_Resources.Interfaces.Labels
{
    /// <summary>A named calculation over label properties.</summary>
    public interface IExpression : ICollectible
    {
        string ExpressionString { get; set; }
        int FormatResultAs { get; set; }
        IProperty AsProperty();
    }
}
