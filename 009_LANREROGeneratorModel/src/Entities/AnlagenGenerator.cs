using System.Data.Entity;

namespace LANRERO.Generator.Model.Entities
{
    /// <summary>
    /// The order service's price database (migration InitialCreate).
    /// </summary>
    public class AnlagenGenerator : DbContext
    {
        public DbSet<PriceTableGeneralEntity> PriceTableGeneralEntities { get; set; }
        public DbSet<PriceTableDeviceEntity> PriceTableDeviceEntities { get; set; }
    }
}
