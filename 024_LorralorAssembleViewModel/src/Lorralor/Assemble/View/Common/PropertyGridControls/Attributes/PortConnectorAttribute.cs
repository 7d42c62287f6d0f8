using System;

namespace Lorralor.Assemble.View.Common.PropertyGridControls.Attributes
{
    /// <summary>
    /// Marks a property that shows a port connector in the property grid, with the three switches
    /// its editor reads, in the order the code passes them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PortConnectorAttribute : Attribute
    {
        public PortConnectorAttribute(bool showName, bool showValue, bool showLimits)
        {
            ShowName = showName;
            ShowValue = showValue;
            ShowLimits = showLimits;
        }

        public bool ShowName { get; private set; }

        public bool ShowValue { get; private set; }

        public bool ShowLimits { get; private set; }

        /// <summary>
        /// Whether the editor shows the function-block input flag; a port changes it with its type.
        /// </summary>
        public bool ShowIsFBIn { get; set; }
    }
}
