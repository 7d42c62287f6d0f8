using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Memory of the cells 32 and up (ConnectorCount of them, kept in the flash). When Write turns
    /// on, Input is stored: in the cell at Address (1 for the first) for ReadWrite and Write, or
    /// shifted in at the first cell for Sequential. Current shows the cell at Address (ReadWrite
    /// and Read) or the first cell (Sequential).
    /// </summary>
    public class MemoryPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Address = 11,
            Input = 12,
            Write = 13,
            FirstCell = 32
        }

        public PortConnector Address, Input, Write;
        public PortConnector[] Cells = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public MemoryPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Memory)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
            Address = new PortConnector(this, (byte)Connectors.Address, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
            Address.Value = 1d;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
            Write = new PortConnector(this, (byte)Connectors.Write, true, false, PortConnectorValueTypes.Boolean);
            Write.CanChangeLimits = false;
            ConnectorList.Add(Current);
            ConnectorList.Add(Address);
            ConnectorList.Add(Input);
            ConnectorList.Add(Write);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateCell(int index)
        {
            var cell = new PortConnector(this, (byte)((byte)Connectors.FirstCell + index), false, true, PortConnectorValueTypes.Number);
            cell.Send2Flash = true;
            return cell;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Cells, CreateCell);
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            DisposeConnector(ref Address);
            DisposeConnector(ref Input);
            DisposeConnector(ref Write);
            DisposeConnectors(Cells);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Write && Write.Value.HasValueGT0 && FreigabeEuI)
                    Store();
                if (connector == Write || connector == Address)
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

        private int AddressIndex
        {
            get { return Address.Value.HasValue && !Address.Value.IsString ? (int)Address.Value.Value - 1 : -1; }
        }

        private void Store()
        {
            if (ConfigType == (byte)MemoryPortTypes.Sequential)
            {
                for (int i = Cells.Length - 1; i > 0; i--)
                    Cells[i].Value = Cells[i - 1].Value;
                if (Cells.Length > 0)
                    Cells[0].Value = Input.Value;
            }
            else if (ConfigType != (byte)MemoryPortTypes.Read && AddressIndex >= 0 && AddressIndex < Cells.Length)
            {
                Cells[AddressIndex].Value = Input.Value;
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || ConfigType == (byte)MemoryPortTypes.Write)
                    return;
                int index = ConfigType == (byte)MemoryPortTypes.Sequential ? 0 : AddressIndex;
                Current.Value = index >= 0 && index < Cells.Length ? Cells[index].Value : (DoubleN)NullReasons.NullOutInvalid;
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
                throw new NotSupportedException("MemoryPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
