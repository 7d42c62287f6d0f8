using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// One choice of a setting: the text shown and the value it selects.
    /// </summary>
    [Serializable]
    public class SettingValue
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double Value { get; set; }
    }
}
