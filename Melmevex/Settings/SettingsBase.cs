using System;

namespace Settings
{
    /// <summary>
    /// One command's section of the settings collection; sections are ordered by OrderId.
    /// </summary>
    public abstract class SettingsBase : IComparable<SettingsBase>
    {
        public abstract int OrderId { get; }

        public int CompareTo(SettingsBase other)
        {
            return other == null ? 1 : OrderId.CompareTo(other.OrderId);
        }
    }
}
