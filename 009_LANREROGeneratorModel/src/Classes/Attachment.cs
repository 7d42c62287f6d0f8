using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// A file sent with an order: its name, its AttachmentType name and its content as Base64.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string AttachmentType { get; set; }
        public string Base64String { get; set; }
    }
}
