using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Writes Input to the history through Current (HistoryPortTypes): on each change, every
    /// TimeBase seconds, or every TimeBase seconds when it changed; ServiceCounter counts the
    /// hours Input is on instead. HistoryWarning is raised at the start when a timed kind has no
    /// time base.
    /// </summary>
    public class HistoryPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            TimeBase = 11,
            Input = 12
        }

        public PortConnector TimeBase, Input;

        public event RssEventHandler HistoryWarning;

        private const byte SERIALIZE_VERSION = 1;
        private readonly TimerMfc timer;
        private DateTime lastTime;
        private bool changed;

        public HistoryPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.History)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
            TimeBase = new PortConnector(this, (byte)Connectors.TimeBase, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, uint.MaxValue));
            TimeBase.Value = 60d;
            TimeBase.Send2Flash = true;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
            Input.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
            Input.IsImportantForLogic = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(TimeBase);
            ConnectorList.Add(Input);
            timer = new TimerMfc(o => OnTime(), null);
            timer.Name = "HistoryPort " + iFBAddress.ToString();
        }

        private bool IsTimed
        {
            get { return ConfigType != (byte)HistoryPortTypes.ValueTrigger; }
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            lastTime = DateTime.Now;
            if (IsTimed && !TimeBase.Value.HasValueGT0)
                HistoryWarning?.Invoke(this);
            StartTimer();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        private void StartTimer()
        {
            if (IsTimed && TimeBase.Value.HasValueGT0)
                timer.StartMs((long)(TimeBase.Value.Value * 1000));
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref TimeBase);
            DisposeConnector(ref Input);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Input)
                {
                    changed = true;
                    if (!IsTimed)
                        ComputeResult();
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

        private void OnTime()
        {
            PortMonitorEnter();
            try
            {
                if (FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                if (ConfigType != (byte)HistoryPortTypes.TimeTriggerOnChange || changed)
                    ComputeResult();
                StartTimer();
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
                if (!FreigabeEuI || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                DateTime now = DateTime.Now;
                if (ConfigType == (byte)HistoryPortTypes.ServiceCounter)
                {
                    double hours = Current.Value.GetValueOrDefault(0d);
                    if (Input.Value.HasValueGT0)
                        hours += (now - lastTime).TotalHours;
                    Current.Value = MathMfc.Round(hours, 3);
                }
                else
                {
                    Current.Value = Input.Value;
                }
                lastTime = now;
                changed = false;
                Current.SendHistory(now.Ticks);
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
                throw new NotSupportedException("HistoryPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
