using System;

namespace PipeNetworkToolsCore
{
    /// <summary>
    /// .NET Framework has no string.Contains(string, StringComparison); the label code calls it.
    /// </summary>
    internal static class StringExtensions
    {
        internal static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}
