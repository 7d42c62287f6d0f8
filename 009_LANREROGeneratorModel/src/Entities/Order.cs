using System;

namespace LANRERO.Generator.Model.Entities
{
    /// <summary>
    /// An order or a request for a quote as OrderBL encrypts it: who orders, the configuration
    /// archive and the generated schema.
    /// </summary>
    [Serializable]
    public class Order
    {
        public string CusName { get; set; }
        public string SerialNumber { get; set; }
        public bool IsOrder { get; set; }
        public bool IsOffer { get; set; }
        public byte[] Project { get; set; }
        public byte[] Schema { get; set; }
        public DateTime Created { get; set; }
    }
}
