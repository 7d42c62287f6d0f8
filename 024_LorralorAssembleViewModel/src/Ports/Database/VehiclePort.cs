/*
 * Wraps a VehiclePortMfc model object as a database port with a Vehicle control; its resource name
 * is "_CPORT_VEHICLESTATE", which does not follow the class name.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Database;

namespace Lorralor.Assemble.ViewModel.Ports.Database
{
    public class VehiclePort : DatabasePortBase, ISerializeMfc
    {
        /// <summary>
        /// This constructor only builds the model object; all set-up stays in the VehiclePortMfc
        /// constructor through initClass.
        /// </summary>
        public VehiclePort(FunctionBlockRss fb, ushort iFBAddress) : this(new VehiclePortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public VehiclePort(VehiclePortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_VEHICLESTATE";
        }
        public override object GetPortControl()
        {
            return new Vehicle();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Nothing is written under MFCONLY, while DeSerialize on its side always starts by
            // reading the version byte.
            if (serializer.MFCONLY)
                return;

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
                throw new NotSupportedException("DataTransferPort: Version not Supported: " + version.ToString());
        }
    }
}
