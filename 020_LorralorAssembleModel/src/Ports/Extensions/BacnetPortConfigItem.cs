using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// One object of a BACnet device that a BACnet port reads or writes. Input and value objects
    /// are read, output and value objects written; binary objects carry on/off.
    /// </summary>
    public class BacnetPortConfigItem
    {
        public string Name = string.Empty;
        public ushort ObjectID;
        public BacnetObjectType ObjectType;
        public BacnetPriority Priority = BacnetPriority.Level8;
        public double Min;
        public double Max = 100;
        public byte DecimalPlaces;

        public bool IsInput
        {
            get { return ObjectType != BacnetObjectType.Analog_Output && ObjectType != BacnetObjectType.Binary_Output && ObjectType != BacnetObjectType.Multi_State_Output; }
        }

        public bool IsOutput
        {
            get { return !IsInput || ObjectType == BacnetObjectType.Analog_Value || ObjectType == BacnetObjectType.Binary_Value
                    || ObjectType == BacnetObjectType.Multi_State_Value || ObjectType == BacnetObjectType.Integer_Value; }
        }

        public bool IsBoolean
        {
            get { return ObjectType == BacnetObjectType.Binary_Input || ObjectType == BacnetObjectType.Binary_Output || ObjectType == BacnetObjectType.Binary_Value; }
        }

        /// <summary>
        /// Every schema version stores the same fields.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
        }
    }
}
