using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// PID controller that runs on a Futus CPU module (MAddress 6 or 7): the module reads the
    /// temperature (Current) and flow (Stroemung) and drives the phase output (Phase) towards the
    /// setpoint Temperatur with ParaP/ParaI/ParaD. A changed parameter, mode or enable is written
    /// to the module; the Pin values hold what the module has.
    /// </summary>
    public class CpuPIDPortMfc : BasicPortBaseMfc, ITimedGetValue, IOutputPort, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Temperatur = 11,
            ParaP = 12,
            ParaI = 13,
            ParaD = 14,
            Mindestdrehzahl = 15,
            Phase = 16,
            Stroemung = 17,
            Ventil = 18
        }

        public PortConnector Temperatur, ParaP, ParaI, ParaD, Mindestdrehzahl, Phase, Stroemung;

        /// <summary>
        /// The enable and the mode the module has.
        /// </summary>
        public bool PinFreigabe;
        public CpuPIDPortModes PinPortMode;

        private const byte SERIALIZE_VERSION = 1;

        public CpuPIDPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.CpuPID)
        {
        }

        public CpuPIDPortMfc(AnyModulMfc modul, ushort iMAddress)
            : this(modul, iMAddress, PortTypes.CpuPID)
        {
        }

        protected CpuPIDPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            CreateConnectors();
        }

        protected CpuPIDPortMfc(AnyModulMfc modul, ushort iMAddress, PortTypes portType)
            : base(modul, iMAddress, portType)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50, 150));
            Temperatur = Parameter(Connectors.Temperatur, 1, -50, 150);
            ParaP = Parameter(Connectors.ParaP, 0, -1000, 1000);
            ParaI = Parameter(Connectors.ParaI, 0, 0, 10000);
            ParaD = Parameter(Connectors.ParaD, 0, 0, 10000);
            Phase = Output(Connectors.Phase);
            Stroemung = Output(Connectors.Stroemung);
            ConnectorList.Add(Current);
            ConnectorList.Add(Temperatur);
            ConnectorList.Add(ParaP);
            ConnectorList.Add(ParaI);
            ConnectorList.Add(ParaD);
            ConnectorList.Add(Phase);
            ConnectorList.Add(Stroemung);
            if (PortType == PortTypes.CpuPID)
            {
                Mindestdrehzahl = Parameter(Connectors.Mindestdrehzahl, 0, 0, 100);
                ConnectorList.Add(Mindestdrehzahl);
            }
            GetValueInterval = 1;
        }

        protected PortConnector Parameter(Connectors id, byte decimalPlaces, double min, double max)
        {
            var parameter = new PortConnector(this, (byte)id, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, min, max));
            parameter.Send2Flash = true;
            return parameter;
        }

        protected PortConnector Output(Connectors id)
        {
            return new PortConnector(this, (byte)id, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 100));
        }

        public CpuPIDPortModes CurrentPortMode
        {
            get { return (CpuPIDPortModes)GetCurrentPortMode(); }
            set { SetCurrentPortMode((byte)value); }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput && FunctionBlock != null && FunctionBlock.Schema.IsRunning)
                    SetPortConfig();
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

        public override void SetCurrentPortMode(byte value)
        {
            base.SetCurrentPortMode(value);
            if (FunctionBlock != null && FunctionBlock.Schema.IsRunning && CurrentPortMode != PinPortMode)
                SetPortConfig();
        }

        public override void OnFreigabeChanged()
        {
            base.OnFreigabeChanged();
            if (FunctionBlock != null && FunctionBlock.Schema.IsRunning && FreigabeInt != PinFreigabe)
                SetPortConfig();
        }

        public override void Dispose()
        {
            DisposeConnector(ref Temperatur);
            DisposeConnector(ref ParaP);
            DisposeConnector(ref ParaI);
            DisposeConnector(ref ParaD);
            DisposeConnector(ref Mindestdrehzahl);
            DisposeConnector(ref Phase);
            DisposeConnector(ref Stroemung);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException(GetType().Name + ": Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
