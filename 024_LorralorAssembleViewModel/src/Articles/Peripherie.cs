namespace Lorralor.Assemble.ViewModel.Articles
{
    /// <summary>
    /// An article that belongs to a project without being a module (a sensor, a cabinet), as the
    /// configurator lists it; saved with the project by SerializeMfc.
    /// </summary>
    public class Peripherie
    {
        public string ImageBase64 { get; set; }
        public string OrderNumber { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; }
        public double Price { get; set; }
        public double PriceSum { get; set; }
    }

    /// <summary>
    /// A statistic chart the user arranged for a project: its connectors and time range.
    /// </summary>
    public class StatisticUserView
    {
        public short ChartID { get; set; }
        public string Name { get; set; }
        public System.DateTime FromDate { get; set; }
        public System.DateTime ToDate { get; set; }
        public byte[] Connectors { get; set; } = new byte[0];
    }
}
