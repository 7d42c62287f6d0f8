/*
 * Wraps a DataTransferPortMfc model object as a database port with three designer types, Read,
 * Write and GlobalSetting, and names the current type from the model's ConfigType.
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
    public class DataTransferPort : DatabasePortBase, ISerializeMfc
    {
        public DataTransferPort(FunctionBlockRss fb, ushort iFBAddress) : this(new DataTransferPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public DataTransferPort(DataTransferPortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }
        private void initClass()
        {
            this.ResourceName = "_CPORT_DATATRANSFER";
            this.RefreshAtConfigChange = true;
            // Each designer type is registered under its enum value as a byte and its enum name,
            // the same pair GetCurrentTypeName maps back.
            this.AddDesignerType((byte)DataTransferPortTypes.Read, DataTransferPortTypes.Read.ToString());
            this.AddDesignerType((byte)DataTransferPortTypes.Write, DataTransferPortTypes.Write.ToString());
            this.AddDesignerType((byte)DataTransferPortTypes.GlobalSetting, DataTransferPortTypes.GlobalSetting.ToString());
        }
        public override string GetCurrentTypeName()
        {
            // Casts the model's ConfigType to the enum and returns its name; a value that matches
            // no member comes back as its number in text, as Enum.ToString does.
            return ((DataTransferPortTypes)this.PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new DataTransfer();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            // The version byte goes first so DeSerialize can reject an unknown layout before the
            // base reads anything.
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
