/*
 * Defines a Beckhoff temperature module view model. The constructor fixes the allowed firmware
 * list and takes the firmware either as a type string or as a numeric ID. It then sets the module
 * type and lets the port factory build the ports. GetModuleProperties overrides the base answer
 * for three of the four listed firmwares. The MFC serializer writes a one-byte format version
 * ahead of the base class data, and DeSerialize checks that byte before delegating.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules.Futus.Base;
using Lorralor.Assemble.ViewModel.Properties;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
    /// <summary>
    /// Module
    /// Beckhoff Modul TemperatureModul
    /// </summary>

    public class TemperatureModul : BeckhoffModulBase,ISerializeMfc
    {
        #region definition
        //firmware
        public static string[] MyFirmwares = new string[] {"580034","580033","580032","580035"};
        /// <summary>
        /// Format version written before the base data; DeSerialize accepts only the value 1.
        /// </summary>
        private byte version = (byte)1;

        #endregion

        public TemperatureModul(SchemaRss schema, string sFirmware, ushort iFirmware) : base(schema)
        {
            this.Firmwares = MyFirmwares;
            // An empty string selects the numeric ID. A null string is not equal to string.Empty,
            // so it takes the Firmware branch.
            if (sFirmware == string.Empty)
                FirmwareID = iFirmware; // Firmware nummeric
            else Firmware = sFirmware;//Firmware via TypeString

            ModulType = ModulTypes.BeckhoffTemperature;
            // Called last, after the firmware and ModulType are assigned, so the factory receiving
            // this sees both values.
            ModulPortsFactory.CreateValidPortTypes(this);
        }

        #region propertys

        public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
        {
            switch(Firmware)
            {
                case "580034":
                case "580033":
                case "580032": is230V = false; hasPowerContacts = false; break;
                // Reached for 580035 and for any firmware outside the list, including null, which
                // a string switch sends to default.
                default: base.GetModuleProperties(out is230V, out hasPowerContacts); break;
            }
        }

        #endregion

        #region public

        public override void CreateModulControl()
        {
            DisplayName = Globals.GetResourceViewModelValue("TitleBeckhoffT1000ModulControl");
        }

        #endregion

        #region ISerializeMfc

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set, nothing is written at all: no version byte and no base data.
            if (serializer.MFCONLY)
                return;

            //Version
            stream.WriteByte(version);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // This local shadows the version field and holds the byte read from the stream.
            byte version = (byte)stream.ReadByte();
            // ReadByte returns -1 at end of stream, which the cast turns into 255, so an exhausted
            // stream throws with 255 in the message.
            if (version == (byte)1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException(Resources.TheFileVersionIsNotSupportedErrorMessage + version.ToString());

        }

        #endregion

    }
}
