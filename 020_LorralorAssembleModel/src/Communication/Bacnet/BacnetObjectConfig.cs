namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    /// <summary>
    /// How a port is shown as a BACnet object: its object id and type, and the decimal places and
    /// range taken from the port's Current connector.
    /// </summary>
    public class BacnetObjectConfig
    {
        public uint ObjectID;
        public BacnetObjectType ObjectType;
        public byte DecimalPlaces;
        public double Min;
        public double Max;
    }
}
