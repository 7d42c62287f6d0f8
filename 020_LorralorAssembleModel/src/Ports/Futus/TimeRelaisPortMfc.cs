using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Time relay: the relay (Current) switches on OnDelay seconds after Input switches on and off
    /// OffDelay seconds after it switches off; an Input change back within the delay cancels the
    /// switch. On a module the relay is written at each switch.
    /// </summary>
    public class TimeRelaisPortMfc : KombiPortBaseMfc, IOutputPort, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Input = 11,
            OnDelay = 12,
            OffDelay = 13
        }

        public PortConnector Input, OnDelay, OffDelay;

        private const byte SERIALIZE_VERSION = 1;
        private TimerMfc timer;

        public TimeRelaisPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.TimeRelais)
        {
            CreateConnectors();
        }

        public TimeRelaisPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.TimeRelais)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Boolean);
            Input.IsImportantForLogic = true;
            OnDelay = Delay(Connectors.OnDelay);
            OffDelay = Delay(Connectors.OffDelay);
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(OnDelay);
            ConnectorList.Add(OffDelay);
            timer = new TimerMfc(o => Switch(), null);
            timer.Name = "TimeRelaisPort " + Name;
        }

        private PortConnector Delay(Connectors id)
        {
            var delay = new PortConnector(this, (byte)id, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 86400));
            delay.Value = 0d;
            delay.Send2Flash = true;
            return delay;
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Input)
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

        /// <summary>
        /// Starts the delay towards Input's state, or switches at once when there is none.
        /// </summary>
        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || !Input.Value.HasValue)
                    return;
                timer.Stop();
                bool on = Input.Value.HasValueGT0;
                if (on == Current.Value.HasValueGT0 && Current.Value.HasValue)
                    return;
                double delay = (on ? OnDelay : OffDelay).Value.GetValueOrDefault(0d);
                if (delay > 0)
                    timer.StartMs((long)(delay * 1000));
                else
                    Switch();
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

        private void Switch()
        {
            PortMonitorEnter();
            try
            {
                if (Current == null || !Input.Value.HasValue)
                    return;
                Current.Value = Input.Value.HasValueGT0 ? Current.Max : Current.Min;
                if (Modul != null)
                    SetPortValue();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref Input);
            DisposeConnector(ref OnDelay);
            DisposeConnector(ref OffDelay);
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
                throw new NotSupportedException("TimeRelaisPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
