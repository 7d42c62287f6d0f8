using System;

namespace Lorralor.Core.PropertyGrid
{
    /// <summary>
    /// The place of a property within its category in the property grid (lower first).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}
