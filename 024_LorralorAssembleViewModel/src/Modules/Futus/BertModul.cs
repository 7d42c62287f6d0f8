/*
 * Defines a Futus module view model that talks over RS232. The constructor sets the firmware, the
 * module type and the Futus subtype. It then fixes the connection type, builds ports through the
 * factory and adds one MFC setting. Serialization puts a version byte before the base data.
 * DeSerialize rebuilds an RS232 connection object if the base restore leaves it null.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules.Futus.Base;
using Lorralor.Assemble.ViewModel.Properties;

namespace Lorralor.Assemble.ViewModel.Modules.Futus
{
    /// <summary>
    /// Module
    /// Futus Modul Bert
    /// </summary>

    public class BertModul : FutusModulBase, ISerializeMfc
    {
        #region definition
        //firmware
        public static string[] MyFirmwares = new string[] { "717034", "720031"};
        /// <summary>
        /// Format version written before the base data; only 1 is accepted on read.
        /// </summary>
        private byte version = (byte)1;
        #endregion

        public BertModul(SchemaRss schema, string sFirmware, ushort iFirmware) : base(schema)
        {
            // 720031 is listed here and also in BertMiniModul's list.
            Firmwares = MyFirmwares;
            // An empty string selects the numeric ID. A null string takes the Firmware branch
            // instead.
            if (sFirmware == string.Empty)
                FirmwareID = iFirmware; // Firmware nummeric
            else Firmware = sFirmware;//Firmware via TypeString
            ModulType = ModulTypes.FutusBert;
            FutusModulType = FutusModulTypes.Bert;

            // This assumes the base constructor has already created ConnectionObject; only its
            // interface type is set here.
            ConnectionObject.Type = CommunicationInterfaceTypes.RS232;
            ModulPortsFactory.CreateValidPortTypes(this);
            // Adds an entry with key 0 and value 1000 to the MFC settings after the ports are
            // created.
            ModulMfc.Settings.Add((byte)0, 1000);
        }

        #region public
        
        public override void CreateModulControl()
        {
            DisplayName = Globals.GetResourceViewModelValue("TitleFutusBertModulControl");
        }

        #endregion

        #region ISerializeMfc

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set, neither the version byte nor the base data is written.
            if (serializer.MFCONLY)
                return;

            //Version
            stream.WriteByte(version);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            
            // At end of stream ReadByte gives -1, which casts to 255 and leads to the
            // NotSupportedException.
            byte fileVersion = (byte)stream.ReadByte();
            if (fileVersion == (byte)1)
            {
                base.DeSerialize(serializer, stream);
                // The base restore can leave the connection null, so a new RS232 interface is
                // created. The cast requires Schema to be a SchemaMfc at runtime.
                if (ConnectionObject == null)
                {
                    ConnectionObject = new CommunicationInterface((SchemaMfc)Schema);
                    ConnectionObject.Type = CommunicationInterfaceTypes.RS232;
                }
            }
            else
                throw new NotSupportedException(Resources.TheFileVersionIsNotSupportedErrorMessage + fileVersion.ToString());
        }

        #endregion
    }
}
