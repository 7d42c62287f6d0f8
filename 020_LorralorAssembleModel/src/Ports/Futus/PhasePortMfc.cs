using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Dimmer output (phase angle or full waves, PhasePortType): Current in percent is written to
    /// the module as soon as it changes.
    /// </summary>
    public class PhasePortMfc : KombiPortBaseMfc, ITimedGetValue, IOutputPort, IModbusPortConfig, ISerializeMfc
    {
        private const byte serVersion = 1;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();

        public PhasePortMfc(AnyModulMfc parent, ushort iMAddress)
            : this(parent, iMAddress, PortTypes.Phase)
        {
        }

        public PhasePortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            InitPhasePortMfc();
        }

        public PhasePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.Phase)
        {
        }

        public PhasePortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            InitPhasePortMfc();
        }

        private void InitPhasePortMfc()
        {
            GetValueInterval = 100;
            Current = new PortConnector(this, 1, true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            Current.CanChangeLimits = false;
            Current.Value = Current.Min;
            ConnectorList.Add(Current);
            CanChangeConfig = true;
            if (Modul == null || Modul.ModulType != (byte)ModulTypeIndex.CPU)
                CanChangeKombiMode = true;
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current)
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
                throw new NotSupportedException("PhasePortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
