/*
 * Wraps a timer port model (TimerPortMfc) for the designer, with one unnamed type and a Timer
 * control, and marks it usable on visualizations. It lists ITimedGetValue, which adds no members
 * here. The InitialVersion downgrade overrides lower the model's serialize compatibility and set
 * _featuresChanged before the base downgrade. Serialization frames the base data with a one-byte
 * version.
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
    /// The timer port
    /// </summary>
    public class TimerPort : LogicPortBase, ITimedGetValue, ISerializeMfc
    {

        public TimerPort(FunctionBlockRss fb, ushort iFBAddress) : this(new TimerPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public TimerPort(TimerPortMfc mfcPort) : base(mfcPort)
        {
            InitializeTimerPort();
        }

        /// <summary>Initializes the timer port</summary>
        private void InitializeTimerPort()
        {
            CanUseOnVisualization = true;
            ResourceName = "Port.Logic.TimerPort";
            // This is the only designer type, with id 0 and an empty name.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Timer();
        }

        internal override void DowngradeToInitialVersion(SerializeVersion from, SerializeVersion to)
        {
            // Uses the caller's target version rather than a fixed one.
            PortMfc.SetSerializeCompatiblity(to);
            _featuresChanged = true;
            base.DowngradeToInitialVersion(from, to);
        }

        internal override void DowngradeToInitialVersion(SerializeVersion from)
        {
            // Without a target, compatibility is fixed at InitialVersion.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.InitialVersion);
            _featuresChanged = true;
            base.DowngradeToInitialVersion(from);
        }
        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // The version byte is written only when MFCONLY is not set.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // A -1 end-of-stream result becomes 255 and throws in the default branch.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown TimerPort version: " + version);
            }
        }
    }

}
