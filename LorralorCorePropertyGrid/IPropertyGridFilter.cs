using System.Collections.Generic;

namespace Lorralor.Core.PropertyGrid
{
    /// <summary>
    /// An object shown in the property grid that hides some of its properties: the grid leaves out
    /// the properties named in ExcludedProperties.
    /// </summary>
    public interface IPropertyGridFilter
    {
        List<string> ExcludedProperties { get; set; }
    }
}
