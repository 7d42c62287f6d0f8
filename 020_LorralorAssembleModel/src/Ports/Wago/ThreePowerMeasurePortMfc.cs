using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Wago
{
    /// <summary>
    /// One phase (MAddress 1 to 3) of a power measurement module: the driver fills voltage,
    /// current, powers, power factor, frequency and energies; ConfigType is the
    /// ThreePowerMeasurePortTypes (the NLM types measure the neutral current instead of cos phi).
    /// Current is 100 while the module answers.
    /// </summary>
    public class ThreePowerMeasurePortMfc : BasicPortBaseMfc, ITimedGetValue, IModbusPortConfig, ISerializeMfc
    {
        private const byte serVersion = 1;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();

        public PortConnector Spannung, Strom, Wirkleistung, Scheinleistung, Blindleistung, Leistungsfaktor, cosphi, Frequenz,
            StromNullleiter, Wirkenergie, WirkenergieBezug, WirkenergieLieferung;

        public ThreePowerMeasurePortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.WagoThreePowerMeasure)
        {
            InitThreePowerMeasurePortMfc();
        }

        public ThreePowerMeasurePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.WagoThreePowerMeasure)
        {
            InitThreePowerMeasurePortMfc();
        }

        private void InitThreePowerMeasurePortMfc()
        {
            GetValueInterval = 1000;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
            Spannung = Output(11, 1);
            Strom = Output(12, 3);
            Wirkleistung = Output(13, 1);
            Scheinleistung = Output(14, 1);
            Blindleistung = Output(15, 1);
            Leistungsfaktor = Output(16, 3);
            cosphi = Output(17, 3);
            Frequenz = Output(18, 2);
            StromNullleiter = Output(19, 3);
            Wirkenergie = Output(20, 3);
            WirkenergieBezug = Output(21, 3);
            WirkenergieLieferung = Output(22, 3);
            CanChangeConfig = true;
        }

        private PortConnector Output(byte conId, byte decimalPlaces)
        {
            PortConnector connector = new PortConnector(this, conId, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, int.MinValue, int.MaxValue));
            ConnectorList.Add(connector);
            return connector;
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
        }

        public override void Dispose()
        {
            DisposeConnectors(new[] { Spannung, Strom, Wirkleistung, Scheinleistung, Blindleistung, Leistungsfaktor, cosphi, Frequenz,
                StromNullleiter, Wirkenergie, WirkenergieBezug, WirkenergieLieferung });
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
                throw new NotSupportedException("ThreePowerMeasurePortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
