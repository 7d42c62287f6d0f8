/*
 * Wraps a summary port model (SummaryPortMfc) and chooses the offered types by the schema's
 * serialize version. Above VersionPreBig51 it offers Summary and Monitoring, and otherwise one
 * unnamed type. While the port lives, it listens to the model's Impulse connector and gives each
 * new sink connection an empty ModeProp value, detaching in Dispose. The two downgrade overrides
 * rebuild the type list and lower the model's compatibility before the base downgrade runs.
 * Serialization frames the base data with a one-byte version.
 */
using System;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The summary port
    /// </summary>
    public class SummaryPort : LogicPortBase, ITimedGetValue, ISerializeMfc
    {

        public SummaryPort(FunctionBlockRss fb, ushort iFBAddress) : this(new SummaryPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public SummaryPort(SummaryPortMfc mfcPort) : base(mfcPort)
        {
            InitializeSummaryPort();
        }

        /// <summary>
        /// Initialize the summary port
        /// </summary>
        private void InitializeSummaryPort()
        {
            CanUseOnVisualization = true;
            ResourceName = "Port.Logic.SummaryPort";
            // The types depend on the schema version, so they come from the helper that the
            // downgrade overrides also call.
            AddSummaryDesignerTypes();
            ((SummaryPortMfc)PortMfc).Impulse.SinkConnectionAdded += SummaryPort_SinkConnectionAdded;
        }

        /// <summary>
        /// Adds the designer types supported by the current serialize version
        /// </summary>
        private void AddSummaryDesignerTypes()
        {
            // Summary and Monitoring are offered only above VersionPreBig51. Older
            // projects get one unnamed type, id 0.
            if (FunctionBlock.Schema.SerializeVersion > SerializeVersion.VersionPreBig51)
            {
                AddDesignerType((byte)SummaryPortMfc.SummaryPortTypes.Summary, ((SummaryPortMfc.SummaryPortTypes)0x00).ToString());
                AddDesignerType((byte)SummaryPortMfc.SummaryPortTypes.Monitoring, ((SummaryPortMfc.SummaryPortTypes)0x01).ToString());
            }
            else
            {
                AddDesignerType(0, string.Empty);
            }
        }

        /// <summary>
        /// Detaches the Impulse handler so the model no longer calls into this port, then lets the
        /// base dispose.
        /// </summary>
        public override void Dispose()
        {
            ((SummaryPortMfc)PortMfc).Impulse.SinkConnectionAdded -= SummaryPort_SinkConnectionAdded;
            base.Dispose();
        }
        /// <summary>
        /// Runs for each sink connection added to Impulse; obj must be a PortConnectionMfc, or the
        /// cast throws. The empty value becomes a null DoubleN through the DummyClass conversion.
        /// </summary>
        private void SummaryPort_SinkConnectionAdded(object obj)
        {
            ((PortConnectionMfc)obj).ModeProp.EmptyValue = (DoubleN)(DummyClass)null;
        }

        public override byte GetDefaultConnectorId()
        {
            // A fixed connector id is returned as the default, whatever the chosen type.
            return 14;
        }

        public override object GetPortControl()
        {
            return new Summary();
        }

        internal override void DowngradeToEncyptedSidplestatusSupport(SerializeVersion from, SerializeVersion to)
        {
            // Clearing first stops the rebuilt list from holding the old types twice.
            DesignerTypes.Clear();
            AddSummaryDesignerTypes();
            // Lowers the model's compatibility to the caller's target before _featuresChanged is
            // set and the base downgrade runs. This overload leaves ConfigType as it is.
            PortMfc.SetSerializeCompatiblity(to);
            _featuresChanged = true;
            base.DowngradeToEncyptedSidplestatusSupport(from, to);
        }
        internal override void DowngradeToEncyptedSidplestatusSupport(SerializeVersion from)
        {
            // Monitoring is mapped back to Summary before the list is rebuilt. This overload then
            // fixes the target at EncyptedSidplestatusSupport.
            if (PortMfc.ConfigType == (byte)SummaryPortMfc.SummaryPortTypes.Monitoring)
                PortMfc.ConfigType = (byte)SummaryPortMfc.SummaryPortTypes.Summary;
            DesignerTypes.Clear();
            AddSummaryDesignerTypes();
            PortMfc.SetSerializeCompatiblity(SerializeVersion.EncyptedSidplestatusSupport);
            _featuresChanged = true;
            base.DowngradeToEncyptedSidplestatusSupport(from);
        }

        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            if (serializer.MFCONLY) return;
            // Writes this port's version byte; LogicPortBase then writes its own byte before the
            // PortBase data.
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // A -1 from an exhausted stream becomes 255 and throws in the default branch.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown SchedularPort version: " + version);
            }
        }
    }
}
