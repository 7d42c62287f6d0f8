using System;
using System.Xml.Serialization;

namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// A postal address: the customer's own, the system's site or the delivery address.
    /// </summary>
    [Serializable]
    public class Address : ICloneable
    {
        [XmlAttribute]
        public string Street { get; set; }
        [XmlAttribute]
        public string Postcode { get; set; }
        [XmlAttribute]
        public string Place { get; set; }
        [XmlAttribute]
        public string Country { get; set; }

        public object Clone()
        {
            return new Address()
            {
                Street = this.Street,
                Postcode = this.Postcode,
                Place = this.Place,
                Country = this.Country
            };
        }
    }
}
