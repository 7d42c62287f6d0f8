using System;

namespace LANRERO.Generator.Model.Entities
{
    /// <summary>
    /// What the order service tells about delivery: the days a delivery takes and the earliest date
    /// it can be made.
    /// </summary>
    [Serializable]
    public class DeliveryData
    {
        public int DeliveryDurationDays { get; set; }
        public DateTime EarliestDeliveryDate { get; set; }
    }
}
