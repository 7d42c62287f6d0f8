using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// Member of an energy community (EnergyCommunityPortTypes says where its values come from):
    /// its own consumption/delivery and totals go to the server on each change or Trigger. From
    /// the community's totals it computes the free capacity (delivery less consumption, at least
    /// 0) and the consumption setpoint (own consumption plus that capacity); Current shows
    /// whether there is free capacity.
    /// </summary>
    public class EnergyCommunityPortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        public PortConnector ConsumptionDelivery, ConsumptionDeliveryCommunity, TotalConsumption, TotalConsumptionCommunity,
            TotalDelivery, TotalDeliveryCommunity, FreeConsumptionCapacity, ConsumptionSetpoint;

        private const byte SERIALIZE_VERSION = 1;
        private readonly ConnectorValuesData data = new ConnectorValuesData();

        public EnergyCommunityPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.EnergyCommunity)
        {
            Current = new PortConnector(this, (byte)EnergyCommunityConnectors.Current, false, true, PortConnectorValueTypes.Boolean);
            ConsumptionDelivery = Number(EnergyCommunityConnectors.ConsumptionDelivery, true);
            ConsumptionDeliveryCommunity = Number(EnergyCommunityConnectors.ConsumptionDeliveryCommunity, true);
            TotalConsumption = Number(EnergyCommunityConnectors.TotalConsumption, true);
            TotalConsumptionCommunity = Number(EnergyCommunityConnectors.TotalConsumptionCommunity, true);
            TotalDelivery = Number(EnergyCommunityConnectors.TotalDelivery, true);
            TotalDeliveryCommunity = Number(EnergyCommunityConnectors.TotalDeliveryCommunity, true);
            FreeConsumptionCapacity = Number(EnergyCommunityConnectors.FreeConsumptionCapacity, false);
            ConsumptionSetpoint = Number(EnergyCommunityConnectors.ConsumptionSetpoint, false);
            foreach (PortConnector connector in new[] { Current, ConsumptionDelivery, ConsumptionDeliveryCommunity, TotalConsumption, TotalConsumptionCommunity,
                TotalDelivery, TotalDeliveryCommunity, FreeConsumptionCapacity, ConsumptionSetpoint })
                ConnectorList.Add(connector);
        }

        private PortConnector Number(EnergyCommunityConnectors id, bool input)
        {
            return new PortConnector(this, (byte)id, input, !input, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -1000000, 1000000));
        }

        protected override ISerializeMfc DataObject
        {
            get
            {
                data.Set(ConfigType, ConsumptionDelivery, TotalConsumption, TotalDelivery);
                return data;
            }
        }

        protected override ConfigProperties ConfigProperty
        {
            get { return ConfigProperties.EnergyCommunityData; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            if (connector == Trigger || connector == ConsumptionDelivery || connector == TotalConsumption || connector == TotalDelivery)
                base.ConnectorValueChanged(connector);
            else
                DoPortBaseConnectorValueChanged(connector);
            if (connector != FreeConsumptionCapacity && connector != ConsumptionSetpoint && connector != Current)
                ComputeResult();
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                if (!TotalDeliveryCommunity.Value.HasValue || !TotalConsumptionCommunity.Value.HasValue)
                {
                    FreeConsumptionCapacity.Value = NullReasons.NullOutInvalid;
                    ConsumptionSetpoint.Value = NullReasons.NullOutInvalid;
                    return;
                }
                double free = Math.Max(0d, TotalDeliveryCommunity.Value.Value - TotalConsumptionCommunity.Value.Value);
                FreeConsumptionCapacity.Value = free;
                ConsumptionSetpoint.Value = ConsumptionDelivery.Value.GetValueOrDefault(0d) + free;
                Current.Value = free > 0 ? Current.Max : Current.Min;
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

        public override void Dispose()
        {
            DisposeConnector(ref ConsumptionDelivery);
            DisposeConnector(ref ConsumptionDeliveryCommunity);
            DisposeConnector(ref TotalConsumption);
            DisposeConnector(ref TotalConsumptionCommunity);
            DisposeConnector(ref TotalDelivery);
            DisposeConnector(ref TotalDeliveryCommunity);
            DisposeConnector(ref FreeConsumptionCapacity);
            DisposeConnector(ref ConsumptionSetpoint);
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
                throw new NotSupportedException("EnergyCommunityPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
