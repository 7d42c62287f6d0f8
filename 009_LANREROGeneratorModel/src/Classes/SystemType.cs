using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// A building type; Id is its SystemTypes value.
    /// </summary>
    [Serializable]
    public class SystemType : ICloneable
    {
        public SystemType()
        {
        }
        public SystemType(int id)
        {
            Id = id;
        }
        [XmlAttribute]
        public int Id { get; set; }

        public object Clone()
        {
            return new SystemType(Id);
        }
    }
}
