/*
 * Wraps a system info port model (SystemInfoPortMfc) for the designer, with one unnamed type and a
 * SystemInfo control. The port is marked usable on visualizations. Serialize writes a version byte
 * ahead of the LogicPortBase data unless MFCONLY is set. DeSerialize reads that byte back and
 * accepts only version 1.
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

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The system info port
    /// </summary>
    public class SystemInfoPort : LogicPortBase, ISerializeMfc
    {

        public SystemInfoPort(FunctionBlockRss fb, ushort iFBAddress) : this(new SystemInfoPortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public SystemInfoPort(SystemInfoPortMfc mfcPort) : base(mfcPort)
        {
            InitializeSystemInfoPort();
        }

        /// <summary>Initializes the system info port</summary>
        private void InitializeSystemInfoPort()
        {
            // Repeats the value that the LogicPortBase constructor already sets.
            CanUseOnVisualization = true;
            ResourceName = "Port.Logic.SystemInfoPort";
            // This is the only designer type, with id 0 and an empty name.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new SystemInfo();
        }

        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // With MFCONLY set, the method returns before touching the stream.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // ReadByte gives -1 at the end of the stream, cast to 255, so reading past the end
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
