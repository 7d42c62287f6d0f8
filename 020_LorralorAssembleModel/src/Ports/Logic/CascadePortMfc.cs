using System;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Stage cascade: Demand (0..100 %) sets how many of the stages 32 and up (ConnectorCount of
    /// them) are on, Current shows that number. STEPS switches them on in order and off in reverse;
    /// RUNTIME switches on the stage that ran least and off the one that ran longest.
    /// </summary>
    public class CascadePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Demand = 11,
            StepDelay = 12,
            FirstStage = 32
        }

        public PortConnector Demand;
        public PortConnector[] Stages = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;
        private double[] runtimes = new double[0];
        private DateTime lastTime = DateTime.Now;

        public CascadePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.Cascade)
        {
        }

        protected CascadePortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
            Demand = new PortConnector(this, (byte)Connectors.Demand, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 100));
            Demand.IsImportantForLogic = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Demand);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConfigChanged += OnConfigChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateStage(int index)
        {
            var stage = new PortConnector(this, (byte)((byte)Connectors.FirstStage + index), false, true, PortConnectorValueTypes.Boolean);
            stage.CanChangeLimits = false;
            return stage;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Stages, CreateStage);
            Array.Resize(ref runtimes, Stages.Length);
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref Demand);
            DisposeConnectors(Stages);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Demand)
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

        private bool IsOn(int stage)
        {
            return Stages[stage].Value.HasValueGT0;
        }

        /// <summary>
        /// Switches one stage towards the wanted number; false when there was none to switch.
        /// </summary>
        protected bool Step(int wanted)
        {
            int on = Enumerable.Range(0, Stages.Length).Count(IsOn);
            bool runtime = ConfigType == (byte)CascadePortTypes.RUNTIME;
            int stage = -1;
            if (on < wanted)
            {
                var off = Enumerable.Range(0, Stages.Length).Where(i => !IsOn(i));
                stage = runtime ? off.OrderBy(i => runtimes[i]).First() : off.First();
                Stages[stage].Value = Stages[stage].Max;
            }
            else if (on > wanted)
            {
                var running = Enumerable.Range(0, Stages.Length).Where(IsOn);
                stage = runtime ? running.OrderByDescending(i => runtimes[i]).First() : running.Last();
                Stages[stage].Value = Stages[stage].Min;
            }
            Current.Value = Enumerable.Range(0, Stages.Length).Count(IsOn);
            return stage >= 0;
        }

        protected int Wanted
        {
            get
            {
                double demand = Math.Min(Math.Max(Demand.Value.GetValueOrDefault(0d), 0d), 100d);
                return (int)Math.Ceiling(demand * Stages.Length / 100d - 1e-9);
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                DateTime now = DateTime.Now;
                for (int i = 0; i < Stages.Length; i++)
                    if (IsOn(i))
                        runtimes[i] += (now - lastTime).TotalSeconds;
                lastTime = now;
                ComputeStages();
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

        protected virtual void ComputeStages()
        {
            int wanted = Wanted;
            while (Step(wanted))
            {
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
                throw new NotSupportedException(GetType().Name + ": Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
