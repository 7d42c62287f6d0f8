using System.ComponentModel.DataAnnotations.Schema;

namespace LANRERO.Generator.Model.Entities
{
    /// <summary>
    /// One tier's flat prices (GeneralPrices) as a row of dbo.PriceTableGeneralEntity.
    /// </summary>
    [Table("PriceTableGeneralEntity")]
    public class PriceTableGeneralEntity
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int PriceType { get; set; }
        public double PriceNormal { get; set; }
        public double PriceCoupler { get; set; }
        public double PricePerDataPoint { get; set; }
        public double PriceCasingMain { get; set; }
        public double PriceCasingSub { get; set; }
        public double PriceTouchDisplay7Inch { get; set; }
        public double PriceVisualizationSchemaPerDataPoint { get; set; }
        public double PriceVisualizationCorporateDesign { get; set; }
    }
}
