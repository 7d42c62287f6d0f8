/*
 * Wraps an EnergyCommunityPortMfc model object as a database port offering five designer types and
 * an EnergyCommunity control. Unlike DataTransferPort and EnergyDataPort it does not override
 * GetCurrentTypeName, so the inherited version supplies the type name.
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
    public class EnergyCommunityPort : DatabasePortBase, ISerializeMfc
    {
        public EnergyCommunityPort(FunctionBlockRss fb, ushort iFBAddress) : this(new EnergyCommunityPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public EnergyCommunityPort(EnergyCommunityPortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_ENERGYCOMMUNITY";
            // The types are added in the order Controller, MQTT, Fronius, EDA, Manual, each keyed
            // by its enum value cast to byte.
            this.AddDesignerType((byte)EnergyCommunityPortTypes.Controller, EnergyCommunityPortTypes.Controller.ToString());
            this.AddDesignerType((byte)EnergyCommunityPortTypes.MQTT, EnergyCommunityPortTypes.MQTT.ToString());
            this.AddDesignerType((byte)EnergyCommunityPortTypes.Fronius, EnergyCommunityPortTypes.Fronius.ToString());
            this.AddDesignerType((byte)EnergyCommunityPortTypes.EDA, EnergyCommunityPortTypes.EDA.ToString());
            this.AddDesignerType((byte)EnergyCommunityPortTypes.Manual, EnergyCommunityPortTypes.Manual.ToString());
        }
        public override object GetPortControl()
        {
            return new EnergyCommunity();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set this returns before writing anything, so neither the version byte
            // nor any base data reaches the stream.
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Unlike Serialize this does not check MFCONLY; it always reads one byte first and
            // only hands on to the base when that byte is 1.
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
