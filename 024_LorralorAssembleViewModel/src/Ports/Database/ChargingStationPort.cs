/*
 * Wraps a ChargingStationPortMfc model object as a database port that shows a ChargingStation
 * control and names its connectors through view-model resources, saving itself behind its own
 * version byte.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Database;

namespace Lorralor.Assemble.ViewModel.Ports.Database
{
    public class ChargingStationPort : DatabasePortBase, ISerializeMfc
    {
        public ChargingStationPort(FunctionBlockRss fb, ushort iFBAddress) : this(new ChargingStationPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public ChargingStationPort(ChargingStationPortMfc mfcPort)
            : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_CHARGINGSTATION";
        }
        public override string GetConnectorLabel(byte iConID)
        {
            // For connector 3 the lookup key is "CPORT__CPORT_CHARGINGSTATION_3"; "CPORT_" and
            // ResourceName, which already starts with "_CPORT", are simply joined.
            return Globals.GetResourceViewModelValue("CPORT_" + this.ResourceName + "_" + iConID.ToString(), string.Empty);
        }
        public override object GetPortControl()
        {
            return new ChargingStation();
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
            // ReadByte returns -1 at the end of the stream, and cast to byte that is 255, so an
            // empty or cut-off stream ends in the NotSupportedException like any version other
            // than 1.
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
