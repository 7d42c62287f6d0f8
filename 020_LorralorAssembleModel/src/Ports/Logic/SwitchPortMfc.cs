using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Value switch: Select (1 for the first) picks one of the parameters 32 and up (ConnectorCount
    /// of them) for Current; any other Select makes Current invalid.
    /// </summary>
    public class SwitchPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public const byte FirstParameter = 32;

        public PortConnector Select;
        public PortConnector[] Parameters = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public SwitchPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Switch)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Number);
            Select = new PortConnector(this, 11, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
            Select.IsImportantForLogic = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Select);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateParameter(int index)
        {
            var parameter = new PortConnector(this, (byte)(FirstParameter + index), false, false, PortConnectorValueTypes.Number);
            parameter.Value = 0d;
            parameter.Send2Flash = true;
            return parameter;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Parameters, CreateParameter);
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            DisposeConnector(ref Select);
            DisposeConnectors(Parameters);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Select || Array.IndexOf(Parameters, connector) >= 0)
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
                Current.Value = selected >= 0 && selected < Parameters.Length ? Parameters[selected].Value : (DoubleN)NullReasons.NullOutInvalid;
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
                throw new NotSupportedException("SwitchPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
