/*
 * Holds a set of input/output channel counts, each written as an XML attribute, and copies them
 * field by field through ICloneable.
 */
using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    [Serializable]
    public class InOut : ICloneable
    {
        /// <summary>
        /// TotalEA is stored independently; nothing here keeps it equal to the sum of the other
        /// counts.
        /// </summary>
        [XmlAttribute]
        public int TotalEA { get; set; }
        [XmlAttribute]
        public int DigitalIn { get; set; }
        [XmlAttribute]
        public int DigitalOut { get; set; }
        [XmlAttribute]
        public int Temperature { get; set; }
        [XmlAttribute]
        public int Impuls { get; set; }
        [XmlAttribute]
        public int Analog010VIn { get; set; }
        [XmlAttribute]
        public int Analog420maIn { get; set; }
        [XmlAttribute]
        public int Analog010VOut { get; set; }

        /// <summary>
        /// Returns a new InOut with all eight int values copied, so changes to the copy leave this
        /// instance unchanged.
        /// </summary>
        public object Clone()
        {
            var ret = new InOut();

            ret.TotalEA = this.TotalEA;
            ret.DigitalIn = this.DigitalIn;
            ret.DigitalOut = this.DigitalOut;
            ret.Temperature = this.Temperature;
            ret.Impuls = this.Impuls;
            ret.Analog010VIn = this.Analog010VIn;
            ret.Analog420maIn = this.Analog420maIn;
            ret.Analog010VOut = this.Analog010VOut;

            return ret;
        }
    }
}
