using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// The price of a configuration by part, in the selected price tier.
    /// </summary>
    [Serializable]
    public class Costs
    {
        public SystemCostType SelectedSystemCostType { get; set; } = new SystemCostType((int)SystemCostTypes.Standard);
        [XmlAttribute]
        public double Controling { get; set; }
        [XmlAttribute]
        public double Cases { get; set; }
        [XmlAttribute]
        public double Schema { get; set; }
        [XmlAttribute]
        public double Corporate { get; set; }
        [XmlAttribute]
        public double Touch { get; set; }
    }
}
