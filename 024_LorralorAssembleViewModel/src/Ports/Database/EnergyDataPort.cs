/*
 * Wraps an EnergyDataPortMfc model object as a database port whose designer types are all members
 * of EnergyDataPortTypes, read at run time. Its current type name is the enum name of the model's
 * ConfigType.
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
    public class EnergyDataPort : DatabasePortBase, ISerializeMfc
    {
        public EnergyDataPort(FunctionBlockRss fb, ushort iFBAddress) : this(new EnergyDataPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public EnergyDataPort(EnergyDataPortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.ResourceName = "_CPORT_ENERGYDATA";
            this.RefreshAtConfigChange = true;
            // Enum.GetValues yields every member sorted by value, so a member added to the enum
            // shows up here without other changes.
            foreach (var item in Enum.GetValues(typeof(EnergyDataPortTypes)))
            {
                // item is a boxed enum, so the byte cast is an unbox and only succeeds if the
                // enum's underlying type is byte.
                this.AddDesignerType((byte)item, Enum.GetName(typeof(EnergyDataPortTypes), item));
            }
        }
        public override string GetCurrentTypeName()
        {
            // Same mapping as the loop above, read back: a ConfigType registered there gives its
            // member name.
            return ((EnergyDataPortTypes)this.PortMfc.ConfigType).ToString();
        }
        public override object GetPortControl()
        {
            return new EnergyData();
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
