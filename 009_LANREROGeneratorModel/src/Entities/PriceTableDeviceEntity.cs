using System.ComponentModel.DataAnnotations.Schema;

namespace LANRERO.Generator.Model.Entities
{
    /// <summary>
    /// A device price entry of a price table as a row of dbo.PriceTableDeviceEntity.
    /// </summary>
    [Table("PriceTableDeviceEntity")]
    public class PriceTableDeviceEntity
    {
        public int Id { get; set; }
        public int PriceTableEntityId { get; set; }
        public int PriceType { get; set; }
        public int Type { get; set; }
    }
}
