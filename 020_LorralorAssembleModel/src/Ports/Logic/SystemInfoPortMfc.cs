using System;
using System.Diagnostics;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Facts of the controller, renewed every Interval seconds while the schema runs: Current is
    /// the time since the schema started in seconds, then the controller's uptime in hours, the
    /// memory the runtime uses in MB, the controller name and version.
    /// </summary>
    public class SystemInfoPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Interval = 11,
            Uptime = 12,
            Memory = 13,
            Name = 14,
            Version = 15
        }

        public PortConnector Interval, Uptime, Memory, ControllerName, ControllerVersion;

        private const byte SERIALIZE_VERSION = 1;
        private readonly TimerMfc timer;
        private DateTime started;

        public SystemInfoPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.SystemInfo)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, uint.MaxValue));
            Interval = new PortConnector(this, (byte)Connectors.Interval, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1, 86400));
            Interval.Value = 60d;
            Interval.Send2Flash = true;
            Uptime = new PortConnector(this, (byte)Connectors.Uptime, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 2, 0, uint.MaxValue));
            Memory = new PortConnector(this, (byte)Connectors.Memory, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, uint.MaxValue));
            ControllerName = new PortConnector(this, (byte)Connectors.Name, false, true, PortConnectorValueTypes.String);
            ControllerVersion = new PortConnector(this, (byte)Connectors.Version, false, true, PortConnectorValueTypes.String);
            ConnectorList.Add(Current);
            ConnectorList.Add(Interval);
            ConnectorList.Add(Uptime);
            ConnectorList.Add(Memory);
            ConnectorList.Add(ControllerName);
            ConnectorList.Add(ControllerVersion);
            timer = new TimerMfc(o => ComputeResult(), null);
            timer.Name = "SystemInfoPort " + iFBAddress.ToString();
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            started = DateTime.Now;
            ComputeResult();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref Interval);
            DisposeConnector(ref Uptime);
            DisposeConnector(ref Memory);
            DisposeConnector(ref ControllerName);
            DisposeConnector(ref ControllerVersion);
            base.Dispose();
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                Current.Value = Math.Floor((DateTime.Now - started).TotalSeconds);
                Uptime.Value = MathMfc.Round((uint)Environment.TickCount / 3600000d, 2);
                using (Process process = Process.GetCurrentProcess())
                    Memory.Value = MathMfc.Round(process.WorkingSet64 / 1048576d, 1);
                ControllerName.Value = new DoubleN(GlobalsMfc.ControllerName);
                ControllerVersion.Value = new DoubleN(GlobalsMfc.ControllerVersion);
                timer.StartMs((long)(Interval.Value.GetValueOrDefault(60d) * 1000));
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
                throw new NotSupportedException("SystemInfoPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
