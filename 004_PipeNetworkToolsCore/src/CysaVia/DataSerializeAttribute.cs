using System;

namespace CysaVia
{
    /// <summary>
    /// Marks a property of a collectible with the key its value is stored under in the drawing
    /// (the "Key=value" entries of its Xrecord).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class DataSerializeAttribute : Attribute
    {
        public DataSerializeAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
