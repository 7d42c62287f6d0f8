/*
 * Wraps a sun port model (SunPortMfc) for the designer, with one unnamed type and a Sun control.
 * Its two WeekendCalendar downgrade overrides lower the model's serialize compatibility and set
 * _featuresChanged before passing on to the base downgrade. One takes the target version from the
 * caller; the other fixes it at WeekendCalendar. Serialization frames the base data with a
 * one-byte version that DeSerialize checks.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The sun port
    /// </summary>
    public class SunPort : LogicPortBase, ISerializeMfc
    {

        public SunPort(FunctionBlockRss fb, ushort iFBAddress) : this(new SunPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public SunPort(SunPortMfc mfcPort) : base(mfcPort)
        {
            InitializeSunPort();
        }

        /// <summary>Initializes the sun port</summary>
        private void InitializeSunPort()
        {
            ResourceName = "Port.Logic.SunPort";

            // This is the only designer type, with id 0 and an empty name.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Sun();
        }

        internal override void DowngradeToWeekendCalendar(SerializeVersion from, SerializeVersion to)
        {
            // Uses the caller's target, which need not be WeekendCalendar.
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
            // With MFCONLY set, neither the version byte nor the base data is written.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // Only version 1 is read; any other byte, including 255 from a -1 end of stream,
            // throws.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown SunPort version: " + version);
            }
        }
    }

}
