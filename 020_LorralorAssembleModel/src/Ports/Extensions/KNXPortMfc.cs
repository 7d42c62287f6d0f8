using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions.KNX;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// A KNX group address read from the bus into Current; ConfigType is the datapoint type
    /// (DataPointTypes): DPT1 is on/off, DPT16 text, the others numbers.
    /// </summary>
    public class KNXInPortMfc : KNXBasePortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public KNXInPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.KNXIn)
        {
            InitKNXPort(this, false);
        }

        public KNXInPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.KNXIn)
        {
            InitKNXPort(this, false);
        }

        /// <summary>
        /// Current and its value type for the datapoint type.
        /// </summary>
        internal static void InitKNXPort(KNXBasePortMfc port, bool isOutput)
        {
            port.Current = new PortConnector(port, 1, isOutput, !isOutput, PortConnectorValueTypes.Boolean);
            port.ConnectorList.Add(port.Current);
            port.ConfigType = (byte)DataPointTypes.DPT1;
            port.ConfigChanged += sender => SetValueType(port);
            SetValueType(port);
        }

        private static void SetValueType(KNXBasePortMfc port)
        {
            switch ((DataPointTypes)port.ConfigType)
            {
                case DataPointTypes.DPT1:
                    port.Current.SetValueTypeOrLimits(PortConnectorValueTypes.Boolean, 0d, 100d, 0, true);
                    break;
                case DataPointTypes.DPT16:
                    port.Current.SetValueTypeAndInitialLimits(PortConnectorValueTypes.String, true);
                    break;
                case DataPointTypes.DPT5:
                    port.Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 255d, 0, true);
                    break;
                default:
                    port.Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, int.MinValue, int.MaxValue, 2, true);
                    break;
            }
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("KNXInPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }

    /// <summary>
    /// A KNX group address the logic writes: a change of Current is sent to the bus at once.
    /// </summary>
    public class KNXOutPortMfc : KNXBasePortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public KNXOutPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.KNXOut)
        {
            KNXInPortMfc.InitKNXPort(this, true);
        }

        public KNXOutPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.KNXOut)
        {
            KNXInPortMfc.InitKNXPort(this, true);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current && FreigabeEuI)
                    SetPortValue();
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

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("KNXOutPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
