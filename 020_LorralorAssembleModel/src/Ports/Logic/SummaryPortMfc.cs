using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Summary of the inputs 32 and up (ConnectorCount of them). Summary: Sum is the sum and Count
    /// the number of inputs that hold a number. Monitoring: Sum is the number of inputs that are
    /// on (above 0) and Count the number of inputs with a value. Impulse gives a short pulse
    /// whenever Sum rises; Current follows Sum.
    /// </summary>
    public class SummaryPortMfc : LogicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public enum SummaryPortTypes : byte
        {
            Summary,
            Monitoring
        }

        public enum Connectors : byte
        {
            Current = 1,
            Count = 12,
            Impulse = 13,
            Sum = 14,
            FirstInput = 32
        }

        public PortConnector Count, Impulse, Sum;
        public PortConnector[] Inputs = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;
        private readonly TimerMfc impulseTimer;

        public SummaryPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Summary)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
            Count = new PortConnector(this, (byte)Connectors.Count, false, true, PortConnectorValueTypes.Number);
            Impulse = new PortConnector(this, (byte)Connectors.Impulse, false, true, PortConnectorValueTypes.Boolean);
            Impulse.CanChangeLimits = false;
            Sum = new PortConnector(this, (byte)Connectors.Sum, false, true, PortConnectorValueTypes.Number);
            ConnectorList.Add(Current);
            ConnectorList.Add(Count);
            ConnectorList.Add(Impulse);
            ConnectorList.Add(Sum);
            impulseTimer = new TimerMfc(o => EndImpulse(), null);
            impulseTimer.Name = "SummaryPort " + iFBAddress.ToString();
            ConnectorCountChanged += OnConnectorCountChanged;
            ConfigChanged += OnConfigChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateInput(int index)
        {
            var input = new PortConnector(this, (byte)((byte)Connectors.FirstInput + index), true, false, PortConnectorValueTypes.Number);
            input.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
            input.IsImportantForLogic = true;
            return input;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Inputs, CreateInput);
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            ConfigChanged -= OnConfigChanged;
            impulseTimer.Dispose();
            DisposeConnector(ref Count);
            DisposeConnector(ref Impulse);
            DisposeConnector(ref Sum);
            DisposeConnectors(Inputs);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (Array.IndexOf(Inputs, connector) >= 0)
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

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                int count = 0;
                double sum = 0;
                foreach (PortConnector input in Inputs)
                {
                    if (!input.Value.HasValue || input.Value.IsString)
                        continue;
                    count++;
                    if (ConfigType == (byte)SummaryPortTypes.Monitoring)
                        sum += input.Value.Value > 0 ? 1 : 0;
                    else
                        sum += input.Value.Value;
                }
                DoubleN last = Sum.Value;
                Count.Value = count;
                Sum.Value = count == 0 ? (DoubleN)NullReasons.NullOutInvalid : (DoubleN)sum;
                Current.Value = Sum.Value;
                if (last.HasValue && Sum.Value > last)
                {
                    Impulse.Value = Impulse.Max;
                    impulseTimer.StartMs(1000);
                }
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

        private void EndImpulse()
        {
            impulseTimer.Stop();
            PortMonitorEnter();
            try
            {
                if (Impulse != null)
                    Impulse.Value = Impulse.Min;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override bool TimedGetValue()
        {
            ComputeResult();
            return true;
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
                throw new NotSupportedException("SummaryPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
