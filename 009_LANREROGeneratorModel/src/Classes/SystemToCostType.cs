using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// The price tier that applies to one building type.
    /// </summary>
    [Serializable]
    public class SystemToCostType
    {
        public SystemToCostType()
        {
        }
        public SystemToCostType(SystemTypes systemType, SystemCostTypes systemCostType)
        {
            SystemType = new SystemType((int)systemType);
            SystemCostType = new SystemCostType((int)systemCostType);
        }
        public SystemType SystemType { get; set; }
        public SystemCostType SystemCostType { get; set; }
        /// <summary>
        /// The tiers the settings window offers for this row; not stored.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<SystemCostType> SystemCostTypes { get; set; }
    }
}
