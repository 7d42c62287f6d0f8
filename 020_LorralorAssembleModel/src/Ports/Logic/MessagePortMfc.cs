using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Message: with an Out kind (MessagePortTypes) the port sends Text as an on message when Input
    /// switches on and as an off message when it switches off; Current shows the message as
    /// active. AckOut keeps it active until Ack switches on. The In kinds show Input on Current.
    /// </summary>
    public class MessagePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Input = 11,
            Text = 12,
            Ack = 13
        }

        public PortConnector Input, Text, Ack;

        private const byte SERIALIZE_VERSION = 1;

        public MessagePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Message)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Boolean);
            Input.IsImportantForLogic = true;
            Text = new PortConnector(this, (byte)Connectors.Text, false, false, PortConnectorValueTypes.String);
            Text.Value = new DoubleN(string.Empty);
            Text.Send2Flash = true;
            Ack = new PortConnector(this, (byte)Connectors.Ack, true, false, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(Text);
            ConnectorList.Add(Ack);
        }

        public override void Dispose()
        {
            DisposeConnector(ref Input);
            DisposeConnector(ref Text);
            DisposeConnector(ref Ack);
            base.Dispose();
        }

        private bool IsOut
        {
            get { return ConfigType == (byte)MessagePortTypes.SimpleOut || ConfigType == (byte)MessagePortTypes.AckOut || ConfigType == (byte)MessagePortTypes.UploadOut; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Input || connector == Ack)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                bool on = Input.Value.HasValueGT0;
                bool active = Current.Value.HasValueGT0;
                if (!IsOut)
                {
                    Current.Value = on ? Current.Max : Current.Min;
                    return;
                }
                if (on && !active)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.PortMessageOnValue, Text.Value.ToString());
                    Current.Value = Current.Max;
                }
                else if (!on && active && (ConfigType != (byte)MessagePortTypes.AckOut || Ack.Value.HasValueGT0))
                {
                    MsgMfc.SendMessage(this, SystemMessageId.PortMessageOffValue, Text.Value.ToString());
                    Current.Value = Current.Min;
                }
                else if (!Current.Value.HasValue)
                {
                    Current.Value = Current.Min;
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("MessagePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
