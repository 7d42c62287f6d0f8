using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Multiplexer: Select (1 for the first) picks one of the channels 32 and up (ConnectorCount
    /// of them). Mux and MuxFast pass the selected channel to Current; Demux passes Input to the
    /// selected channel and sets the others to their minimum. Select 0 or beyond the channels
    /// selects none: Current (Mux) or every channel (Demux) becomes invalid or minimum.
    /// </summary>
    public class MuxPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Select = 11,
            Input = 12,
            FirstChannel = 32
        }

        public PortConnector Select, Input;
        public PortConnector[] Channels = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public MuxPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Mux)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
            Select = new PortConnector(this, (byte)Connectors.Select, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
            Select.IsImportantForLogic = true;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
            Input.AlternateValueTypes = Current.AlternateValueTypes;
            ConnectorList.Add(Current);
            ConnectorList.Add(Select);
            ConnectorList.Add(Input);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConfigChanged += OnConfigChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateChannel(int index)
        {
            var channel = new PortConnector(this, (byte)((byte)Connectors.FirstChannel + index), true, true, PortConnectorValueTypes.Number);
            channel.AlternateValueTypes = Current.AlternateValueTypes;
            return channel;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Channels, CreateChannel);
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref Select);
            DisposeConnector(ref Input);
            DisposeConnectors(Channels);
            base.Dispose();
        }

        private bool IsDemux
        {
            get { return ConfigType == (byte)MuxPortTypes.Demux; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Select || (IsDemux ? connector == Input : Array.IndexOf(Channels, connector) >= 0))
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
                int selected = Select.Value.HasValue && !Select.Value.IsString ? (int)Select.Value.Value - 1 : -1;
                bool valid = selected >= 0 && selected < Channels.Length;
                if (IsDemux)
                {
                    for (int i = 0; i < Channels.Length; i++)
                        Channels[i].Value = i == selected ? Input.Value : (DoubleN)Channels[i].Min;
                    Current.Value = valid ? Input.Value : (DoubleN)NullReasons.NullOutInvalid;
                }
                else
                {
                    Current.Value = valid ? Channels[selected].Value : (DoubleN)NullReasons.NullOutInvalid;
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
                throw new NotSupportedException("MuxPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
