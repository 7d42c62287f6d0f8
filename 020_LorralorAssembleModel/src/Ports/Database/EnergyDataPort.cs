/*
 * Defines an energy record and the database port that fills it. EnergyDataPortData holds a numeric
 * value and a type byte, and writes them as a versioned byte sequence. EnergyDataPortMfc copies
 * its value connector into that record whenever an input changes, and passes the record to its
 * base class through DataObject. The port keeps the record's type byte equal to its ConfigType,
 * both in the constructor and through the ConfigChanged handler. Both classes start their stream
 * layout with version byte 1 and reject any other version when reading.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    public class EnergyDataPortData : ISerializeMfc
    {
        double energyValue;

        public double Value
        {
            get
            {
                return energyValue;
            }
            set
            {
                energyValue = value;
            }
        }

        byte dataType;

        public byte DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                dataType = value;
            }
        }

        byte version = 1;

        /// <summary>
        /// The layout is the version byte, then the DataType byte, then the bytes SerializeDouble
        /// returns for Value. DeSerialize must read them in the same order.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            stream.WriteByte(DataType);
            stream.Write(serializer.SerializeDouble(Value));

        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte returns -1, which the cast turns into 255. An empty or
            // cut-off stream therefore reaches the NotSupportedException below instead of yielding
            // a zero record.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                DataType = (byte)stream.ReadByte();
                Value = serializer.DeSerializeDouble(stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314686088) + ver.ToString());
        }


    }

    public class EnergyDataPortMfc : DatabasePortBaseMfc, ISerializeMfc
    {

        byte version = 1;
        public EnergyDataPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.EnergyData)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Output);

            // The value input accepts the full short range, -32768 to 32767, and CanChangeLimits
            // lets that range be changed later.
            valueConnector = new PortConnector(this, (byte)Connectors.Value, true, false, new PortConnectorValues(PortConnectorValueTypes.Long, 3, short.MinValue, short.MaxValue));
            valueConnector.CanChangeLimits = true;
            ConnectorList.Add(valueConnector);
            // Type 1 is the default and is copied into data at once, so a record read before any
            // configuration change already carries it. OnConfigChanged keeps the two equal
            // afterwards.
            ConfigType = 1;
            data.DataType = ConfigType;
            ConfigChanged += OnConfigChanged;
            CanChangeConfig = true;
        }

        EnergyDataPortData data = new EnergyDataPortData();
        protected override ISerializeMfc DataObject
        {
            get
            {
                return data;
            }
        }

        protected override Communication.ConfigProperties ConfigProperty
        {
            get
            {
                return Communication.ConfigProperties.EnergyData;
            }
        }

        void OnConfigChanged(object sender)
        {
            data.DataType = ConfigType;
        }



        PortConnector valueConnector;

        public enum Connectors : byte
        {
            Current = 1,
            Value = 13
        }

        public override void OnInitializePort()
        {
            base.OnInitializePort();
        }



        public override void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                // Changes of Current are ignored. A value connector without a value neither
                // updates data nor reaches the base handler, so data keeps the last real reading.
                if (connector != Current)
                {
                    if (valueConnector.Value.HasValue)
                    {
                        data.Value = valueConnector.Value.Value;
                        // DataType is rewritten together with Value, so each stored value is
                        // paired with the ConfigType in force at that moment.
                        data.DataType = ConfigType;
                        if (Trace)
                        {
                            LogMfc.Debug(ck.yj(-1314686206) + data.Value.ToString() + ck.yj(-1314686166) + data.DataType.ToString());
                        }
                        base.ConnectorValueChanged(connector);

                    }
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }


        public override void Dispose()
        {
            // The handler is detached before the connector and the base class are released, so a
            // later ConfigChanged cannot write into the data of a disposed port.
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref valueConnector);
            base.Dispose();
        }


        /// <summary>
        /// The port's own version byte goes ahead of whatever the base class writes, so the stream
        /// has two version layers. DeSerialize strips the outer one before delegating.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687777) + ver.ToString());
        }
    }
}
