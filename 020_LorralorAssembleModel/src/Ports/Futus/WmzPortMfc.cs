using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Heat meter input: two pulse counters of the module. Current, Total and TotStart (from the
    /// pulse port) count the first one; the flow counter comes in DFCurrent, DFTotal and
    /// DFTotStart, in litres when Liter holds the litres per pulse. Reset restarts both totals.
    /// </summary>
    public class WmzPortMfc : ImpulsPortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        /// <summary>Litres per pulse of the flow counter.</summary>
        public PortConnector Liter;
        public PortConnector DFCurrent;
        public PortConnector DFTotal;
        public PortConnector DFTotStart;

        public WmzPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Wmz)
        {
            InitWmzPortMfc();
        }

        public WmzPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Wmz)
        {
            InitWmzPortMfc();
        }

        private void InitWmzPortMfc()
        {
            Liter = new PortConnector(this, 21, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, 1000d));
            Liter.Send2Flash = true;
            DFCurrent = new PortConnector(this, 22, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, int.MaxValue));
            DFCurrent.CanChangeLimits = false;
            DFTotal = new PortConnector(this, 23, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, int.MaxValue));
            DFTotal.Send2Flash = true;
            DFTotStart = new PortConnector(this, 24, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, int.MaxValue));
            DFTotStart.Send2Flash = true;
            ConnectorList.Add(Liter);
            ConnectorList.Add(DFCurrent);
            ConnectorList.Add(DFTotal);
            ConnectorList.Add(DFTotStart);
            ConfigType = (byte)TemperaturePortType.Wmz;
        }

        /// <summary>
        /// A heat meter always offers Reset, whatever the pulse port does with it.
        /// </summary>
        protected override void SetTypeProperties()
        {
            base.SetTypeProperties();
            if (Reset != null && ConnectorList.FindConnectorByConID(Reset.ConID) == null)
                ConnectorList.Add(Reset);
        }

        public override void Dispose()
        {
            DisposeConnector(ref Liter);
            DisposeConnector(ref DFCurrent);
            DisposeConnector(ref DFTotal);
            DisposeConnector(ref DFTotStart);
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
                throw new NotSupportedException("WmzPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
