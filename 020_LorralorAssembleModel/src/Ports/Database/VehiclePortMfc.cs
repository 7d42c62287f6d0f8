using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// A vehicle: its ID, VIN, licence plate and type, and its state of charge. SOCKWh is SOC (%)
    /// of BatteryCapacity (kWh). The vehicle's ID goes to the server when Trigger is set.
    /// </summary>
    public class VehiclePortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        public PortConnector ID, VIN, LicensePlate, Type, SOC, SOCKWh, BatteryCapacity, Kilometers, State;

        private const byte SERIALIZE_VERSION = 1;
        private readonly VehiclePortData data = new VehiclePortData();

        public VehiclePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Vehicle)
        {
            Current = new PortConnector(this, (byte)VehicleConnectors.Current, false, true, PortConnectorValueTypes.Boolean);
            ID = Text(VehicleConnectors.ID);
            VIN = Text(VehicleConnectors.VIN);
            LicensePlate = Text(VehicleConnectors.LicensePlate);
            Type = Text(VehicleConnectors.Type);
            SOC = new PortConnector(this, (byte)VehicleConnectors.SOC, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 100));
            SOCKWh = new PortConnector(this, (byte)VehicleConnectors.SOCKWh, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 2, 0, 1000));
            BatteryCapacity = new PortConnector(this, (byte)VehicleConnectors.BatteryCapacity, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 2, 0, 1000));
            BatteryCapacity.Send2Flash = true;
            Kilometers = new PortConnector(this, (byte)VehicleConnectors.Kilometers, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, uint.MaxValue));
            State = new PortConnector(this, (byte)VehicleConnectors.State, true, false, PortConnectorValueTypes.Number);
            foreach (PortConnector connector in new[] { Current, ID, VIN, LicensePlate, Type, SOC, SOCKWh, BatteryCapacity, Kilometers, State })
                ConnectorList.Add(connector);
        }

        private PortConnector Text(VehicleConnectors id)
        {
            var text = new PortConnector(this, (byte)id, false, false, PortConnectorValueTypes.String);
            text.Send2Flash = true;
            return text;
        }

        protected override ISerializeMfc DataObject
        {
            get
            {
                int id;
                data.ID = int.TryParse(ID.Value.ToString(), out id) ? id : 0;
                return data;
            }
        }

        protected override ConfigProperties ConfigProperty
        {
            get { return ConfigProperties.Vehicle; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            if (connector == Trigger)
            {
                base.ConnectorValueChanged(connector);
                return;
            }
            PortMonitorEnter();
            try
            {
                DoPortBaseConnectorValueChanged(connector);
                if ((connector == SOC || connector == BatteryCapacity) && FreigabeEuI)
                {
                    SOCKWh.Value = SOC.Value.HasValue && BatteryCapacity.Value.HasValue
                        ? (DoubleN)MathMfc.Round(SOC.Value.Value * BatteryCapacity.Value.Value / 100d, SOCKWh.DecimalPlaces)
                        : (DoubleN)NullReasons.NullOutInvalid;
                    Current.Value = SOC.Value.HasValue ? Current.Max : Current.Min;
                }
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

        public override void Dispose()
        {
            DisposeConnector(ref ID);
            DisposeConnector(ref VIN);
            DisposeConnector(ref LicensePlate);
            DisposeConnector(ref Type);
            DisposeConnector(ref SOC);
            DisposeConnector(ref SOCKWh);
            DisposeConnector(ref BatteryCapacity);
            DisposeConnector(ref Kilometers);
            DisposeConnector(ref State);
            base.Dispose();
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
                throw new NotSupportedException("VehiclePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
