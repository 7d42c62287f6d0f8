/*
 * Wraps a switch port model (SwitchPortMfc) for the designer, with one unnamed type, a Switch
 * control and a fixed default connector. Connectors from id 32 up get numbered labels built from
 * one shared resource text. Lower ids keep the base labels. The WeekendCalendar downgrade
 * overrides lower the model's compatibility and set _featuresChanged before the base downgrade.
 * Serialization frames the base data with a one-byte version.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The Switch port
    /// </summary>
    public class SwitchPort : LogicPortBase, ISerializeMfc
    {
        public SwitchPort(FunctionBlockRss fb, ushort iFBAddress) : this(new SwitchPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchPort(SwitchPortMfc mfcPort) : base(mfcPort)
        {
            InitializeSwitchPort();

        }

        /// <summary>
        /// Initialize the Switch Port
        /// </summary>
        private void InitializeSwitchPort()
        {
            ResourceName = "Port.Logic.SwitchPort";
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Switch();
        }

        public override byte GetDefaultConnectorId()
        {
            // A fixed id is returned as the default connector, whatever the configuration.
            return 11;
        }


        public override string GetConnectorLabel(byte iConID)
        {
            if (iConID >= 32)
            {
                // All ids from 32 share the resource key ending in "Parameter32", followed by a
                // 1-based number. For example, id 34 gives that text plus " 3", and id 32 gives it
                // plus " 1".
                return Globals.GetResourceValue("FeatureList.PortClasses." + ResourceName + ".Parameter" + ((byte)32).ToString()) + " " + (iConID - 32 + 1).ToString();
            }
            return base.GetConnectorLabel(iConID);
        }

        internal override void DowngradeToWeekendCalendar(SerializeVersion from, SerializeVersion to)
        {
            // Uses the caller's target version rather than a fixed one.
            PortMfc.SetSerializeCompatiblity(to);
            _featuresChanged = true;
            base.DowngradeToWeekendCalendar(from, to);
        }

        internal override void DowngradeToWeekendCalendar(SerializeVersion from)
        {
            // Without a target, compatibility is fixed at WeekendCalendar.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.WeekendCalendar);
            _featuresChanged = true;
            base.DowngradeToWeekendCalendar(from);
        }
        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            if (serializer.MFCONLY) return;
            // The version byte is written only when MFCONLY is not set.
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // An exhausted stream gives -1, which becomes 255 and throws NotSupportedException.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown SwitchPort version: " + version);
            }
        }
    }

}
