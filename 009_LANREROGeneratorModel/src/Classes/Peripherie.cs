/*
 * Holds one peripheral line item: image as Base64 text, order number, description, amount and
 * prices.
 */
namespace LANRERO.Generator.Model.Classes
{
    public class Peripherie
    {
        public string ImageBase64 { get; set; }
        public string OrderNumber { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; }
        public double Price { get; set; }
        public double PriceSum { get; set; }
    }
}
