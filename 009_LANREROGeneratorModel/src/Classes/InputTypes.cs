/*
 * Value kinds an input may take, written to XML under their member names.
 */
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    [System.Serializable]
    public enum InputTypes
    {
        [XmlEnum] Enum,
        [XmlEnum] Number,
        [XmlEnum] Boolean,
        [XmlEnum] String,
        [XmlEnum] TimeRange
    }
}
