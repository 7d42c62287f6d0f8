/*
 * Base for the logic ports: it passes the model port on to PortBase and marks every logic port as
 * usable on visualizations. Serialize writes a one-byte version before the PortBase data unless
 * MFCONLY is set. DeSerialize reads that byte and accepts only version 1. Each derived port writes
 * its own version byte ahead of this one, so the stream holds two version bytes before the
 * PortBase data.
 */
using System;
using System.Windows;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Common;
using System.IO;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public abstract class LogicPortBase : PortBase, IDisposable, ISerializeMfc
    {

        private const byte SERIALIZE_VERSION = 1;
        public LogicPortBase(PortBaseMfc mfcPort) : base(mfcPort)
        {
            // Derived constructors run after this and may set it again.
            CanUseOnVisualization = true;
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;
            // This byte follows the derived port's version byte and comes before the PortBase
            // data.
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // An exhausted stream gives -1, cast to 255, which throws in the default branch.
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
