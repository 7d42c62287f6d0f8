/*
 * Base for the database ports: it marks each of them usable on visualizations and wraps PortBase's
 * saved data in a version byte of its own, which the derived ports precede with a further byte.
 */
using System.IO;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public abstract class DatabasePortBase : PortBase, System.IDisposable, ISerializeMfc
    {
        private byte mbyVersion = 1;
        public DatabasePortBase(PortBaseMfc mfcPort) : base(mfcPort)
        {
            this.CanUseOnVisualization = true;
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Reads only this class's byte; a derived port has already consumed its own before
            // calling here.
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new System.NotSupportedException("DatabasePortBase: Version not Supported: " + version.ToString());
        }
    }
}
