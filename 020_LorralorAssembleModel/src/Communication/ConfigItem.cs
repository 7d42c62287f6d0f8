using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// One configuration value for a schema, function block, port, connector or connection: a
    /// DataItem whose constructors take the mode first, as the configuration senders write them.
    /// </summary>
    [Serializable]
    public class ConfigItem : DataItem
    {
        /// <summary>
        /// Set for items that were read from the flash configuration.
        /// </summary>
        public bool Saved2Flash;

        /// <summary>
        /// Set for items that only hold a value while their port is disabled; the port removes
        /// them from the flash configuration when it is enabled again.
        /// </summary>
        public bool SaveTemporaryForFreigabe;

        public ConfigItem()
        {
        }

        public ConfigItem(byte modus, ConfigProperties eProperty, byte[] pValue, string pFBGuid)
            : this(modus, eProperty, pValue, pFBGuid, ushort.MaxValue, byte.MaxValue, ushort.MaxValue)
        {
        }

        public ConfigItem(byte modus, ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress)
            : this(modus, eProperty, pValue, pFBGuid, pFBAddress, byte.MaxValue, ushort.MaxValue)
        {
        }

        public ConfigItem(byte modus, ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress, byte pConnectorID)
            : this(modus, eProperty, pValue, pFBGuid, pFBAddress, pConnectorID, ushort.MaxValue)
        {
        }

        public ConfigItem(byte modus, ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress, byte pConnectorID, ushort pConnectionID)
            : base(eProperty, pValue, pFBGuid, pFBAddress, pConnectorID, pConnectionID, modus)
        {
        }

        public bool IsFromPort(string fbGuid, ushort fbAddress)
        {
            return FBAddress == fbAddress && FBGuid == fbGuid;
        }

        /// <summary>
        /// The bytes of a number for a property: switches as bool, counts and intervals as uint,
        /// mode and type bytes as byte, and connector values as DoubleN.
        /// </summary>
        public static byte[] GetConfigValue(SerializeMfc serializer, ConfigProperties property, double value)
        {
            switch (property)
            {
                case ConfigProperties.FreigabeExt:
                case ConfigProperties.FreigabeErr:
                case ConfigProperties.IsExternChangeable:
                case ConfigProperties.Send2Flash:
                case ConfigProperties.DirectMove:
                case ConfigProperties.Trace:
                case ConfigProperties.TracePorts:
                case ConfigProperties.SendHistory2Online:
                case ConfigProperties.SendVisual2Online:
                case ConfigProperties.SendMessage2Online:
                    return serializer.SerializeBool(value != 0d);
                case ConfigProperties.Modus:
                case ConfigProperties.Mode:
                case ConfigProperties.ExternConfig:
                case ConfigProperties.PortConfig:
                case ConfigProperties.DecimalPlaces:
                    return serializer.SerializeByte((byte)value);
                case ConfigProperties.GetValueInterval:
                case ConfigProperties.GetHistoryInterval1:
                case ConfigProperties.GetHistoryInterval2:
                case ConfigProperties.GetVisualInterval:
                case ConfigProperties.ClientRequestInterval:
                case ConfigProperties.ReactivateInterval:
                case ConfigProperties.ErrorLimit:
                    return serializer.SerializeUint((uint)value);
                case ConfigProperties.Min:
                case ConfigProperties.Max:
                    return serializer.SerializeDouble(value);
                default:
                    return new DoubleN(value).Serialize(serializer);
            }
        }

        /// <summary>
        /// The item in the first layout (without the mode), for controllers before 2.8.
        /// </summary>
        public void SerializeLower28(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte(1));
            ((BaseItem)this).Serialize(serializer, stream);
            stream.Write(serializer.SerializeUshort((ushort)Property));
            stream.Write(serializer.SerializeByteArray(Value));
        }
    }
}
