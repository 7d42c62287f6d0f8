/*
 * Describes a function by ID, file name and name together with its per-type channel counts,
 * serialized as XML attributes, and derives the total channel count from those counts.
 */
using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    [Serializable]
    public class Mapping : ICloneable
    {
        [XmlAttribute]
        public int FunctionID { get; set; }
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int DigitalIn { get; set; }
        [XmlAttribute]
        public int Temperatur { get; set; }
        [XmlAttribute]
        public int Relais { get; set; }
        [XmlAttribute]
        public int Analog010VIn { get; set; }
        [XmlAttribute]
        public int Analog010VOut { get; set; }
        [XmlAttribute]
        public int Analog420mAIn { get; set; }
        [XmlAttribute]
        public int Impuls { get; set; }

        /// <summary>
        /// Computed on each read, e.g. 2 digital inputs plus 3 relays give 5; being get-only,
        /// XmlSerializer does not write it.
        /// </summary>
        public int TotalEA => Analog010VIn + Analog010VOut + Analog420mAIn + DigitalIn + Impuls + Relais + Temperatur;


        /// <summary>
        /// Without XmlAttribute this array is serialized as child elements, since arrays cannot be
        /// attributes.
        /// </summary>
        public MappedOption[] MappedOptions { get; set; }

        public object Clone()
        {
            var ret = new Mapping();
            if (MappedOptions != null)
            {
                ret.MappedOptions = new MappedOption[MappedOptions.Length];
                ret.MappedOptions = MappedOptions;
            }

            // Copies the strings and all seven count properties; TotalEA needs no copy because it
            // follows from them.
            ret.FileName = FileName;
            ret.FunctionID = FunctionID;
            ret.Name = Name;
            ret.DigitalIn = DigitalIn;
            ret.Temperatur = Temperatur;
            ret.Relais = Relais;
            ret.Analog010VIn = Analog010VIn;
            ret.Analog010VOut = Analog010VOut;
            ret.Analog420mAIn = Analog420mAIn;
            ret.Impuls = Impuls;

            return ret;
        }
    }
}
