using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// A price tier; Id is its SystemCostTypes value.
    /// </summary>
    [Serializable]
    public class SystemCostType
    {
        public SystemCostType()
        {
        }
        public SystemCostType(int id)
        {
            Id = id;
        }
        [XmlAttribute]
        public int Id { get; set; }
    }
}
