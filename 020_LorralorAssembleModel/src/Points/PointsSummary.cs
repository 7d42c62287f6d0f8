namespace Lorralor.Assemble.Model.Points
{
    /// <summary>
    /// The points a schema needs: one per port on a module, counted per kind of interface.
    /// </summary>
    public class PointsSummary
    {
        public uint BacnetCount;
        public uint BeckhoffCount;
        public uint CodesysCount;
        public uint CustomCount;
        public uint DaliCount;
        public uint EnoceanCount;
        public uint KNXCount;
        public uint MBusCount;
        public uint ModbusCount;
        public uint MQTTCount;
        public uint OCPPCount;
        public uint OpcXmlCount;
        public uint PhoenixCount;
        public uint SmiCount;
        public uint SnmpCount;
        public uint WagoCount;

        public uint TotalPoints
        {
            get
            {
                return BacnetCount + BeckhoffCount + CodesysCount + CustomCount + DaliCount + EnoceanCount + KNXCount + MBusCount
                    + ModbusCount + MQTTCount + OCPPCount + OpcXmlCount + PhoenixCount + SmiCount + SnmpCount + WagoCount;
            }
        }
    }
}
