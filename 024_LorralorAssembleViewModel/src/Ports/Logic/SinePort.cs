/*
 * Wraps a sine port model (SinePortMfc) for the designer, with one unnamed type and a Sine
 * control. It also lists ITimedGetValue, which adds no members here. Serialization writes its own
 * version byte ahead of the LogicPortBase data. It reads the data back in the same order and
 * rejects any version other than 1.
 */
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The sine port
    /// </summary>
    public class SinePort : LogicPortBase, ITimedGetValue, ISerializeMfc
    {
        public SinePort(FunctionBlockRss fb, ushort iFBAddress) : this(new SinePortMfc(fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public SinePort(SinePortMfc mfcPort) : base(mfcPort)
        {
            InitializeSinePort();
        }

        /// <summary>Initializes the sine port</summary>
        private void InitializeSinePort()
        {
            ResourceName = "Port.Logic.SinePort";

            // This is the only designer type, with id 0 and an empty name.
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Sine();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Returns before writing when MFCONLY is set, leaving the stream untouched.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // An exhausted stream gives -1, cast to 255, which lands in the throwing default
            // branch.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    // This port's version byte has already been read, so the base reads on from
                    // its own version byte.
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown SchedularPort version: " + version);
            }
        }
    }

}
