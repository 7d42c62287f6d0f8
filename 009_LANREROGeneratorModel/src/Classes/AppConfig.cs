using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Lorralor.Assemble.Licensing.Server;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// The local settings of the generator, kept by AppConfigBL: the function block folder, the
    /// user's own address, the prices, the tier per building type and the options a new
    /// configuration starts with.
    /// </summary>
    [Serializable]
    public class AppConfig
    {
        public string FunctionblockDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FunctionPool");
        public Address OwnAddress { get; set; } = new Address();
        public PriceTable PriceTable { get; set; } = new PriceTable();
        public List<SystemToCostType> SystemToCostTypes { get; set; } = new List<SystemToCostType>();
        /// <summary>
        /// The same defaults as SystemInfo's.
        /// </summary>
        [XmlAttribute]
        public bool WithCase { get; set; } = true;
        [XmlAttribute]
        public bool WithDisplay { get; set; }
        [XmlAttribute]
        public bool WithCD { get; set; }
        [XmlAttribute]
        public bool WithSchema { get; set; }
    }
}
