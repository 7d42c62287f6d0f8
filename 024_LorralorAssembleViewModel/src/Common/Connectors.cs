/*
 * Data contract record for a connector entry exchanged with a web host. It holds no logic, only
 * serializable properties.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Data contract serialization matches elements by this namespace and by member name. The
    /// namespace and the property names must therefore stay equal to the other side's, or values
    /// are lost in the exchange.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Lorralor.Assemble.Silverlight.Host.Web")]
    public class Connectors
    {
        public Connectors()
        {
        }

        [DataMember]
        public System.Guid FbGuid { get; set; }

        [DataMember]
        public System.UInt16 FBAddress { get; set; }

        [DataMember]
        public System.Byte ConId { get; set; }

        [DataMember]
        public System.Int32 OrderNumber { get; set; }

        [DataMember]
        public System.String ExportName { get; set; }

        [DataMember]
        public System.String Color { get; set; }

        [DataMember]
        public System.String AxisId { get; set; }

        [DataMember]
        public System.String AxisUnit { get; set; }

        [DataMember]
        public System.Int32 TraceType { get; set; }

        [DataMember]
        public System.String StackGroup { get; set; }

        [DataMember]
        public System.Int32 LineShape { get; set; }

        [DataMember]
        public System.Int32 LineFill { get; set; }

        [DataMember]
        public System.Int32 TracePeriod { get; set; }

        [DataMember]
        public System.Int32 TraceMethod { get; set; }

        [DataMember]
        public System.Int32 TraceOffset { get; set; }

        [DataMember]
        public System.Boolean TraceDelta { get; set; }

        /// <summary>
        /// Nullable, so an unset Divisor, RangeMin or RangeMax is written as nil instead of as 0.
        /// </summary>
        [DataMember]
        public System.Nullable<System.Double> Divisor { get; set; }

        [DataMember]
        public System.Nullable<System.Double> RangeMin { get; set; }

        [DataMember]
        public System.Nullable<System.Double> RangeMax { get; set; }

        [DataMember]
        public System.Boolean TraceCumulative { get; set; }

    }
}
