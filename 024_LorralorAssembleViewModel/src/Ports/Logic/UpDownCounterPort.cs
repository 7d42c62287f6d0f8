/*
 * Wraps an up/down counter port model (UpDownCounterPortMfc) for the designer, with one unnamed
 * type and an UpDownCounter control. While the port lives, it listens to the model's Current
 * connector and gives each new sink connection an empty ModeProp value. Dispose detaches that
 * handler before base disposal. Serialization frames the base data with a one-byte version.
 */
using System;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The up/down counter port
    /// </summary>
    public class UpDownCounterPort : LogicPortBase, ISerializeMfc
    {

        public UpDownCounterPort(FunctionBlockRss fb, ushort iFBAddress) : this(new UpDownCounterPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public UpDownCounterPort(UpDownCounterPortMfc mfcPort) : base(mfcPort)
        {
            InitializeUpDownCounterPort();
        }
        
        /// <summary>
        /// Initialize the up/down counter port
        /// </summary>
        private void InitializeUpDownCounterPort()
        {
            // Repeats the value that the LogicPortBase constructor already sets.
            CanUseOnVisualization = true;
            ResourceName = "Port.Logic.UpDownCounterPort";
            AddDesignerType(0, string.Empty);
            ((UpDownCounterPortMfc)PortMfc).Current.SinkConnectionAdded += Current_SinkConnectionAdded;
        }

        /// <summary>
        /// Unsubscribes from Current so the model no longer calls into this port, then lets the
        /// base dispose.
        /// </summary>
        public override void Dispose()
        {
            ((UpDownCounterPortMfc)PortMfc).Current.SinkConnectionAdded -= Current_SinkConnectionAdded;
            base.Dispose();
        }
        /// <summary>
        /// Runs for each sink connection added to Current; obj must be a PortConnectionMfc, or the
        /// cast throws. The empty value becomes a null DoubleN through the DummyClass conversion.
        /// </summary>
        private void Current_SinkConnectionAdded(object obj)
        {
            ((PortConnectionMfc)obj).ModeProp.EmptyValue = (DoubleN)(DummyClass)null;
        }

        public override object GetPortControl()
        {
            return new UpDownCounter();
        }

        public override byte GetDefaultConnectorId()
        {
            // A fixed connector id is returned as the default, whatever the configuration.
            return 14;
        }

        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // With MFCONLY set, nothing is written.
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
                    throw new NotSupportedException("Trying to read unknown SchedularPort version: " + version);
            }
        }
    }
}
