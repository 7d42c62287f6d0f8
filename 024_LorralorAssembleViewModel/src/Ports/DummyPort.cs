/*
 * Minimal port over a DummyPortMfc model object: it shows "Dummy" plus its function-block address
 * as its name, has no type name, uses a plain PortControl and saves one version byte ahead of the
 * PortBase data.
 */
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public class DummyPort : PortBase, ISerializeMfc
    {
        public DummyPort(FunctionBlockRss fb, ushort iFBAddress) : base(new DummyPortMfc(fb, iFBAddress))
        {
        }

        public override string DisplayPortNameFB
        {
            get
            {
                // For FBAddress 7 this gives "Dummy 7".
                return "Dummy " + this.PortMfc.FBAddress.ToString();
            }
        }
        private byte mbyVersion = 1;
        public override string GetCurrentTypeName()
        {
            // Returns an empty string, not null.
            return string.Empty;
        }
        public override object GetPortControl()
        {
            return new PortControl();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            // DummyPort derives straight from PortBase, so only this one version byte precedes the
            // base data.
            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new System.NotSupportedException("DummyPort: Version not Supported: " + version.ToString());
        }
    }
}
