using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Logic gate over ConnectorCount boolean inputs (ConID 32 and up); ConfigType is the
    /// BooleanPortTypes: AND, OR or XOR (an odd number of inputs on). An input without a value
    /// counts as off.
    /// </summary>
    public class BooleanPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _multiInputs = new PortConnector[0];

        public BooleanPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Boolean)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Current);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConnectorCount = 2;
        }

        public PortConnector[] MultiInputs
        {
            get { return _multiInputs; }
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref _multiInputs, i => new PortConnector(this, (byte)(32 + i), true, false, PortConnectorValueTypes.Boolean));
            ComputeResult();
        }

        public override void ComputeResult()
        {
            int on = 0;
            foreach (PortConnector input in _multiInputs)
            {
                if (input.Value.HasValueGT0)
                    on++;
            }
            bool result;
            switch ((BooleanPortTypes)ConfigType)
            {
                case BooleanPortTypes.OR:
                    result = on > 0;
                    break;
                case BooleanPortTypes.XOR:
                    result = on % 2 == 1;
                    break;
                default:
                    result = on == _multiInputs.Length;
                    break;
            }
            Current.Value = result ? Current.Max : Current.Min;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (FreigabeEuI && connector.ConID >= 32)
                    ComputeResult();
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
            ConnectorCountChanged -= OnConnectorCountChanged;
            DisposeConnectors(_multiInputs);
            base.Dispose();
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
                throw new NotSupportedException("BooleanPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
