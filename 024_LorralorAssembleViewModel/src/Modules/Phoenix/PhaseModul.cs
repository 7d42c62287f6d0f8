/*
 * Defines a Phoenix phase module view model. The constructor assigns the one-entry firmware list
 * and takes the firmware as a string or, when the string is empty, as a numeric ID. It then sets
 * the module type and builds ports through the factory. Serialization writes a version byte before
 * the base data, and reading rejects any version other than 1.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Properties;

namespace Lorralor.Assemble.ViewModel.Modules.Phoenix
{
    /// <summary>
    /// Phoenix Modul
    /// </summary>

    public class PhaseModul : PhoenixModulBase, ISerializeMfc
    {
        #region definition
        //firmware
        public static string[] MyFirmwares = new string[] { "806534" };
        /// <summary>
        /// Format version; DeSerialize accepts only the value 1.
        /// </summary>
        private byte version = (byte)1;

        #endregion

        public PhaseModul(SchemaRss schema, string sFirmware, ushort iFirmware) : base(schema)
        {
            this.Firmwares = MyFirmwares;
            // A null sFirmware is not equal to string.Empty, so it is assigned to Firmware.
            if (sFirmware == string.Empty)
                FirmwareID = iFirmware; // Firmware nummeric
            else Firmware = sFirmware;//Firmware via TypeString
            //Den Modultyp setzen
            ModulType = ModulTypes.PhoenixModulPhase;
            //based on firmware, create valid ports
            ModulPortsFactory.CreateValidPortTypes(this);
        }


        #region public
        
        public override void CreateModulControl()
        {
            DisplayName = Globals.GetResourceViewModelValue("TitlePhaseModulControl");
        }

        #endregion

        #region ISerializeMfc

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set, the method returns before writing anything.
            if (serializer.MFCONLY)
                return;

            //Version
            stream.WriteByte(version);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // This local shadows the field. An exhausted stream yields -1 from ReadByte, which
            // casts to 255 and throws.
            byte version = (byte)stream.ReadByte();
            if (version == (byte)1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException(Resources.TheFileVersionIsNotSupportedErrorMessage + version.ToString());

        }

        #endregion
    }
}
