/*
 * Carries one traffic sample into ServerCache.UpdateTraffic: the byte counts in each direction,
 * the control system they belong to, and the traffic category that picks which totals grow.
 */
namespace Lorralor.Assemble.Model.Communication
{
    [System.Obsolete("Verwendet der neue Multiserver nicht mehr! Wurde ersetzt durch UpdateTrafficParameter2")]
    public class UpdateTrafficParameter
    {
        private int _trafficInBytes;
        private int _trafficOutBytes;
        private System.Guid _controlSystemId;
        private Lorralor.Assemble.Model.Database.TrafficType _type;

        /// <summary>
        /// Raw bytes; UpdateTraffic adds 60 to each count and divides by 1,048,576 to get
        /// megabytes.
        /// </summary>
        public int TrafficInBytes
        {
            get { return this._trafficInBytes; }
            set { this._trafficInBytes = value; }
        }
        public int TrafficOutBytes
        {
            get { return this._trafficOutBytes; }
            set { this._trafficOutBytes = value; }
        }
        public System.Guid ControlSystemId
        {
            get { return this._controlSystemId; }
            set { this._controlSystemId = value; }
        }
        public Lorralor.Assemble.Model.Database.TrafficType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }
    }
}
