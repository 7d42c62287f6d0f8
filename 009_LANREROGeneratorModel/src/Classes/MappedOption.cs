/*
 * Pairs an ID with an option value, both serialized as XML attributes on one element.
 */
using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    [Serializable]
    public class MappedOption
    {
        [XmlAttribute]
        public int ID { get; set; }
        [XmlAttribute]
        public int OptionValue { get; set; }
    }
}
